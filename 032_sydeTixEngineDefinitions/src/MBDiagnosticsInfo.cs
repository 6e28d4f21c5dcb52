/*
 * Collects mobile broadband diagnostic readings as text values, each paired with an EnumMBField
 * property of the matching name. The two halves of a pair are separate auto-properties, so nothing
 * links them, and code that fills one must set its partner itself. Every value is null or the
 * enum's zero value until assigned.
 */
using System;
using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    public class MBDiagnosticsInfo
    {
        public MBDiagnosticsInfo()
        {

        }

        public String Model { get; set; }

        public String Manufacturer { get; set; }

        public String HardwareSerialNumber { get; set; }

        public String SignalQuality { get; set; }

        public String ServiceType { get; set; }

        public String NetworkSelectionMode { get; set; }

        public String RoamingStatus { get; set; }

        public String CountryCode { get; set; }

        public String NetworkCode { get; set; }

        public String CellID { get; set; }

        public String PSC { get; set; }

        public String LocationAreaCode { get; set; }

        public String PreferredPLMNList { get; set; }

        /// <summary>
        /// EnumModel through EnumPreferredPLMNList mirror the thirteen string properties above, one
        /// for one and in the same order.
        /// </summary>
        public EnumMBField EnumModel { get; set; }

        public EnumMBField EnumManufacturer { get; set; }

        public EnumMBField EnumHardwareSerialNumber { get; set; }

        public EnumMBField EnumSignalQuality { get; set; }

        public EnumMBField EnumServiceType { get; set; }

        public EnumMBField EnumNetworkSelectionMode { get; set; }

        public EnumMBField EnumRoamingStatus { get; set; }

        public EnumMBField EnumCountryCode { get; set; }

        public EnumMBField EnumNetworkCode { get; set; }

        public EnumMBField EnumCellID { get; set; }

        public EnumMBField EnumPsc { get; set; }

        public EnumMBField EnumLocationAreaCode { get; set; }

        public EnumMBField EnumPreferredPLMNList { get; set; }

    }
}
