using System;
using System.IO;
using System.Xml.Serialization;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Turns EventAuditDetails into its XML string and back, as ApplicationRecord does for
    /// application details.
    /// </summary>
    public class EventAuditRecord
    {
        public string SerializeEventAuditDetails(EventAuditDetails details)
        {
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    new XmlSerializer(typeof(EventAuditDetails)).Serialize(writer, details);
                    return writer.ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Null for an empty or unreadable string.
        /// </summary>
        public EventAuditDetails CreateEventAuditDetails(string xmlAuditDetails)
        {
            if (string.IsNullOrEmpty(xmlAuditDetails))
            {
                return null;
            }
            try
            {
                using (StringReader reader = new StringReader(xmlAuditDetails))
                {
                    return new XmlSerializer(typeof(EventAuditDetails)).Deserialize(reader) as EventAuditDetails;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
