/*
 * Defines the XML shape of an account record, read and written by XmlSerializer: a name, an owner,
 * and a list of named text attributes. ACAAccount turns the owner text into an enum.
 * ACAAcctAttribute maps its attribute name to and from ENUMACCOUNTATTRIBUTE and reports which
 * attributes are mandatory.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace sydeTix.Shared.MultiUserAccount
{
    [Serializable]
    public class ACAAccount
    {
        [XmlAttribute("Name")]
        public string AccountName { get; set; }

        [XmlAttribute("Owner")]
        public string Owner { get; set; }

        [XmlIgnore]
        public ENUMACCOUNTOWNER AccountOwner
        {
            get
            {
                // The match ignores case, so "ACA" or "Aca" gives ACA; null or any other owner
                // gives UNKNOWN. XmlIgnore keeps this computed value out of the XML.
                return string.Equals(Owner, "aca", StringComparison.OrdinalIgnoreCase) ? ENUMACCOUNTOWNER.ACA : ENUMACCOUNTOWNER.UNKNOWN;
            }
        }

        /// <summary>
        /// Serializes as a Properties element holding one Attribute element per entry. Each entry
        /// has a Name attribute and carries its value as element text.
        /// </summary>
        [XmlArray("Properties")]
        [XmlArrayItem("Attribute")]
        public List<ACAAcctAttribute> AttributeList { get; set; }
    }

    [Serializable]
    public class ACAAcctAttribute
    {
        [XmlAttribute("Name")]
        public string AttrName { get; set; }

        [XmlText]
        public string Value { get; set; }

        public ENUMACCOUNTATTRIBUTE GetAttributeType()
        {
            // AttrName must be non-null, since ToLower is called on it. Names are compared
            // lower-cased, so "UserName" maps to ATTR_USERNAME.
            switch (AttrName.ToLower())
            {
                case "domain": return ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN;
                case "prefix": return ENUMACCOUNTATTRIBUTE.ATTR_PREFIX;
                case "username": return ENUMACCOUNTATTRIBUTE.ATTR_USERNAME;
                case "password": return ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD;
                case "activationemail": return ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL;
                case "credtype": return ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE;

                default:
                    return ENUMACCOUNTATTRIBUTE.ATTR_UNKNOWN;
            }
        }

        public string AttributeStringFromEnum(ENUMACCOUNTATTRIBUTE val)
        {
            // Enum values with no case below return this empty string.
            string strval = string.Empty;

            switch (val)
            {
                case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN: strval = "domain"; break;
                case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX: strval = "prefix"; break;
                case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME: strval = "username"; break;
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD: strval = "password"; break;
                case ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE: strval = "credtype"; break;
                case ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL: strval = "activationemail"; break;
                case ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT: strval = "naiformat"; break;
            }

            return strval;
        }

        /// <summary>
        /// Only domain, username and password are mandatory; every other name, including unknown
        /// ones, is not.
        /// </summary>
        internal bool IsMandatory()
        {
            var type = this.GetAttributeType();

            switch (type)
            {
                case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:
                case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:
                    return true;
            }

            return false;
        }
    }
}
