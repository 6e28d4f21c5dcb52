using System;
using System.Collections.Generic;
using System.Security;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// A class representing the common properties of all SQM records
    /// </summary>
    public abstract class AbstractSQMRecord : ISQMRecord
    {
        /// <summary>
        /// Holds the record's attributes keyed by lowercase name. Every lookup in this class
        /// lowercases the requested name first, so a key stored with capitals is never found.
        /// </summary>
        private Dictionary<string, SQMAttributeData> avp = new Dictionary<string,SQMAttributeData>();
        /// <summary>
        /// Holds the vendor extension attributes. They appear in the output only through
        /// GetVendorAttributeXMLString, inside the customElements wrapper.
        /// </summary>
        private Dictionary<string, SQMAttributeData> newAVP = new Dictionary<string,SQMAttributeData>();

        /// <summary>
        /// Class Name of the record
        /// </summary>
        public string ClassName
        {
            get;
            set;
        }

        /// <summary>
        /// Root element of the record
        /// </summary>
        public string RootElement
        {
            get;
            set;
        }

        /// <summary>
        /// Subclass of the record
        /// </summary>
        public string SubClass
        {
            get;
            set;
        }

        /// <summary>
        /// Flag that indicates whether to log transformations during filtering or not
        /// </summary>
        public bool LogTransformations
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a copy of the AVP list
        /// </summary>
        /// <returns>Copy of AVP List</returns>
        public Dictionary<string, SQMAttributeData> GetAttributeValuePairs()
        {
            // The copy is shallow. Adding or removing keys on the result does not change the
            // record, but both dictionaries share the same SQMAttributeData instances.
            return new Dictionary<string, SQMAttributeData>(avp);
        }

        /// <summary>
        /// Sets the existing Media Record AVP list with the list provided
        /// </summary>
        /// <param name="avpList">AVP list to replace the existing list with</param>
        /// <param name="newAVPList">List of SQM (Not base network) elements as a part of vendor extensions</param>
        public void SetAttributeValuePairs(Dictionary<string, SQMAttributeData> avpList,Dictionary<string, SQMAttributeData> newAVPList)
        {
            // Both lists are copied, so later changes to the caller's dictionaries do not reach
            // the record. Keys are kept exactly as given and must already be lowercase to be found
            // by the lookups below.
            avp = new Dictionary<string, SQMAttributeData>(avpList);
            // A null vendor list keeps the vendor attributes already held instead of clearing
            // them.
            if (newAVPList != null)
            {
                newAVP = new Dictionary<string, SQMAttributeData>(newAVPList);
            }
        }

        /// <summary>
        /// Sets attribute with the value specified
        /// </summary>
        /// <param name="attribute">Name of the attribute to be set</param>
        /// <param name="value">Attribute value</param>
        /// <returns>Success/Failure status</returns>
        public SQM_ERR_CODE SetAttribute(string attribute, string value)
        {
            // A null or empty name or value is rejected, so this method never stores an empty
            // value.
            if (string.IsNullOrEmpty(attribute) || string.IsNullOrEmpty(value))
            {
                return SQM_ERR_CODE.ERR_FAIL_INVALID_INPUT_PARAMS;
            }
            else
            {
                // Names are stored lowercase, so "ClientId" and "clientid" refer to the same
                // entry.
                string attrName = attribute.ToLower();
                if (avp != null)
                {
                    // The first value wins. An existing attribute is left unchanged and the call
                    // still returns ERR_SUCCESS.
                    if (!avp.ContainsKey(attrName))
                    {
                        avp.Add(attrName, new SQMAttributeData(value, DataVisibilityType.PLAIN, false));
                    }
                }
            }
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Format the record for correct syntax and remove empty tags
        /// </summary>
        /// <param name="formattedData">formattedData</param>
        public virtual SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Only null is rejected here; an empty string is accepted.
            if (formattedData == null)
            {
                return SQM_ERR_CODE.ERR_FAIL_INVALID_INPUT_PARAMS;
            }
            else
            {
                // On failure the output is cleared before returning. On success formattedData is
                // returned unchanged.
                SQM_ERR_CODE err = ValidateRecordData();
                if (err != SQM_ERR_CODE.ERR_SUCCESS)
                {
                    formattedData = string.Empty;
                    return err;
                }
                else
                {
                    return SQM_ERR_CODE.ERR_SUCCESS;
                }
            }
        }

        /// <summary>
        /// Validates Record Data for parameters not available
        /// </summary>
        /// <returns></returns>
        private SQM_ERR_CODE ValidateRecordData()
        {
            // clientid is mandatory. A missing key and an empty value both fail with
            // ERR_FAIL_MANDATORY_PARAMS_NOT_AVAILABLE.
            if (avp.ContainsKey("clientid"))
            {
                if (string.IsNullOrEmpty(avp["clientid"].Value))
                {
                    return SQM_ERR_CODE.ERR_FAIL_MANDATORY_PARAMS_NOT_AVAILABLE;
                }
            }
            else
            {
                return SQM_ERR_CODE.ERR_FAIL_MANDATORY_PARAMS_NOT_AVAILABLE;
            }
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Gets XML String for Vendor Extension Attributes
        /// </summary>
        /// <returns>XML String for vendor attributes, empty if none available</returns>
        protected string GetVendorAttributeXMLString()
        {
            // Stays empty when no vendor attribute has a value, so no empty customElements wrapper
            // is written.
            string vendorattributestring = string.Empty;
            if (newAVP != null)
            {
                string currentelement;
                foreach (KeyValuePair<string, SQMAttributeData> kvp in newAVP)
                {
                    currentelement = string.Empty;
                    // Attributes with a null or empty value are skipped entirely.
                    if (!string.IsNullOrEmpty(kvp.Value.Value))
                    {
                        // The prefix marks visibility: "[E]" for encrypted, "[H]" for hashed, and
                        // none for plain or unknown. Only the value is escaped; the key is
                        // inserted as stored.
                        switch (kvp.Value.Visibility)
                        {
                            case DataVisibilityType.ENCRYPTED:
                                // Example: key "os" with encrypted value "a&b" gives <element
                                // name="os" value="[E]a&amp;b" />.
                                currentelement = string.Format("<element name=\"{0}\" value=\"[E]{1}\" />", kvp.Key, SecurityElement.Escape(kvp.Value.Value));
                                break;
                            case DataVisibilityType.HASHED:
                                currentelement = string.Format("<element name=\"{0}\" value=\"[H]{1}\" />", kvp.Key, SecurityElement.Escape(kvp.Value.Value));
                                break;
                            default:
                                currentelement = string.Format("<element name=\"{0}\" value=\"{1}\" />", kvp.Key, SecurityElement.Escape(kvp.Value.Value));
                                break;
                        }
                        vendorattributestring += currentelement;
                    }
                }
                if (!string.IsNullOrEmpty(vendorattributestring))
                {
                    vendorattributestring = string.Format("<customElements>{0}</customElements>", vendorattributestring);
                }
            }
            return vendorattributestring;
        }

        /// <summary>
        /// Gets the xml formatted string for the 'attributeName'
        /// </summary>
        /// <param name="attributeName">Name of the attribute</param>
        /// <param name="xmlEncode">Flag to indicate whether the attribute contains excluded characters that need to be XML Encoded</param>
        /// <returns>XMLString for attribute</returns>
        protected string GetXMLString(string attributeName, bool xmlEncode)
        {
            string xmlstring = string.Empty;
            if (!string.IsNullOrEmpty(attributeName))
            {
                // The name is lowercased only for the lookup. The tag uses attributeName as
                // passed, so "ClientName" looks up "clientname" but writes
                // <ClientName>...</ClientName>.
                string newAttributeName = attributeName.ToLower();
                if (avp.ContainsKey(newAttributeName))
                {
                    if (!string.IsNullOrEmpty(avp[newAttributeName].Value))
                    {
                        string valueString = avp[newAttributeName].Value;
                        // Without xmlEncode the stored value is written as is, so the caller must
                        // know it has no XML special characters.
                        if (xmlEncode)
                        {
                            valueString = SecurityElement.Escape(avp[newAttributeName].Value);
                        }

                        // Uses the same visibility prefixes as the vendor elements. For example, a
                        // hashed value "x" under the name "ip" gives <ip>[H]x</ip>.
                        switch (avp[newAttributeName].Visibility)
                        {
                            case DataVisibilityType.ENCRYPTED:
                                xmlstring = string.Format("<{0}>[E]{1}</{2}>", attributeName, valueString, attributeName);
                                break;
                            case DataVisibilityType.HASHED:
                                xmlstring = string.Format("<{0}>[H]{1}</{2}>", attributeName, valueString, attributeName);
                                break;
                            default:
                                xmlstring = string.Format("<{0}>{1}</{2}>", attributeName, valueString, attributeName);
                                break;
                        }
                    }
                }
            }
            return xmlstring;
        }

        /// <summary>
        /// Gets the value of the attribute (without string indicating the visibility type)
        /// </summary>
        /// <param name="attributeName">Name of the attribute</param>
        /// <returns>Value of the attribute, empty string if attribute is missing</returns>
        protected string GetAttributeValue(string attributeName)
        {
            // Returns an empty string for a null or empty name, a missing attribute or an empty
            // value, so callers cannot tell these cases apart. No visibility prefix is added.
            string attributeValue = string.Empty;
            if (!string.IsNullOrEmpty(attributeName))
            {
                string name = attributeName.ToLower();
                if (avp.ContainsKey(name))
                {
                    if (!string.IsNullOrEmpty(avp[name].Value))
                    {
                        return avp[name].Value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the xml formatted string for 'clientid' attribute
        /// </summary>
        /// <remarks>
        /// The ClientID format for every record contains the timestamp attribute
        /// and hence is handled seperately in the base class instead of the derived class
        /// </remarks>
        /// <param name="timeStampAttribute">TimeStamp attribute of the 'ClientID' node</param>
        /// <returns>XMLString of ClientID element</returns>
        protected string GetClientIDXMLString(string timeStampAttribute)
        {
            string xmlstring = string.Empty;
            // Returns empty when the timestamp is empty or clientid is absent. The timestamp goes
            // inside single quotes and the value is written without escaping.
            if (!string.IsNullOrEmpty(timeStampAttribute) && avp.ContainsKey("clientid"))
            {
                        switch (avp["clientid"].Visibility)
                        {
                            case DataVisibilityType.ENCRYPTED:
                                // Example: timestamp "123" with hashed value "abc" gives <clientId
                                // timestamp='123'>[H]abc</clientId>. The element is spelled
                                // clientId even though the key is lowercase.
                                xmlstring = string.Format("<clientId timestamp='{0}'>[E]{1}</clientId>", timeStampAttribute, avp["clientid"].Value);
                                break;
                            case DataVisibilityType.HASHED:
                                xmlstring = string.Format("<clientId timestamp='{0}'>[H]{1}</clientId>", timeStampAttribute, avp["clientid"].Value);
                                break;
                            default:
                                xmlstring = string.Format("<clientId timestamp='{0}'>{1}</clientId>", timeStampAttribute, avp["clientid"].Value);
                                break;
                        }
            }
            return xmlstring;
        }
    }
}
