/*
 * Describes one SQMCLASS entry of the class map, as filled in by XmlSerializer, and turns a
 * subtype key into an ISQMRecord. The name, root, logTransformations and assembly attributes and
 * the FQCNS list of FQCN items all come from deserialization. GetClassObject(key) picks a concrete
 * record type from a fixed table of class name and subtype, both compared in lowercase, and passes
 * the class name, root element and key to that type's constructor. The classpath overload resolves
 * a type by name from an assembly instead, so LoadAssembly must run before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using sydeTix.SQM.SQMRecord;

namespace sydeTix.SQM.DataCollector
{
    public class SQMCLASS
    {
        /// <summary>
        /// Set by LoadAssembly and read only by the classpath overload of GetClassObject; being
        /// private, XmlSerializer does not touch them.
        /// </summary>
        private Assembly _assemblyReference;
        private string _assemblyPath;

        /// <summary>
        /// Name attribute; SQMDataCollector uses it as the dictionary key, and it is the first
        /// constructor argument of every record built here.
        /// </summary>
        [XmlAttribute("name")]
        public string SQMClassName { get; set; }

        /// <summary>
        /// Root attribute, passed to each record; the collector uses it as the queued file's root
        /// element.
        /// </summary>
        [XmlAttribute("root")]
        public string RootElement { get; set; }

        [XmlAttribute("logTransformations")]
        public string LogTransformations { get; set; }

        [XmlAttribute("assembly")]
        public string AssemblyName { get; set; }

        [XmlArray("FQCNS")]
        [XmlArrayItem("FQCN")]
        public List<FQCN> FQCNS { get; set; }

        public bool EnableTransformationLogging()
        {
            // True for "yes" in any casing; null, empty or any other text gives false.
            return string.Equals(LogTransformations, "yes", StringComparison.OrdinalIgnoreCase);
        }

        public bool LoadAssembly(string path)
        {
            // Example: path "bin" and assembly "Records.dll" give "bin\Records.dll". A missing or
            // unloadable file makes LoadFrom throw to the caller instead of returning false.
            _assemblyPath = Path.Combine(path, AssemblyName);
            _assemblyReference = Assembly.LoadFrom(_assemblyPath);
            return _assemblyReference != null;
        }

        public ISQMRecord GetClassObject(string classpath, string key)
        {
            // Calling this before LoadAssembly leaves _assemblyReference null, so this line
            // throws. An unknown type name makes GetType return null, and the method then returns
            // null.
            var classType = _assemblyReference.GetType(classpath);
            if (classType != null)
            {
                object[] args = new object[] { SQMClassName, RootElement, key };
                // The type needs a constructor that takes the three strings in this order; a type
                // that does not implement ISQMRecord yields null through the as cast.
                return Activator.CreateInstance(classType, args) as ISQMRecord;
            }
            return null;
        }

        /// <summary>
        /// Built-in table lookup; returns null for an empty class name or key and for any pair the
        /// table does not list.
        /// </summary>
        public ISQMRecord GetClassObject(string key)
        {
            ISQMRecord classObject = null;
            if (string.IsNullOrEmpty(SQMClassName) || string.IsNullOrEmpty(key))
            {
                return classObject;
            }

            // Both values are lowercased only for matching; the constructors get the original
            // values. Example: "SQMConnection" with "WiFi" selects SQMWifiConnectionRecord, built
            // with "SQMConnection" and "WiFi".
            var className = SQMClassName.ToLower();
            var subType = key.ToLower();

            switch (className)
            {
                case "sqmconnection":
                    switch (subType)
                    {
                        case "wifi":
                            classObject = new SQMWifiConnectionRecord(SQMClassName, RootElement, key);
                            break;
                        case "mobiledata":
                            classObject = new SQM3GConnectionRecord(SQMClassName, RootElement, key);
                            break;
                        case "ethernet":
                            classObject = new SQMEnetConnectionRecord(SQMClassName, RootElement, key);
                            break;
                        case "dial":
                            classObject = new SQMDialConnectionRecord(SQMClassName, RootElement, key);
                            break;
                        case "dsl":
                            classObject = new SQMDSLConnectionRecord(SQMClassName, RootElement, key);
                            break;
                    }
                    break;
                case "sqmdevice":
                    switch (subType)
                    {
                        case "wifi":
                            classObject = new SQMWifiDeviceRecord(SQMClassName, RootElement, key);
                            break;
                        case "mobiledata":
                            classObject = new SQM3GDeviceRecord(SQMClassName, RootElement, key);
                            break;
                        case "ethernet":
                            classObject = new SQMEnetDeviceRecord(SQMClassName, RootElement, key);
                            break;
                        case "dial":
                            classObject = new SQMDialDeviceRecord(SQMClassName, RootElement, key);
                            break;
                        case "dsl":
                            classObject = new SQMDSLDeviceRecord(SQMClassName, RootElement, key);
                            break;
                    }
                    break;
                // Classes with a single record type accept only one fixed subtype word; any other
                // key leaves the result null.
                case "sqmclient":
                    if (subType == "client")
                    {
                        classObject = new SQMClientRecord(SQMClassName, RootElement, key);
                    }
                    break;
                case "sqmuseracceptance":
                    if (subType == "useracceptance")
                    {
                        classObject = new SQMUserAcceptanceRecord.SQMUserAcceptanceRecord(SQMClassName, RootElement, key);
                    }
                    break;
                case "sqmusage":
                    if (subType == "usage")
                    {
                        classObject = new SQMUsageRecord.SQMUsageRecord(SQMClassName, RootElement, key);
                    }
                    break;
                case "sqmapplication":
                    switch (subType)
                    {
                        case "vpn":
                            classObject = new SQMVPNApplicationRecord(SQMClassName, RootElement, key);
                            break;
                        case "rop":
                            classObject = new SQMROPApplicationRecord(SQMClassName, RootElement, key);
                            break;
                    }
                    break;
                case "sqmeventaudit":
                    if (subType == "eventaudit")
                    {
                        classObject = new SQMEventAuditRecord(SQMClassName, RootElement, key);
                    }
                    break;
                case "sqmconnectionquality":
                    if (subType == "connectionquality")
                    {
                        classObject = new SQMConnectionQualityRecord(SQMClassName, RootElement, key);
                    }
                    break;
                case "diag":
                    switch (subType)
                    {
                        case "fhis":
                            classObject = new FHISDiagRecord(SQMClassName, RootElement, key);
                            break;
                        case "acamigration":
                            classObject = new AcaMigrationDiagRecord(SQMClassName, RootElement, key);
                            break;
                    }
                    break;
                case "wifidiag":
                    if (subType == "wifidetails")
                    {
                        classObject = new SQMWiFiDetailsDiagRecord(SQMClassName, RootElement, key);
                    }
                    break;
            }

            return classObject;
        }
    }
}
