using System;
using System.Xml.Serialization;

namespace sydeTix.galroLor
{
    /// <summary>
    /// One audited event (a rule or configuration check), carried as XML between the plug-ins and
    /// the engine's event audit record.
    /// </summary>
    [XmlRoot(ElementName = "EventAuditDetails", IsNullable = false)]
    public class EventAuditDetails
    {
        [XmlElement("occurrenceTime")]
        public DateTime OccurrenceTime { get; set; }
        [XmlElement("auditGroup")]
        public AuditGroupType GroupType { get; set; }
        [XmlElement("status")]
        public AuditStatusType Status { get; set; }
        [XmlElement("description")]
        public AuditDescriptionType Description { get; set; }
        [XmlElement("auditItem")]
        public string AuditItemName { get; set; }
    }
}
