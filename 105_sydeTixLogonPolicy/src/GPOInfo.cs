namespace sydeTix.LogonPolicy
{   
    /// <summary>
    /// Group policy link
    /// </summary>
    public class OUInfo
    {
        private string _gpLink;
        /// <summary>
        /// 1 means inheritance is blocked at this container; other values are treated as not
        /// blocked.
        /// </summary>
        private int _gpOption;
        
        /// <summary>
        /// Gets or sets the GP link.
        /// </summary>
        /// <value>The GP link.</value>
        public string GPLink
        {
            get { return _gpLink; }
            set { _gpLink = value; }
        }
        /// <summary>
        /// Gets or sets the GP option.
        /// </summary>
        /// <value>The GP option.</value>
        public int GPOption
        {
            get { return _gpOption; }
            set{ _gpOption = value; }
        }
    }

    /// <summary>
    /// Group policy
    /// </summary>
    public class GPOInfo
    {
        private string _name;
        /// <summary>
        /// Kept with its braces, e.g. "{...}", because it is used directly as a folder name under
        /// the policies share.
        /// </summary>
        private string _guid;
        /// <summary>
        /// Link status taken from the digit after ';' in the gpLink entry.
        /// </summary>
        private Consts.GPOStatus _status;
        private string _gpoPath;
        /// <summary>
        /// GPO-level flags; only GpoEnabled allows the GPO to run.
        /// </summary>
        private Consts.GPOFlag _flag;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value;}
        }
        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public string GUID
        {
            get { return _guid; }
            set { _guid = value; }
        }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public Consts.GPOStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
        /// <summary>
        /// Gets or sets the flag.
        /// </summary>
        /// <value>The flag.</value>
        public Consts.GPOFlag Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }
        /// <summary>
        /// Gets or sets the GPO path.
        /// </summary>
        /// <value>The GPO path.</value>
        public string GPOPath
        {
            get { return _gpoPath; }
            set { _gpoPath = value; }
        }
    }
}
