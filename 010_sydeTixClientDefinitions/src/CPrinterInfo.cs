/*
 * Identifies a printer by server and name, and turns that pair into a UNC-style path and back.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CPrinterInfo
    {
        [DataMember]
        public String Server {get; set;}
        [DataMember]
        public String Name {get; set;}

        public string Path
        {
            get
            {
                return (String.IsNullOrEmpty(Server)) ? Name : @"\\" + Server + @"\" + Name;
            }
        }

        public CPrinterInfo()
        {}
        
        /// <summary>
        /// A null server becomes empty, so Path then returns the bare name.
        /// </summary>
        public CPrinterInfo(String server, string name)
        {
            Server = server ?? String.Empty;
            Name = name;
        }
        
        public CPrinterInfo(string path)
        {
            // For example, \\srv\lp1 gives pos 5, so Server is srv and Name is lp1. An input of
            // lp1 or \lp1 gives pos -1 or 0, which leaves Server null and Name lp1. A null path
            // throws.
            int pos = path.LastIndexOf('\\');
            if (pos > 0)
            {
                Server = path.Substring(0, pos).TrimStart('\\');
                Name = path.Substring(pos + 1);
            }
            else
            {
                Name = path.TrimStart('\\');
            }
        }
    }
}
