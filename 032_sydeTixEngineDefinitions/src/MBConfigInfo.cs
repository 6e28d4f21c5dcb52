/*
 * Holds mobile broadband policy flags alongside the user's saved preferences, and resolves which
 * setting to apply. Each GetPreferred method returns the user's preference only when its matching
 * Is...SelectionAllowed flag is true; otherwise it returns a fixed default. The flags must
 * therefore be set before these methods give meaningful results. APN directories are copied when
 * set, whereas the restricted cause-code lists are stored by reference.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using System.Xml.Serialization;

namespace sydeTix.EngineDefinitions
{
    public class MBConfigInfo
    {
        #region Private members
        /// <summary>
        /// Null until SetAPNDirectories is called; GetAPNDirectories then returns this same
        /// instance, so edits made through it change the stored directories.
        /// </summary>
        Dictionary<String,MBNetworkDirectory> _apnDirectories;

        private Dictionary<string, List<string>> _restrictedCausecodeList;

        #endregion

        #region Public Members
        public Boolean IsBandSelectionAllowed { get; set; }

        public Boolean IsBearerSelectionAllowed { get; set; }

        public Boolean IsMBRadioSelectionAllowed { get; set; }

        public Boolean IsUserAllowedAPNEdit { get; set; }

        public Boolean IsRoamingAllowed { get; set; }

        public Boolean IsNetworkModeSelectionAllowed { get; set; }

        public Boolean IsSMSAllowed { get; set; }

        public Boolean IsMEPUnlockAllowed { get; set; }

        public EnumMBNetworkScanType AllowedManualNetworks { get; set; }

        public List<ApnInfo> GetAPNList { get; set; }

        public Boolean DisplayCausecodesAllowed { get; set; }

        public Dictionary<string, List<string>> GetRestrictedCausecodeList()
        {
            return _restrictedCausecodeList;
        }

        /// <summary>
        /// Keeps the caller's dictionary by reference, so later changes the caller makes to it are
        /// visible through GetRestrictedCausecodeList.
        /// </summary>
        public void SetRestrictedCausecodeList(Dictionary<string, List<string>> restrictedCausecodeList)
        {
            _restrictedCausecodeList = restrictedCausecodeList;
        }
        #endregion

        public void SetAPNDirectories(Dictionary<String, MBNetworkDirectory> apnDirectories)
        {
            // Copies the entries into a new dictionary, so later adds or removes on the caller's
            // dictionary do not affect this one. The MBNetworkDirectory objects themselves are
            // shared, and a null argument throws ArgumentNullException.
            this._apnDirectories = new Dictionary<string, MBNetworkDirectory>(apnDirectories);
        }

        public Dictionary<String,MBNetworkDirectory> GetAPNDirectories()
        {
            return this._apnDirectories;
        }

        #region User preferred values

        public EnumBandType UserPrefBand { get; set; }

        public EnumBearerType UserPrefBearer { get; set; }
        
        public EnumRadioState UserPrefMBRadio { get; set; }
        
        public EnumMBNetworkScanMode UserPrefScanMode { get; set; }
        
        public string UserPrefNetworkNumber { get; set; }

        public Boolean EnableMBSupport { get; set; }

        public ApnInfo GetAPNDetails { get; set; }
        #endregion

        /// <summary>
        /// Returns User Preferred Bearer if selection is allowed, otherwise returns Default Value
        /// </summary>
        public EnumBearerType GetPreferredBearer()
        {
            // TYPE_AUTOMATIC is returned whenever bearer selection is not allowed.
            EnumBearerType uBearer = EnumBearerType.TYPE_AUTOMATIC;
            if (this.IsBearerSelectionAllowed == true)
            {
                uBearer = this.UserPrefBearer;
            }
            return uBearer;
        }

       

        /// <summary>
        /// Returns User Preferred MB Radio Setting if selection is allowed, otherwise returns Default Value
        /// </summary>
        public EnumRadioState GetPreferredMBRadio()
        {
            // On is the fallback when radio selection is not allowed, whatever UserPrefMBRadio
            // holds.
            EnumRadioState uMBRadioState = EnumRadioState.On;
            if (this.IsMBRadioSelectionAllowed == true)
            {
               uMBRadioState = this.UserPrefMBRadio;
            }
            return uMBRadioState;
        }

        /// <summary>
        /// Returns User Preferred Network mode if selection is allowed, otherwise returns Default Value
        /// </summary>
        public EnumMBNetworkScanMode GetPreferredNetworkScanMode(out String networkNumber)
        {

            EnumMBNetworkScanMode scanMode  = EnumMBNetworkScanMode.Automatic;
            
            // The out value starts empty, so callers always receive a non-null string, even when
            // selection is disallowed or no network number was saved.
            networkNumber = string.Empty;

            if (this.IsNetworkModeSelectionAllowed == true)
            {
                // When selection is allowed, the saved scan mode is returned even if
                // UserPrefNetworkNumber is null or empty; in that case networkNumber stays empty.
                scanMode = this.UserPrefScanMode;
                if (!String.IsNullOrEmpty(this.UserPrefNetworkNumber))
                {
                    networkNumber = this.UserPrefNetworkNumber;
                }
            }
            return scanMode;
        }

        /// <summary>
        /// Returns User Preferred Band if selection is allowed, otherwise returns Default Value
        /// </summary>
        public EnumBandType GetPreferredBand()
        {
            // All bands is the fallback, so with IsBandSelectionAllowed false any saved
            // UserPrefBand is ignored.
            EnumBandType uBand = EnumBandType.RADIOBAND_All_Bands;
            if (this.IsBandSelectionAllowed == true)
            {
                uBand = this.UserPrefBand;
            }
            return uBand;
        }

    }
}
