/*
 * Holds per-network policy state: score values, display and connect flags, provider type and an
 * annotation list, each in a protected field behind a plain get/set property. The directory
 * properties, from DirectoryID through KeyValue, have no fields of their own. They read and write
 * through one ProvisionedNEP instance created with the object, so those values live in that nested
 * object. Subclasses reach the same state through the protected fields and the NEP field. No
 * property here validates input or derives one value from another.
 */
using System.Collections.Generic;
using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    public class BaseNetworkPolicy
    {
        protected bool display;
        protected double directoryScore;
        protected double historyScore;
        protected double signalStrengthScore;
        protected double grandTotal;
        protected int networkId;
        /// <summary>
        /// Created with the object, so AnnotationItemList is non-null until a caller assigns null
        /// through its setter. The setter replaces the list reference and does not copy items.
        /// </summary>
        protected List<AnnotationItem> annotationItemList = new List<AnnotationItem>();
        protected EnumProviderType networkProvider;
        protected bool allowConnect;
        protected double score;
        protected bool isFavourite;

        /// <summary>
        /// Backing store for every directory property below. Because it is created inline, those
        /// getters never hit a null reference unless a subclass reassigns NEP. Unset values read as
        /// null strings, 0 and false.
        /// </summary>
        protected ProvisionedNEP NEP = new ProvisionedNEP();

        #region properties
        public double DirectoryScore
        {
            get { return directoryScore; }
            set { directoryScore = value; }
        }

        public double HistoryScore
        {
            get { return historyScore; }
            set { historyScore = value; }
        }

        public double SignalStrengthScore
        {
            get { return signalStrengthScore; }
            set { signalStrengthScore = value; }
        }

        /// <summary>
        /// A stored value, not a sum of DirectoryScore, HistoryScore and SignalStrengthScore, so
        /// whoever scores the network must set it.
        /// </summary>
        public double GrandTotalScore
        {
            get { return grandTotal; }
            set { grandTotal = value; }
        }

        public int NetworkId
        {
            get { return networkId; }
            set { networkId = value; }
        }

        public bool Display
        {
            get { return display; }
            set { display = value; }
        }

        public List<AnnotationItem> AnnotationItemList
        {
            get { return annotationItemList; }
            set { annotationItemList = value; }
        }

        public EnumProviderType NetworkProvider
        {
            get { return networkProvider; }
            set { networkProvider = value; }
        }

        public bool AllowConnect
        {
            get { return allowConnect; }
            set { allowConnect = value; }
        }

        public double Score
        {
            get { return score; }
            set { score = value; }
        }

        public bool IsFavourite
        {
            get { return isFavourite; }
            set { isFavourite = value; }
        }        

        //Directory Members
        public string DirectoryID
        {
            get { return NEP.DirectoryID; }
            set { NEP.DirectoryID = value; }
        }

        public string Prefix
        {
            get { return NEP.Prefix; }
            set { NEP.Prefix = value; }
        }

        public string Suffix
        {
            get { return NEP.Suffix; }
            set { NEP.Suffix = value; }
        }

        public string Account
        {
            get { return NEP.Account; }
            set { NEP.Account = value; }
        }
        public int DirectoryPriority
        {
            get { return NEP.DirectoryPriority; }
            set { NEP.DirectoryPriority = value; }
        }
        public bool iSEELEnabled
        {
            get { return NEP.iSEELEnabled; }
            set { NEP.iSEELEnabled = value; }
        }
        public string AuthMethod
        {
            get { return NEP.AuthMethod; }
            set { NEP.AuthMethod = value; }
        }
        public int KeyIndex
        {
            get { return NEP.KeyIndex; }
            set { NEP.KeyIndex = value; }
        }
        public string KeyValue
        {
            get { return NEP.KeyValue; }
            set { NEP.KeyValue = value; }
        }
        #endregion

    }

    /// <summary>
    /// Plain container for the directory values that BaseNetworkPolicy forwards to. Every member is
    /// an auto-property with no checks.
    /// </summary>
    public class ProvisionedNEP
    {
        public string DirectoryID { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string Account { get; set; }
        public int DirectoryPriority { get; set; }
        public bool iSEELEnabled { get; set; }
        public string AuthMethod { get; set; }
        public int KeyIndex { get; set; }
        public string KeyValue { get; set; }
    }
}
