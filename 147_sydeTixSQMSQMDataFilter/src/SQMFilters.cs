/*
 * Filters SQM attribute data by the rules in an XML file. SQMFiltersCache loads the file into
 * Record objects keyed by record type and, for each incoming record, uses the first key found
 * inside the lowered record class name. That Record can report that recording is off. Otherwise it
 * copies the raw attribute map, lets each native Element rewrite its own attribute through its
 * Rules, and lets each custom Element add attributes to a separate map. A Rule fires only when its
 * Conditions hold against the current map; it takes a value from an EP command, a static string,
 * another attribute or the old value, then stores it plain, encrypted or hashed. Initialize must
 * succeed first, or the cache only passes data through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.SQM.SQMRecord;
using sydeTix.galroLor;

namespace sydeTix.SQM.SQMDataFilter
{
    /// <summary>
    /// Root object for the deserialized filter file.
    /// </summary>
    public class SQMFilters
    {
        /// <summary>
        /// LoadMainSQMFilterFile reads these Record items and keeps only the first one for each
        /// non-empty Type.
        /// </summary>
        [XmlArray("Records")]
        [XmlArrayItem("Record", typeof(Record))]
        public ArrayList RecordFilterList { get; set; }
    }

    /// <summary>
    /// Filter definition for one record type, holding record-level rules plus the element lists
    /// that rewrite or add attributes.
    /// </summary>
    public class Record
    {
        /// <summary>
        /// Stored as written and matched by substring against the lowered class name, so only a
        /// lower-case Type can match; for example "connection" matches a class named
        /// "SQMConnectionRecord".
        /// </summary>
        [XmlAttribute("type")] public string Type { get; set; }

        /// <summary>
        /// The value "no", in any case, turns recording off before any rule is checked.
        /// </summary>
        [XmlAttribute("collect")] public string Collect { get; set; }

        /// <summary>
        /// Record-level rules are read only by DisableSQMRecording, and only discard rules that
        /// carry Conditions count there.
        /// </summary>
        [XmlArrayItem("Rule", typeof(Rule))]
        [XmlArray("Rules")]
        public ArrayList RecordRulesList { get; set; }

        /// <summary>
        /// Native elements can only rewrite attributes already in the record. They never add keys.
        /// </summary>
        [XmlArrayItem("Element", typeof(Element))]
        [XmlArray("NativeElements")]
        public ArrayList NativeElementsList { get; set; }

        /// <summary>
        /// Custom elements put their results into newAVPList, not into the transformed map.
        /// </summary>
        [XmlArrayItem("Element", typeof(Element))]
        [XmlArray("CustomElements")]
        public ArrayList CustomElementsList { get; set; }

        /// <summary>
        /// Native elements run first and custom elements run second, so custom rules read values
        /// that were already transformed. sqmRecordClass is passed in, but matching on it already
        /// happened in the cache.
        /// </summary>
        public void ApplyFilters(Dictionary<string, SQMAttributeData> rawAvpList,
                                    ref Dictionary<string, SQMAttributeData> transformedAVPList, ref Dictionary<string, SQMAttributeData> newAVPList, string sqmRecordClass, string sqmClassSubType)
        {
            // Working on a copy keeps rawAvpList unchanged, which DumpTransformations needs to
            // show before and after values.
            transformedAVPList = new Dictionary<string, SQMAttributeData>(rawAvpList);
            newAVPList = new Dictionary<string, SQMAttributeData>();
            if (NativeElementsList != null)
            {
                foreach (Element element in NativeElementsList)
                {
                    // Elements run in list order on the same map. A later rule whose source is
                    // sqmelement therefore sees values that earlier elements have already
                    // replaced.
                    element.TransformNativeData(ref transformedAVPList, Type, sqmClassSubType);
                }
            }

            if (CustomElementsList != null)
            {
                foreach (Element element in CustomElementsList)
                {
                    // The transformed map is passed by value here because custom elements only
                    // read it; their output goes to newAVPList.
                    element.AddNewAVP(transformedAVPList, ref newAVPList, Type, sqmClassSubType);
                }
            }
        }

        /// <summary>
        /// Returns true when Collect is "no", or when any discard rule's Conditions name
        /// sqmClassSubType as a media or application type. Otherwise returns false.
        /// </summary>
        public bool DisableSQMRecording(string sqmRecordClass, string sqmClassSubType)
        {
            bool disabledSQMRecording = false;

            if (!String.IsNullOrEmpty(Collect) && Collect.ToLower().Equals("no"))
            {
                return true;
            }

            if (RecordRulesList != null)
            {
                foreach (Rule rule in RecordRulesList)
                {
                    if (rule.FilteringCriteria != null && rule.GetDataFilter() == DataFilterType.DISCARD)
                    {
                        // A discard rule without Conditions is skipped, so it cannot disable
                        // recording by itself.
                        disabledSQMRecording = rule.FilteringCriteria.IsSubRecordTypeDisabled(sqmClassSubType);
                        // Stops at the first rule that disables; the flag cannot be reset to false
                        // after that.
                        if (disabledSQMRecording)
                            break;
                    }

                }
            }
            return disabledSQMRecording;
        }
    }

    /// <summary>
    /// One attribute target, addressed by a backslash-separated path, together with the rules that
    /// produce its value.
    /// </summary>
    public class Element
    {
        [XmlArrayItem("Rule", typeof (Rule))]
        [XmlArray("Rules")]
        public ArrayList RecordRulesList { get; set; }

        [XmlAttribute("xpath")]
        public string ElementXPATH { get; set; }

        /// <summary>
        /// Splits the path on backslashes and checks it against this record. Part 0 must appear
        /// inside the root element name, and for managed types part 1 must equal the subtype. The
        /// last part, lowered, becomes the attribute key. Example: for "conn\wifi\SSID", both
        /// checks must pass and the key is "ssid".
        /// </summary>
        private bool GetElementNameFromXPath(string xpath, string recordType, string subtype, ref string elementName )
        {
            string[] xPathparts = xpath.Split('\\');
            bool isManaged = false;
            string sqmRootElementName = String.Empty;
            string sqmElementSubtype = String.Empty;
            SQMUtils.GetRecordTypeRootElementAndSubtype(recordType, subtype, out sqmRootElementName, out sqmElementSubtype);
            // An empty first part, as in a path that starts with a backslash, skips the root
            // check.
            if (!String.IsNullOrEmpty(xPathparts[0]) && !sqmRootElementName.ToLower().Contains( xPathparts[0].ToLower()) ) 
            {
                return false;
            }
            // These Contains tests are case-sensitive on recordType. Only the three listed type
            // words get the subtype check.
            if( recordType.Contains("connection") || recordType.Contains("device") || recordType.Contains("application"))
            {
                isManaged = true;
            }
            // sqmElementSubtype is compared as returned, against the lowered path part, so it must
            // already be lower case to match.
            if (isManaged && !string.IsNullOrEmpty(xPathparts[1]) &&
                !sqmElementSubtype.Equals(xPathparts[1].ToLower()))
            {
                return false;
            }

            if (!String.IsNullOrEmpty(xpath))
			{
                // With no backslash, LastIndexOf gives -1 and the index becomes 0, so the whole
                // path is the key.
                int elementNameIndex = xpath.LastIndexOf('\\') + 1;
				elementName = xpath.Substring(elementNameIndex).ToLower();
			}
            
            return true;
        }

        /// <summary>
        /// Replaces one existing attribute using the first discard or replace rule whose conditions
        /// hold. If the path does not fit this record, or the attribute is absent, the map is left
        /// unchanged.
        /// </summary>
        public void TransformNativeData(ref Dictionary<string, SQMAttributeData> transformedAVPList, string recordType, string subtype)
        {
            if (!String.IsNullOrEmpty(ElementXPATH) && RecordRulesList != null)
            {
                string elementName =  string.Empty;
                
                // The path is lowered before matching, so path casing in the file does not matter
                // here.
                if (!GetElementNameFromXPath(ElementXPATH.ToLower(), recordType, subtype, ref elementName))
                {
                    return;
                }

                if (transformedAVPList.ContainsKey(elementName))
                {
                    foreach (Rule rule in RecordRulesList)
                    {
                        DataFilterType filterType;
                        filterType = rule.GetDataFilter();
                        // Rules of any other type are skipped for native data.
                        if (filterType == DataFilterType.DISCARD || filterType == DataFilterType.REPLACE)
                        {
                            SQMAttributeData transformedData = null;
                            SQMAttributeData oldData = transformedAVPList[elementName];
                            bool transformed = rule.ProcessFilter(oldData, transformedAVPList, out transformedData, recordType, subtype);
                            if (transformed)
                            {
                                // Removing and re-adding keeps the same key, so every raw key
                                // stays in the map.
                                transformedAVPList.Remove(elementName);
                                transformedAVPList.Add(elementName,transformedData);
                                // Only the first rule that transforms is applied; later rules in
                                // the list are not checked.
                                break;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds a new attribute from the rules for this path. This ignores whether the key
        /// already exists in the transformed map.
        /// </summary>
        public void AddNewAVP(Dictionary<string, SQMAttributeData> transformedAVPList, ref Dictionary<string, SQMAttributeData> newAVPList,
            string recordType, string subtype)
        {
            if (!String.IsNullOrEmpty(ElementXPATH))
            {
                string elementName = string.Empty;
                if (!GetElementNameFromXPath(ElementXPATH, recordType, subtype, ref elementName))
                {
                    return;
                }
                foreach (Rule rule in RecordRulesList)
                {
                    SQMAttributeData attrData = null;
                    // Passing null makes AddData start from an empty, vendor-flagged value instead
                    // of an existing one.
                    if (rule.ProcessNewData(null, transformedAVPList, out attrData, recordType, subtype))
                    {
                        // The first rule whose conditions pass wins. Later rules are still
                        // evaluated, including any EP commands they run, but their results are not
                        // stored.
                        if (!newAVPList.ContainsKey(elementName))
							newAVPList.Add(elementName, attrData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One filter action read from XML: its type, the visibility of the result, where the value
    /// comes from and the conditions under which it applies.
    /// </summary>
    public class Rule
    {
        [XmlAttribute("type")]
        public string FilterType { get; set; }

        [XmlAttribute("visibility")]
        public string Visibility { get; set; }

        [XmlAttribute("dataSource")]
        public string DataSource { get; set; }

        [XmlElement("Value")]
        public string Value { get; set; }

        [XmlElement("Conditions")]
        public FilterConditions FilteringCriteria { get; set; }

        /// <summary>
        /// Maps the type text, in any case, to DISCARD or REPLACE. Anything else, including empty,
        /// gives UNKNOWN.
        /// </summary>
        public DataFilterType GetDataFilter()
        {
            DataFilterType retVal = DataFilterType.UNKNOWN;
            if (!String.IsNullOrEmpty(FilterType))
            {
                //Based on the rule type we check if the data has to be discarded or modified
                switch (FilterType.ToLower())
                {
                    case "discard":
                        retVal = DataFilterType.DISCARD;
                        break;
                    case "replace":
                        retVal = DataFilterType.REPLACE;
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns true whenever the conditions hold, or when there are none, even if the data
        /// source yields nothing; in that case newData keeps the empty value from AddData.
        /// </summary>
        public bool ProcessNewData(SQMAttributeData oldData, Dictionary<string, SQMAttributeData> transformedAVPList, out SQMAttributeData newData, string recordType, string subtype)
        {
            newData = oldData;
            if (FilteringCriteria != null && !FilteringCriteria.IsConditionSatisfied(transformedAVPList))
            {
                return false;
            }

            newData = AddData(transformedAVPList, recordType, subtype);
            return true;
        }


        /// <summary>
        /// Returns false when the conditions fail or the type is not discard or replace; newData
        /// then equals oldData.
        /// </summary>
        public bool ProcessFilter(SQMAttributeData oldData, Dictionary<string, SQMAttributeData> transformedAVPList, out SQMAttributeData newData, string recordType, string subtype)
        {
            bool retVal = false;
            newData = oldData;
            if (FilteringCriteria != null && !FilteringCriteria.IsConditionSatisfied(transformedAVPList))
            {
                return false;
            }
            if (!String.IsNullOrEmpty(FilterType))
            {
                //Based on the rule type we check if the data has to be discarded or modified
                switch (FilterType.ToLower())
                {
                    case "discard":
                        newData = DiscardData();
                        return true;
                    case "replace":
                        newData = ReplaceData(oldData, transformedAVPList, recordType, subtype);
                        return true;
                } 
            }
            return retVal;
        }

        /// <summary>
        /// Discard rule implementation  .... this is more of a signaling mechanism 
        /// we are just replacing the SQMattributedata with empty string and setting
        /// visibility to transparent
        /// </summary>
        /// <returns></returns>
        private SQMAttributeData DiscardData()
        {
            // A discard leaves an empty plain value with the vendor flag set to false, whatever
            // the old flag was.
            return new SQMAttributeData(string.Empty, DataVisibilityType.PLAIN,false);            
        }

        /// <summary>
        /// Replace rule implementation..... Here we may call an EP command or read from another element
        /// </summary>
        /// <returns></returns>
        private SQMAttributeData ReplaceData(SQMAttributeData oldData, Dictionary<string, SQMAttributeData> transformedAVPList, string recordType, string subtype)
        {
            // If the source lookup fails, the old attribute is returned unchanged, visibility
            // included.
            SQMAttributeData replacedData = oldData;
            string newValue = string.Empty;
            if (GetDataFromSource(transformedAVPList, oldData, recordType, subtype, out newValue))
            {
                // When the source succeeds, visibility is applied to the new value while the old
                // vendor flag is kept.
                replacedData = ApplyVisibility(newValue, oldData);
            }
            return replacedData;
        }

        private SQMAttributeData AddData(Dictionary<string, SQMAttributeData> transformedAVPList, string recordType, string subtype)
        {
            // New attributes start empty and plain with the vendor flag set to true.
            // ApplyVisibility carries this flag over.
            var emptyData = new SQMAttributeData(string.Empty, DataVisibilityType.PLAIN, true);

            SQMAttributeData replacedData = emptyData;
            string newValue = string.Empty;
            if (GetDataFromSource(transformedAVPList, emptyData, recordType, subtype, out newValue))
            {
                replacedData = ApplyVisibility(newValue, emptyData);
            }
            return replacedData;
        }

        /// <summary>
        /// Returns the value to use in newValue and reports success. With no DataSource it succeeds
        /// with the old value, so a replace rule that sets only visibility="hashed" hashes the
        /// current value.
        /// </summary>
        private bool GetDataFromSource(Dictionary<string, SQMAttributeData> transformedAVPList, SQMAttributeData oldData, 
            string  recordType, string subtype,out string newValue)
        {
            bool retVal = false;
            // Default result; it stays in place whenever a source is named but gives nothing.
            newValue = oldData.Value;
            // An unrecognized DataSource name falls out of the switch and returns false.
            if (!String.IsNullOrEmpty(DataSource))
            {
                switch (DataSource.ToLower())
                {
                    case "om": 
                            // The "om" source needs a Value prefixed with "[var]" or "[cmd]"; the
                            // whole Value is lowered first, so the command text is lower case.
                            if (Value != null)
                            {
                                string fieldName = string.Empty;
                                string cmdLine = string.Empty;
                                if (Value.ToLower().StartsWith("[var]"))
                                {
                                    // Substring(5) strips the five-character prefix; for example
                                    // "[var]UserName" gives the field "username".
                                    fieldName = Value.ToLower().Substring(5);
                                    // Formats to "var /get  username", with two spaces, because
                                    // the format adds a space after the text that already ends in
                                    // one.
                                    cmdLine = string.Format("{0} {1}", "var /get ", fieldName);
                                }
                                else if (Value.ToLower().StartsWith("[cmd]"))
                                {
                                    cmdLine = Value.ToLower().Substring(5);
                                }
                                else
                                {
                                    // Any other prefix leaves the switch with retVal still false.
                                    break;
                                }
                                string tmpValue;

                                int status = EPCmdProxy.Instance.ExecuteEPCmd(cmdLine, out tmpValue);
                                // Only status 0 is treated as success; on any other status the old
                                // value remains.
                                if (status == 0)
                                {
                                    newValue = tmpValue;
                                    retVal = true;
                                }
                            }
                        break;
                    case "static":
                        if (Value != null)
                        {
                            // Static values are used exactly as written, without lowering.
                            newValue = Value;
                            retVal = true;
                        }
                        break;
                    case "sqmelement":
                        if (Value != null)
                        {
                            string elementName = string.Empty;
                            // Reads another attribute's current value from the transformed map, so
                            // it reflects transformations made earlier in the same pass.
                            if (GetElementNameFromXPath(Value, recordType,subtype,out elementName) && transformedAVPList.ContainsKey( elementName))
                            {
                                newValue = transformedAVPList[elementName].Value;
                                retVal = true;
                            }
                        }
                        break;
                }
            }
            else
                retVal = true;


            return retVal;
        }

        /// <summary>
        /// Same path checks as Element's version, but elementName is cleared first and returned
        /// through out. On failure the name stays empty.
        /// </summary>
        private bool GetElementNameFromXPath(string xpath, string recordType, string subtype, out string elementName )
        {
            elementName = string.Empty;
            string[] xPathparts = xpath.Split('\\');
            bool isManaged = false;
            string sqmRootElementName = String.Empty;
            string sqmElementSubtype = String.Empty;
            SQMUtils.GetRecordTypeRootElementAndSubtype(recordType, subtype, out sqmRootElementName, out sqmElementSubtype);
            if (!String.IsNullOrEmpty(xPathparts[0]) && !sqmRootElementName.ToLower().Contains(xPathparts[0].ToLower()))
            {
                return false;
            }
            if (recordType.Contains("connection") || recordType.Contains("device") || recordType.Contains("application"))
            {
                isManaged = true;
            }
            if (isManaged && !string.IsNullOrEmpty(xPathparts[1]) &&
                !sqmElementSubtype.Equals(xPathparts[1].ToLower()))
            {
                return false;
            }

            if (!String.IsNullOrEmpty(xpath))
            {
                int elementNameIndex = xpath.LastIndexOf('\\') + 1;
                elementName = xpath.Substring(elementNameIndex).ToLower();
            }

            return true;
        }

        /// <summary>
        /// Builds the stored attribute from newValue and the old vendor flag. Empty visibility
        /// means plain. Any unrecognized visibility text returns oldData as given, so newValue is
        /// not used.
        /// </summary>
        private SQMAttributeData ApplyVisibility(string newValue, SQMAttributeData oldData)
        {
            SQMAttributeData visTransformedData = oldData;
            if (!string.IsNullOrEmpty(Visibility))
            {
                switch (Visibility.ToLower())
                {
                    case "encrypted":
                        string encryptedvalue = string.Empty;
                        // An empty value stays empty instead of being encrypted, but it is still
                        // marked ENCRYPTED.
                        if (!string.IsNullOrEmpty(newValue))
                            encryptedvalue = EncryptData(newValue);
                        visTransformedData = new SQMAttributeData(encryptedvalue, DataVisibilityType.ENCRYPTED, oldData.IsVendorAttribute);
                        break;
                    case "hashed":
                        string hashvalue = string.Empty;
                        // An empty value stays empty instead of being hashed, but it is still
                        // marked HASHED.
                        if (!string.IsNullOrEmpty(newValue))
                            hashvalue = HashData(newValue);
                        visTransformedData = new SQMAttributeData(hashvalue, DataVisibilityType.HASHED, oldData.IsVendorAttribute);
                        break;
                    case "plain":
                        visTransformedData = new SQMAttributeData(newValue, DataVisibilityType.PLAIN, oldData.IsVendorAttribute);
                        break;
                }
            }
            else
            {
                visTransformedData = new SQMAttributeData(newValue, DataVisibilityType.PLAIN, oldData.IsVendorAttribute);
            }
            return visTransformedData;
        }

        /// <summary>
        /// Produces the encrypted text with KeyCrypto.Encrypt, passing false as the second
        /// argument.
        /// </summary>
        private string EncryptData(string plainText)
        {
            string cmdLine = string.Format("{0} {1}", "var /get ", "accountID");
            string accountIDInfo = String.Empty;
            int retEPCMD = EPCmdProxy.Instance.ExecuteEPCmd(cmdLine, out accountIDInfo);



            string encText = KeyCrypto.Encrypt(plainText, false);

            return encText;
        }

        /// <summary>
        /// Returns the Base64 MD5 digest of the text's bytes in Encoding.Default, so equal text
        /// hashes alike only under the same default encoding.
        /// </summary>
        private string HashData(string plainText)
        {
            var hashProvider = MD5.Create();
            var hashBytes = hashProvider.ComputeHash(Encoding.Default.GetBytes(plainText));
            return Convert.ToBase64String(hashBytes);
        }
    }

    /// <summary>
    /// Optional criteria attached to a rule. Connection and provisioner criteria gate rules on
    /// attribute data, while media and application criteria only decide whether recording is
    /// disabled.
    /// </summary>
    public class FilterConditions
    {
        [XmlElement("ConnectionType")]
        public ConnectionCondition ConnectionTypeCriteria { get; set; }
        [XmlElement("ProvisionerType")]
        public ProvisionerCondition ProvisionerTypeCriteria { get; set; }
        [XmlElement("MediaType")]
        public SubRecordTypeCondition MediaTypeCriteria { get; set; }
        [XmlElement("ApplicationType")]
        public SubRecordTypeCondition ApplicationTypeCriteria { get; set; }

        /// <summary>
        /// True when a non-empty subtype equals the media or application type value, compared
        /// without case.
        /// </summary>
        public bool IsSubRecordTypeDisabled(string sqmSubType)
        {
            if (!String.IsNullOrEmpty(sqmSubType))
            {
                if (this.MediaTypeCriteria != null && this.MediaTypeCriteria.IsConditionSatisfied(sqmSubType))
                {
                    return true;
                }
                if (this.ApplicationTypeCriteria != null && this.ApplicationTypeCriteria.IsConditionSatisfied(sqmSubType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All present criteria must pass; a missing criterion counts as passed, so empty
        /// Conditions always pass. Media and application types are not checked here.
        /// </summary>
        public bool IsConditionSatisfied(Dictionary<string, SQMAttributeData> transformedAVPList)
        {
            if(ConnectionTypeCriteria != null && !ConnectionTypeCriteria.IsConditionSatisfied(transformedAVPList))
            {
                return false;
            }

            if (ProvisionerTypeCriteria != null && !ProvisionerTypeCriteria.IsConditionSatisfied(transformedAVPList))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Shared "value" attribute read by each condition type.
    /// </summary>
    public abstract class AbstractFilterCondition
    {

        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public class ConnectionCondition : AbstractFilterCondition
    {
        /// <summary>
        /// Passes when Value is empty or the record has no connectionstatuscode. "inherited"
        /// requires the status to equal the integer code of SqmCode.InheritedConnection, written as
        /// text. "clientinitiated" requires any other status.
        /// </summary>
        public bool IsConditionSatisfied(Dictionary<string, SQMAttributeData> transformedAVPList)
        {
            if (!String.IsNullOrEmpty(Value) && transformedAVPList.ContainsKey("connectionstatuscode"))
            {
                var connectionStatus = transformedAVPList["connectionstatuscode"].Value;
                // Unrecognized Value text passes.
                switch (Value.ToLower())
                {
                    case "inherited":
                        if (!connectionStatus.Equals(((int)SqmCode.InheritedConnection).ToString()))
                            return false;
                        break;
                    case "clientinitiated":
                        if (connectionStatus.Equals(((int)SqmCode.InheritedConnection).ToString()))
                            return false;
                        break;
                }
            }
            return true;
        }
    }
    public class ProvisionerCondition : AbstractFilterCondition
    {
        /// <summary>
        /// Uses only whether a directoryid attribute exists: "personal" requires it to be absent
        /// and "provisioned" requires it present. "unknown", any other text or a null Value passes.
        /// </summary>
        public bool IsConditionSatisfied(Dictionary<string, SQMAttributeData> transformedAVPList)
        {
            if (Value != null)
            {
                switch (Value.ToLower())
                {
                    case "unknown":
                        break;
                    case "personal":
                        if (transformedAVPList.ContainsKey("directoryid"))
                            return false;
                        break;
                    case "provisioned":
                        if (!transformedAVPList.ContainsKey("directoryid"))
                            return false;
                        break;
                }
            }
            return true;
        }
    }

    public class SubRecordTypeCondition : AbstractFilterCondition
    {
        /// <summary>
        /// Case-insensitive equality with the record subtype. currentType must be non-null, which
        /// IsSubRecordTypeDisabled ensures before calling.
        /// </summary>
        public bool IsConditionSatisfied(string currentType)
        {
            if (Value != null && Value.ToLower().Equals(currentType.ToLower()))
            {
                return true;                
            }
            return false;
        }
    }

    /// <summary>
    /// Holds the loaded Record set between Initialize and UnInitialize. Both query methods act only
    /// while _isInitialized is true.
    /// </summary>
    public class SQMFiltersCache
    {
        private IAppLog _log;
        /// <summary>
        /// Keyed by Record.Type exactly as written in the file.
        /// </summary>
        private Dictionary<string, Record> _configuredFilters;
        private bool _isInitialized = false;
        
        public SQMFiltersCache()
        {
        }

        /// <summary>
        /// Clears the filters so a later Initialize reloads the file; calling it when not
        /// initialized does nothing.
        /// </summary>
        public void UnInitialize()
        {
            try
            {
                if (!_isInitialized)
                    return;
                _isInitialized = false;
                if (_configuredFilters != null)
                {
                    _configuredFilters.Clear();
                    _configuredFilters = null;
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception un-initializing SQMFitlersCache {0}", ex.Message);
            }
        }

        /// <summary>
        /// Logs, under the tag "SQMT:", each raw attribute with its old and new value and
        /// visibility, then each added attribute. Each raw key is still present because
        /// transformations only remove and re-add the same key.
        /// </summary>
        private void DumpTransformations( Dictionary<string, SQMAttributeData> rawAvpList,
                                    Dictionary<string, SQMAttributeData> transformedAVPList, Dictionary<string, SQMAttributeData> newAVPList )
        {
            // SQM Attr Transformation logging
            IAppLog sqmAttrLog = new AppLog("", true);
            sqmAttrLog.Tag = "SQMT:";
            foreach (var data in rawAvpList)
            {
                if (transformedAVPList.ContainsKey(data.Key))
                {
                    string attrLog = string.Format(" Attribute:{0} DataTransformation:[{1}]=>[{2}] VisibilityTransformation:[{3}]=>[{4}]",
                            data.Key,
                            data.Value.Value, transformedAVPList[data.Key].Value, data.Value.Visibility, transformedAVPList[data.Key].Visibility);
                    sqmAttrLog.Info(attrLog);

                }
            }
            foreach (var newData in newAVPList)
            {
                string attrLog = string.Format(" NewAttribute:{0} Data:[{1}] Visibility:[{2}]",
                                                newData.Key, newData.Value.Value, newData.Value.Visibility);
                sqmAttrLog.Info(attrLog);
            }
        }


        /// <summary>
        /// Always leaves transformedAVPList as a copy of the raw list, even when uninitialized,
        /// when the class is empty, when no filter matches or when an exception is logged.
        /// newAVPList is replaced only when a Record is applied.
        /// </summary>
        public void ApplyFilters(string sqmRecordClass, string sqmClassSubType, Dictionary<string, SQMAttributeData> rawAVPList,
                                ref Dictionary<string, SQMAttributeData> transformedAVPList, ref Dictionary<string, SQMAttributeData> newAVPList, bool logTransformations)
        {
            // Copied before the try block so callers get the pass-through result on every path.
            transformedAVPList = new Dictionary<string, SQMAttributeData>(rawAVPList);
            try
            {
                if (!_isInitialized || string.IsNullOrEmpty(sqmRecordClass))
                {
                    return;
                }

                foreach (var kvp in _configuredFilters)
                {
                    // Uses the first key, in dictionary enumeration order, that appears inside the
                    // lowered class name; only that Record is applied.
                    if (sqmRecordClass.ToLower().Contains(kvp.Key))
                    {
                        var filterConfig = kvp.Value;                        
                        filterConfig.ApplyFilters(rawAVPList, ref transformedAVPList, ref newAVPList, sqmRecordClass, sqmClassSubType);

                        // Logging happens only for the matched Record and only when requested;
                        // both branches then stop the loop.
                        if (!logTransformations)
                            break;

                        DumpTransformations(rawAVPList, transformedAVPList, newAVPList);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception while applying SQM Filters {0}", ex.Message);
            }

        }

        /// <summary>
        /// Returns false when uninitialized, when the class is empty or when no key matches.
        /// Otherwise it returns the matched Record's decision.
        /// </summary>
        public bool IsRecordingDisabled(string sqmRecordClass, string sqmClassSubType)
        {
			bool retVal = false;
			if(!_isInitialized)
			{
				return retVal;
			}
            if (!string.IsNullOrEmpty(sqmRecordClass))
            {
                foreach (var kvp in _configuredFilters)
                {
                    if (sqmRecordClass.ToLower().Contains(kvp.Key))
                    {
                        var filterConfig = kvp.Value;
                        retVal = filterConfig.DisableSQMRecording(sqmRecordClass, sqmClassSubType);
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Repeat calls return true without reloading. A failed load leaves _isInitialized false,
        /// so the next call creates a new dictionary and tries again.
        /// </summary>
        public bool Initialize()
        {
            if (_isInitialized)
            {
                return true;
            }
            _log = new AppLog("", true);
            _configuredFilters = new Dictionary<string, Record>();
            _isInitialized = LoadMainSQMFilterFile();
            return _isInitialized;
        }

        /// <summary>
        /// Searches the profile's Custom folder first and then the profile folder, and loads the
        /// first SQMFilters.xml found. A missing file or an exception gives false.
        /// </summary>
        private bool LoadMainSQMFilterFile()
        {
            bool bloaded = false;
            try
            {
                string filterFilePathUri = string.Empty;
                string customPath = string.Format(@"{0}\{1}", ActivePath.GetActiveProfilePath(), "Custom");
                filterFilePathUri = Path.Combine(customPath, "SQMFilters.xml");
                if (!File.Exists(filterFilePathUri))
                {
                    // The fallback is checked only when the Custom copy does not exist.
                    filterFilePathUri = Path.Combine(ActivePath.GetActiveProfilePath(), "SQMFilters.xml");
                }

                if (!File.Exists(filterFilePathUri))
                {
                    _log.Info("SQMFilter: Error . Filter file {0} not found", filterFilePathUri);
                    bloaded = false;
                }
                else
                {
                    var sqmFilters = SQMUtils.DeserializeFromXml<SQMFilters>(filterFilePathUri);
                    // A null result or one without Records still counts as loaded, leaving no
                    // filters configured.
                    if (sqmFilters != null && sqmFilters.RecordFilterList != null)
                    {
                        foreach (Record rec in sqmFilters.RecordFilterList)
                        {
                            // Records with an empty Type are ignored, and for a duplicate Type
                            // only the first Record is kept.
                            if (!String.IsNullOrEmpty(rec.Type) && !_configuredFilters.ContainsKey(rec.Type))
                            {
                                _configuredFilters.Add(rec.Type, rec);
                            }
                        }
                    }
                    bloaded = true;
                }
            }
            catch (Exception ex)
            {
                _log.Info("SQMFilter: Exception loading SQMFilters.xml {0}", ex.Message);
                bloaded = false;
            }
            return bloaded;
        }
    }
}
