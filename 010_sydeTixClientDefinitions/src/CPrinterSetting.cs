/*
 * Holds a network profile's default printer as a data contract, null until assigned.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CPrinterSetting {
        [DataMember]
        public CPrinterInfo DefaultPrinter;
    }
}
