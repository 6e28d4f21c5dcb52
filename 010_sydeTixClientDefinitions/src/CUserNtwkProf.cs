/*
 * Describes a user network profile: its name, behaviour flags, optional printer and proxy
 * settings, and whether it can be deleted or modified or is the default.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]

    [KnownType(typeof(CPrinterSetting))]
    [KnownType(typeof(CProxySetting))]
    public class CUserNtwkProf {
        [DataMember]
        public string Name;
        [DataMember]
        public bool HomeNetwork = false;
        [DataMember]
        public bool DisableAutoConnect = false;
        [DataMember]
        public bool DisableVPNAutoConnect = false;
        [DataMember]
        public bool PhoneOrMifiNetwork = false;
        /// <summary>
        /// PrinterSetting and ProxySetting stay null until assigned; the KnownType entries let the
        /// serializer carry both nested types.
        /// </summary>
        [DataMember]
        public CPrinterSetting PrinterSetting;
        [DataMember]
        public CProxySetting ProxySetting;

        [DataMember]
        public bool CanDelete;
        [DataMember]
        public bool CanModify;
        [DataMember]
        public bool IsDefault;
    }
}
