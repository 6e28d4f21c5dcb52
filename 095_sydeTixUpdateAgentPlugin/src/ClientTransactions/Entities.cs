/*
 * XML-serializable records for update jobs, the file resources they carry, job status reports, a
 * file queue and a service description. Each type with Load and Store builds its own XmlSerializer
 * and passes it to SerializerHelper, which swallows failures, so a failed Load yields null and a
 * failed Store writes nothing. Jobs are kept one file per JobID in a directory: JobsLoader reads
 * every XML file there and saves each job through Job.Store. A job received later can be merged
 * into a stored one with CopyFrom, which pairs resources through FileManifest's loose Equals.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using sydeTix.galroLor;

namespace sydeTix.UpdateAgent.Plugin.ClientTransactions
{
    [XmlRoot(ElementName = "Job", IsNullable = false)]
    public class Job
    {
        /* For Serialization */
        [XmlAttribute ("ID")]
        public string JobID { get; set; }

        [XmlAttribute ("IsPersistent")]
        public bool IsPersistent { get; set; }

        [XmlAttribute ("Service")]
        public string ServiceName { get; set; }

        [XmlElement (ElementName = "Resource", Type = typeof (FileManifest))]
        public List<FileManifest> ResourceList { get; set; }

        public Job ()
        {
            ResourceList = new List<FileManifest> ();
        }

        /// <summary>
        /// Rebuilds ResourceList in the order of the incoming job. A resource that matches an
        /// existing one keeps the existing object, so local fields such as Status, Retry, FileName
        /// and LastModified survive, and only its transfer attributes are refreshed. Resources
        /// found only in this job are dropped. JobID and ServiceName are left unchanged.
        /// </summary>
        public void CopyFrom (Job job)
        {
            var resList = new List<FileManifest> ();
            foreach (FileManifest manifest in job.ResourceList)
            {
                // Find uses FileManifest.Equals, which can match on a shared URL, so a resource
                // can pair with one that differs in Location or FileName.
                FileManifest fileManifest = ResourceList.Find (fmTest => fmTest.Equals (manifest));
                if (fileManifest != null)
                {
                    fileManifest.URLs = manifest.URLs;
                    fileManifest.Compressed = manifest.Compressed;
                    fileManifest.Encrypted = manifest.Encrypted;
                    fileManifest.Priority = manifest.Priority;
                    fileManifest.Signed = manifest.Signed;
                    fileManifest.Format = manifest.Format;
                    fileManifest.Checksum = manifest.Checksum;

                    // A resource that failed before is set back to Pending, so the refreshed job
                    // tries it again; other statuses stay as they are.
                    if (fileManifest.Status == ResourceStatus.Failed)
                        fileManifest.Status = ResourceStatus.Pending;

                    resList.Add (fileManifest);
                }
                else
                    resList.Add (manifest.Clone () as FileManifest);
            }
            ResourceList = resList;
            IsPersistent = job.IsPersistent;
        }

        public static Job Load (string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer (typeof (Job), new Type[] { typeof (UpdateService), typeof (FileManifest) });
            return SerializerHelper<Job>.Load (xmlSerializer, fileName);
        }

        /// <summary>
        /// Writes the job as &lt;JobID&gt;.xml inside directoryPath. A job with a null or empty
        /// JobID is never written.
        /// </summary>
        public void Store (string directoryPath)
        {
            if (!String.IsNullOrEmpty (JobID))
            {
                string fileName = Path.Combine (directoryPath, JobID.ToString () + ".xml");
                // If the combined path resolves outside directoryPath, nothing is stored; a JobID
                // such as "..\\other" is one such case.
                if (!IsInsideDirectory (directoryPath, fileName))
                    return;
                XmlSerializer xmlSerializer = new XmlSerializer (typeof (Job), new Type[] { typeof (UpdateService), typeof (FileManifest) });
                SerializerHelper<Job>.Store (xmlSerializer, fileName, this);
            }
        }

        /// <summary>
        /// Compares full paths with no regard to case. The trailing separator is appended so that a
        /// base of "C:\\jobs" does not count "C:\\jobs2\\a.xml" as inside. An empty directoryPath
        /// means the current directory, and any path error gives false.
        /// </summary>
        private static bool IsInsideDirectory (string directoryPath, string fileName)
        {
            try
            {
                string baseDir = Path.GetFullPath (String.IsNullOrEmpty (directoryPath) ? "." : directoryPath);
                if (!baseDir.EndsWith (Path.DirectorySeparatorChar.ToString ()))
                    baseDir += Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath (fileName);
                return fullPath.StartsWith (baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }

    [XmlRoot(ElementName = "UpdateResponse", IsNullable = false)]
    public class JobsResponse
    {
        [XmlElement (ElementName = "Job", Type = typeof (Job))]
        public List<Job> Jobs { get; set; }

        /// <summary>
        /// Reads XML text whose root is UpdateResponse and whose Job elements repeat. The text is
        /// turned into ASCII bytes first. Unlike the SerializerHelper loads, a parse error here is
        /// thrown to the caller.
        /// </summary>
        public static JobsResponse Load (string xml)
        {
            var xmlSerializer = new XmlSerializer (typeof (JobsResponse), new Type[] { typeof(Job), typeof(FileManifest) });
            return (JobsResponse)xmlSerializer.Deserialize (XmlReader.Create (new MemoryStream (Encoding.ASCII.GetBytes (xml))) );
        }
    }

    // Have to do this magic because Win CE can't deal with the NULL XmlSerializer constructor
    public class JobsLoader
    {
        public static List<Job> Load (string directoryPath)
        {
            List<Job> jobs = new List<Job> ();

            // An exception while listing the directory ends the scan, and the jobs read so far are
            // still returned, possibly none.
            try
            {
                foreach (string fileName in Directory.GetFiles (directoryPath, "*.xml"))
                {
                    Job job = Job.Load (Path.Combine (directoryPath, fileName));
                    // A file that fails to parse is skipped, because SerializerHelper.Load
                    // returns null rather than throwing.
                    if (job != null)
                        jobs.Add (job);
                }
            }
            catch { }

            return jobs;
        }

        /// <summary>
        /// Each job goes through Job.Store, so jobs without a JobID are silently left out.
        /// </summary>
        public static void Save (string directoryPath, List<Job> jobs)
        {
            foreach (Job job in jobs)
                job.Store (directoryPath);
        }
    }

    public class JobStatus
    {
        [XmlAttribute]
        public string StatusUpdate { get; set; }
        [XmlAttribute]
        public string JobID { get; set; }
        [XmlAttribute]
        public string ProfileID { get; set; }
        [XmlAttribute]
        public string ClientID { get; set; }
    }

    public class UpdateStatus
    {
        [XmlElement(ElementName = "Job", Type = typeof (JobStatus))]
        public List<JobStatus> JobStatusList { get; set; }

        public UpdateStatus()
        {
            JobStatusList = new List<JobStatus>();
        }

        /// <summary>
        /// True when no status entries have been added.
        /// </summary>
        public bool IsEmpty
        {
            get { return JobStatusList.Count <= 0; }
        }

        /// <summary>
        /// Serializes into the caller's buffer through an XmlWriter created over it.
        /// </summary>
        public void Store(StringBuilder xmlBuffer)
        {
            var serializer = new XmlSerializer(typeof(UpdateStatus), new[] { typeof(JobStatus) });
            serializer.Serialize(XmlWriter.Create(xmlBuffer), this);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file, and the XML is written as UTF-8. Closing the
        /// writer also closes the file stream.
        /// </summary>
        public void Store(string filepath)
        {
            var xmlSerializer = new XmlSerializer(typeof(UpdateStatus), new[] { typeof(JobStatus) });
            System.IO.FileStream fileStream = new System.IO.FileStream(filepath, FileMode.Create);
            System.IO.TextWriter writer = new System.IO.StreamWriter(fileStream, new System.Text.UTF8Encoding());
            xmlSerializer.Serialize(writer, this);
            writer.Close();
        }

        public static UpdateStatus Load(string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UpdateStatus), new[] { typeof(JobStatus) });
            return SerializerHelper<UpdateStatus>.Load(xmlSerializer, fileName);
        }
    }

    /// <summary>
    /// One transferable resource. The attributes are exchanged as XML, while FileName, LastModified
    /// and Retry are local state that serialization skips.
    /// </summary>
    [Serializable]
    public class FileManifest : ICloneable
    {
        // Begin Service.BandServerManager serialization
        //
        public const int MaxUploadRetry = 30;
        public const int MaxDownloadRetry = 3;
        public string JobId;

        /// <summary>
        /// Download resources get 3 attempts. Any other direction gets 30.
        /// </summary>
        [XmlIgnore]
        public int MaxRetry
        {
            get
            {
                if (Direction == Direction.Download)
                    return MaxDownloadRetry;
                return MaxUploadRetry;
            }
        }
        //End Service.BandServerManager Serialization


        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Location { get; set; }

        /// <summary>
        /// The same value as Name. Equals and GetHashCode use it.
        /// </summary>
        [XmlIgnore]
        public string Service
        {
            get { return Name; }
        }

        [XmlAttribute]
        public int Size { get; set; }

        [XmlAttribute]
        public bool Encrypted { get; set; }

        [XmlAttribute]
        public bool Signed { get; set; }

        [XmlAttribute]
        public int Priority { get; set; }

        [XmlAttribute]
        public Direction Direction { get; set; }

        [XmlAttribute]
        public ResourceStatus Status { get; set; }

        [XmlAttribute]
        public Format Format { get; set; }

        [XmlAttribute]
        public bool Compressed { get; set; }

        [XmlAttribute]
        public string Checksum { get; set; }

        [XmlElement(ElementName = "URL", Type = typeof(string))]
        public List<string> URLs { get; set; }

        [XmlIgnore]
        public DateTime LastModified { get; set; }

        [XmlIgnore]
        public string FileName { get; set; }

        [XmlIgnore]
        public int Retry { get; set; }

        /// <summary>
        /// Two manifests match when Direction and Service are equal, FileName and Location are
        /// equal or empty on either side, and, when both have URLs, at least one URL is shared. For
        /// example, URLs {u1,u2} and {u2} match, and so do an empty list and {u1}. Otherwise
        /// reference equality decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is FileManifest)
            {
                FileManifest manifest = obj as FileManifest;

                if (manifest.Direction == Direction && manifest.Service == Service)
                {
                    if (String.IsNullOrEmpty(FileName) || String.IsNullOrEmpty(manifest.FileName) || FileName == manifest.FileName)
                    {
                        if (String.IsNullOrEmpty(Location) || String.IsNullOrEmpty(manifest.Location) || Location == manifest.Location)
                        {
                            if (URLs != null && URLs.Count > 0 && manifest.URLs != null && manifest.URLs.Count > 0)
                            {
                                foreach (string url in manifest.URLs)
                                {
                                    if (URLs.Contains (url))
                                        return true;
                                }
                            }
                            else
                                return true;
                        }
                    }
                }
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            if (Service != null && URLs != null)
                return Service.GetHashCode () << 8 + URLs.GetHashCode ();

            return base.GetHashCode();
        }

        public FileManifest()
        {
            URLs = new List<string> ();
        }

        /// <summary>
        /// MemberwiseClone would leave both objects pointing at one URL list, so the copy gets a
        /// fresh list holding the same URLs.
        /// </summary>
        public object Clone()
        {
            FileManifest manifest = MemberwiseClone() as FileManifest;
            manifest.URLs = new List<string> ();
            manifest.URLs.AddRange (URLs);
            return manifest;
        }
    }


    /// <summary>
    /// Shared load and store steps. Both swallow every exception, so callers get no error, only a
    /// null result on load.
    /// </summary>
    public static class SerializerHelper<Type> where Type : class
    {
        /// <summary>
        /// Attempts to construct a new instance, by loading in file data from "fileName" and deserializing into the current type.
        /// </summary>
        public static Type Load(XmlSerializer xmlSerializer, string fileName)
        {
            // A missing file, a read error or malformed XML all fall through to the default value,
            // which is null because Type is a class.
            try { using (XmlReader xmlReader = XmlReader.Create (SecuredXML.ReadXMLWithReader (fileName, SecuredXML.UnSecureOption.None))) return (Type)xmlSerializer.Deserialize (xmlReader); } catch { }
            return default(Type);
        }

        /// <summary>
        /// Serializes the current instance into a file located at "fileName".
        /// </summary>
        public static void Store(XmlSerializer xmlSerializer, string fileName, Type obj)
        {
            // The parent directory is created first so the write can succeed on first use. If this
            // step fails, the write below is still attempted.
            try { Directory.CreateDirectory (Path.GetDirectoryName (fileName)); }
            catch { }

            try { using (XmlWriter xmlWriter = XmlWriter.Create(fileName)) xmlSerializer.Serialize(xmlWriter, obj); }
            catch { }
        }
    }

    /// <summary>
    /// A queue of resources stored under a FileQueue root, with one File element per manifest.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "FileQueue", IsNullable = false)]
    public class FilesLoader
    {
        [XmlElement(ElementName = "File", Type=typeof(FileManifest))]
        public List<FileManifest> ServiceList { get; set; }

        public static FilesLoader Load(string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(FilesLoader), new[] { typeof(FileManifest) });
            return SerializerHelper<FilesLoader>.Load(xmlSerializer, fileName);
        }

        public void Store(string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(FilesLoader), new[] { typeof(FileManifest) });
            SerializerHelper<FilesLoader>.Store(xmlSerializer, fileName, this);
        }
    }


    /// <summary>
    /// Service settings stored under a ServiceInterface root. Named manifests in ResourceList are
    /// reached through the indexer.
    /// </summary>
    [XmlRoot(ElementName = "ServiceInterface", IsNullable = false)]
    public class UpdateService
    {
        public const string JobRequestName = "UpdateService";
        public const string JobStatusName = "UpdateStatus";

        /* Serialize Data */
        [XmlAttribute]
        public string ClientId { get; set; }
        /// <summary>
        /// The manifest named UpdateService, found through the indexer. Null if there is none.
        /// </summary>
        [XmlIgnore]
        public FileManifest JobsRequest
        {
            get { return this[JobRequestName]; }
        }
        [XmlIgnore]
        public FileManifest JobStatus
        {
            get { return this[JobStatusName]; }
        }
        [XmlElement(ElementName = "Service", Type = typeof(FileManifest))]
        public List<FileManifest> ResourceList { get; set; }
        [XmlAttribute]
        public int ScanPeriod { get; set; }
        public Job DefaultJob { get; set; }

        public UpdateService()
        {
            // The product is 86400.
            ScanPeriod = 60 * 60 * 24; // Default one per day
            ResourceList = new List<FileManifest>();
        }

        /// <summary>
        /// Looks up a manifest by name, ignoring case, and returns the first match or null.
        /// </summary>
        public FileManifest this[string resourceName]
        {
            get { return ResourceList.Find(fileManifest => fileManifest.Name.Equals(resourceName, StringComparison.InvariantCultureIgnoreCase)); }
        }

        public static UpdateService Load(string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UpdateService), new[] { typeof(FileManifest), typeof(Job) });
            return SerializerHelper<UpdateService>.Load(xmlSerializer, fileName);
        }

        public void Store(string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UpdateService), new[] { typeof(FileManifest), typeof(Job) });
            SerializerHelper<UpdateService>.Store(xmlSerializer, fileName, this);
        }
    }
}
