using System;
using System.Xml.Serialization;

namespace sydeTix.SoftwareManager.Config
{
    /// <summary>
    /// The software manager's configuration (SoftwareManagerConfig.xml in the software update folder).
    /// Without a ClientSoftwareUpdate element the client software update is off.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SoftwareManagerConfig
    {
        public SoftwareManagerConfigClientSoftwareUpdate ClientSoftwareUpdate { get; set; }
    }

    public class SoftwareManagerConfigClientSoftwareUpdate
    {
        [XmlAttribute]
        public SoftwareManagerConfigClientSoftwareUpdateSUOptions SUOptions { get; set; }

        [XmlIgnore]
        public bool SUOptionsSpecified { get; set; }
    }

    public enum SoftwareManagerConfigClientSoftwareUpdateSUOptions
    {
        NotifyBeforeDownload,
        AutoDownloadNotifyInstallation,
        AutoDownloadAndInstall,
    }

    /// <summary>
    /// A software image: the files of one client version, with their SHA1 digests, and the binary
    /// depots they are downloaded from.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SoftwareImageSpec
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public DateTime Timestamp { get; set; }

        [XmlElement("BinarySource")]
        public BinarySource[] BinarySource { get; set; }

        public SoftwareImageSpecClientProgramFile ClientProgramFile { get; set; }
    }

    public class SoftwareImageSpecClientProgramFile
    {
        [XmlElement("Target")]
        public TargetFile[] Target { get; set; }

        [XmlElement("Exclusion")]
        public ExclusionIgnoredFile[] Exclusion { get; set; }

        [XmlElement("PostUpdateAction")]
        public RunCLI[] PostUpdateAction { get; set; }
    }

    /// <summary>
    /// One file of an image; FileName is relative to the client folder.
    /// </summary>
    public class TargetFile
    {
        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public long Length { get; set; }

        [XmlAttribute]
        public DateTime Timestamp { get; set; }

        [XmlAttribute(DataType = "base64Binary")]
        public byte[] DigestValue { get; set; }
    }

    /// <summary>
    /// A binary depot: the base URL its files are fetched from.
    /// </summary>
    public class BinarySource
    {
        [XmlAttribute]
        public string URL { get; set; }
    }

    /// <summary>
    /// A client file that an update leaves alone: not changed, not added or not deleted.
    /// </summary>
    public class ExclusionIgnoredFile
    {
        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public bool DoNotChange { get; set; }

        [XmlAttribute]
        public bool DoNotAdd { get; set; }

        [XmlAttribute]
        public bool DoNotDelete { get; set; }
    }

    public enum RunCLIContext
    {
        System,
        User,
    }

    /// <summary>
    /// A command line and the context (system or logged-on user) it runs in.
    /// </summary>
    public class RunCLI
    {
        [XmlAttribute]
        public RunCLIContext Context { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// Run-once packages: their files, commands and binary depots.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class RunOncePackageImage
    {
        [XmlElement("BinarySource")]
        public BinarySource[] BinarySource { get; set; }

        [XmlElement("RunOncePackage")]
        public RunOncePackage[] RunOncePackage { get; set; }
    }

    public class RunOncePackage
    {
        [XmlAttribute]
        public string UID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public DateTime Timestamp { get; set; }

        [XmlElement("BinarySource")]
        public BinarySource[] BinarySource { get; set; }

        [XmlElement("Target")]
        public TargetFile[] Target { get; set; }

        [XmlElement("RunCLI")]
        public RunCLI[] RunCLI { get; set; }
    }
}
