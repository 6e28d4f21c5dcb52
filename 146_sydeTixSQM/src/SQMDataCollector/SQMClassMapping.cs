/*
 * Describes one SQM record class read from an XML class map by XmlSerializer: its name, root
 * element, transformation-logging flag, assembly name, and a list of key-to-classpath entries. It
 * also builds record objects for that class. SQMDataCollector deserializes each SQMCLASS element
 * into this type, matches a subtype against FQCNS, and then calls GetClassObject(key). That
 * overload picks a concrete record type from a fixed switch on the lower-cased class name and key.
 * A second path builds a type by classpath through reflection. That path needs LoadAssembly to run
 * first, because LoadAssembly sets the assembly reference it reads.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using sydeTix.Logger;

namespace sydeTix.SQM.SQMDataCollector
{
    /// <summary>
    /// Each instance stands for one SQMCLASS element. The collector uses SQMClassName as its
    /// dictionary key, so two elements with the same name make the collector's Add throw and stop
    /// the map load.
    /// </summary>
    public class SQMCLASS
    {
        /// <summary>
        /// Set only by LoadAssembly. The classpath overload of GetClassObject dereferences it, so
        /// that overload needs LoadAssembly to have run first.
        /// </summary>
        private Assembly assemblyReference;
        private string assemblyPath;
        private string _sqmclassname;
        private string _assemblyname;

        [ XmlAttribute("name")]
        public string SQMClassName
        {
            get { return _sqmclassname; }
            set { _sqmclassname = value; }
        }

        [XmlAttribute("root")]
        public string RootElement { get; set; }

        [XmlAttribute("logTransformations")]
        public string LogTransformations {get;set;}

        [XmlAttribute("assembly")]
        public string AssemblyName
        {
            get { return _assemblyname; }
            set { _assemblyname = value; }
        }

        /// <summary>
        /// Serialized as an FQCNS element holding FQCN children. The collector walks this list to
        /// find a subtype key before asking for an object. The backing _fqcns starts as an empty
        /// list, so a class element with no FQCNS still iterates.
        /// </summary>
        [XmlArrayItem("FQCN",typeof(FQCN))]
        [XmlArray("FQCNS")]
        public ArrayList FQCNS
        {
            get { return _fqcns; }
            set { _fqcns = value; }
        }

        /// <summary>
        /// The match is case-insensitive on exactly "yes". Null, empty, or any other text such as
        /// "true" gives false.
        /// </summary>
        public bool EnableTransformationLogging()
        {
            bool resultValue = false;

            if ( !string.IsNullOrEmpty(this.LogTransformations) && this.LogTransformations.ToLower().Equals("yes"))
            {
                resultValue = true;
            }

            return resultValue;
        }

        /// <summary>
        /// Joins Path and AssemblyName with a backslash, so Path should not end in one. For
        /// example, Path "C:\App" and AssemblyName "Rec.dll" give "C:\App\Rec.dll". Load failures
        /// surface as exceptions from Assembly.LoadFrom rather than as a false result.
        /// </summary>
        public bool LoadAssembly(string Path)
        {
            assemblyPath = Path + @"\" + this.AssemblyName;
            assemblyReference = Assembly.LoadFrom(assemblyPath);
            return (assemblyReference != null);
        }

        /// <summary>
        /// Looks up classpath in the loaded assembly and calls a constructor taking (class name,
        /// root element, key). Returns null when the type is not found. Because of the "as" cast,
        /// it also returns null when the created object does not implement ISQMRecord.
        /// </summary>
        public sydeTix.SQM.SQMRecord.ISQMRecord GetClassObject(string classpath, string key)
        {
            Type t = assemblyReference.GetType(classpath);
            if ( t != null)
            {
                //create the object
                object o;
                o = Activator.CreateInstance(t, new object[] {SQMClassName, RootElement, key } );
                return o as sydeTix.SQM.SQMRecord.ISQMRecord;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the class name or key is empty, or when the pair has no match in the
        /// switch below.
        /// </summary>
        public sydeTix.SQM.SQMRecord.ISQMRecord GetClassObject(string key)
        {
            if (string.IsNullOrEmpty(this.SQMClassName) || string.IsNullOrEmpty(key))
            {
                return null;
            }

            // Both values are lower-cased, so a map entry such as "SQMConnection" with key "WiFi"
            // still matches. The constructors receive the original key and SQMClassName, not the
            // lowered copies.
            string className = this.SQMClassName.ToLower();
            string identifier = key.ToLower();

            // Classes with several subtypes use an inner switch, while single-subtype classes
            // accept one key only. An unmatched key falls through to break and the final null; for
            // example, "sqmconnection" with "bluetooth" returns null.
            switch (className)
            {
                case "sqmconnection":
                    #region
                    switch (identifier)
                    {
                        case "wifi":
                            return new sydeTix.SQM.SQMConnectionRecord.SQMWifiConnectionRecord(SQMClassName, RootElement, key);
                        case "mobiledata":
                            return new sydeTix.SQM.SQMConnectionRecord.SQM3GConnectionRecord(SQMClassName, RootElement, key);
                        case "ethernet":
                            return new sydeTix.SQM.SQMConnectionRecord.SQMEnetConnectionRecord(SQMClassName, RootElement, key);
                        case "dial":
                            return new sydeTix.SQM.SQMConnectionRecord.SQMDialConnectionRecord(SQMClassName, RootElement, key);
                        case "dsl":
                            return new sydeTix.SQM.SQMConnectionRecord.SQMDSLConnectionRecord(SQMClassName, RootElement, key);
                    }
                    #endregion
                    break;
                case "sqmdevice":
                    #region
                    switch (identifier)
                    {
                        case "wifi":
                            return new sydeTix.SQM.SQMDeviceRecord.SQMWifiDeviceRecord(SQMClassName, RootElement, key);
                        case "mobiledata":
                            return new sydeTix.SQM.SQMDeviceRecord.SQM3GDeviceRecord(SQMClassName, RootElement, key);
                        case "ethernet":
                            return new sydeTix.SQM.SQMDeviceRecord.SQMEnetDeviceRecord(SQMClassName, RootElement, key);
                        case "dial":
                            return new sydeTix.SQM.SQMDeviceRecord.SQMDialDeviceRecord(SQMClassName, RootElement, key);
                        case "dsl":
                            return new sydeTix.SQM.SQMDeviceRecord.SQMDSLDeviceRecord(SQMClassName, RootElement, key);
                    }
                    #endregion
                    break;
                case "sqmclient":
                    #region
                    if (identifier.Equals("client"))
                    {
                        return new sydeTix.SQM.SQMClientRecord.SQMClientRecord(this.SQMClassName, this.RootElement, key);
                    }
                    #endregion
                    break;
                case "sqmuseracceptance":
                    #region
                    if (identifier.Equals("useracceptance"))
                    {
                        return new sydeTix.SQM.SQMUserAcceptanceRecord.SQMUserAcceptanceRecord(this.SQMClassName, this.RootElement, key);
                    }
                    #endregion
                    break;

                case "sqmusage":
                    #region
                    if (identifier.Equals("usage"))
                    {
                        return new sydeTix.SQM.SQMUsageRecord.SQMUsageRecord(this.SQMClassName, this.RootElement, key);
                    }
                    #endregion
                    break;

                case "sqmapplication":
                    #region
                    switch (identifier)
                    {
                        case "vpn":
                            return new sydeTix.SQM.SQMApplicationRecord.SQMVPNApplicationRecord(SQMClassName, RootElement, key);
                        case "rop":
                            return new sydeTix.SQM.SQMApplicationRecord.SQMROPApplicationRecord(SQMClassName, RootElement, key);
                    }
                    #endregion
                    break;

                case "sqmeventaudit":
                    #region
                    if (identifier.Equals("eventaudit"))
                    {
                        return new sydeTix.SQM.SQMEventAuditRecord.SQMEventAuditRecord(this.SQMClassName, this.RootElement, key);
                    }
                    #endregion
                    break;
                case "sqmconnectionquality":
                    #region
                    if (identifier.Equals("connectionquality"))
                    {
                        return new sydeTix.SQM.SQMConnectionQualityRecord.SQMConnectionQualityRecord(this.SQMClassName, this.RootElement, key);
                    }
                    #endregion
                    break;
            }
            return null;
        }
        private ArrayList _fqcns = new ArrayList();

    }

    /// <summary>
    /// One FQCN child element. The key attribute names the subtype that the collector matches
    /// case-insensitively. The element text is the class path used by the reflection overload of
    /// GetClassObject.
    /// </summary>
    public class FQCN
    {
        private string _key;
        private string _classpath;

        [XmlAttribute("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [XmlText(typeof(string))]
        public string Classpath
        {
            get { return _classpath; }
            set { _classpath = value; }
        }
    }
}
