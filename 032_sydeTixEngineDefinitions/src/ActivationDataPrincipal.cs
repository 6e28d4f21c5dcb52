/*
 * Plain data holder for an activation principal's credential and related fields, read and written
 * through XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// XmlSerializer reads and writes this type under a root element named Principal instead of the
    /// class name.
    /// </summary>
    [XmlRoot(ElementName = "Principal", IsNullable = false)]
    public class ActivationDataPrincipal
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public String Domain { get; set; }

        public string Prefix { get; set; }
        public string CredType { get; set; }
        public string ActivationEmail { get; set; }
    }
}
