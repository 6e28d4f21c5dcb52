/*
 * Holds a script's name together with its file path, both readable and writable.
 */
using System.IO;

namespace sydeTix.LogonPolicy
{
    public class ScriptInfo
    {
        private string _name;
        private string _path;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
    }
}
