/*
 * Pairs an account name with five Provided flags that match the credential fields of VPNUserInfo,
 * with a single flag covering both its current and next passcodes. XmlSerializer binds each
 * property to its named element.
 */
using System.Xml.Serialization;

namespace sydeTix.VPNAssistantPlugin
{
    public class VPNAccount
    {
        [XmlElement("AccountName")]
        public string AccountName
        {
            get;
            set;
        }

        [XmlElement("UserNameProvided")]
        public bool UserNameProvided
        {
            get;
            set;
        }

        [XmlElement("PasswordProvided")]
        public bool PasswordProvided
        {
            get;
            set;
        }

        [XmlElement("DomainProvided")]
        public bool DomainProvided
        {
            get;
            set;
        }

        [XmlElement("PinProvided")]
        public bool PinProvided
        {
            get;
            set;
        }

        [XmlElement("PasscodeProvided")]
        public bool PasscodeProvided
        {
            get;
            set;
        }
    }
}
