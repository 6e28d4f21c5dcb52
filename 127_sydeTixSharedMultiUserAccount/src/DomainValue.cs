/*
 * Wraps one string value for XML serialization.
 */
using System;
using System.Xml.Serialization;
using System.Security;
using System.Xml;

namespace sydeTix.Shared.MultiUserAccount
{
    [Serializable]
    public class DomainValue
    {
        /// <summary>
        /// Written as the enclosing element's text, with no child element.
        /// </summary>
        [XmlText(typeof(string))]
        public string Value { get; set; }
    }
}
