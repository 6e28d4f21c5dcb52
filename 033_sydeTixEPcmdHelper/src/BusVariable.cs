namespace sydeTix.EPcmdHelper
{
    /// <summary>
    ///     The Bus Variable structure
    /// </summary>
    public class BusVariable
    {
        /// <summary>
        /// Name is written unquoted into the "var /set" command line, so a name with spaces would
        /// split that command.
        /// </summary>
        private string _name;
        /// <summary>
        /// A null value is replaced with an empty string by SetBusVariable before it is sent.
        /// </summary>
        private string _value;
        /// <summary>
        /// Defaults to the first member of EnumVarMode when the two-argument constructor is used.
        /// </summary>
        private EnumVarMode _varMode;

        #region Properties

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        ///     The Variable exists in the system or user <see cref="EnumVarMode" />
        /// </summary>
        public EnumVarMode VarMode
        {
            get { return _varMode; }
            set
            {
                _varMode = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     A new Variable except for the name and value defaults to a new profile variable
        /// </summary>
        public BusVariable(string name, string value)
        {
            _name = name;
            _value = value;
        }

        /// <summary>
        ///     Creates a new instance of Variable with a given name, a given value, and a specified <see cref="EnumVarMode" />
        /// </summary>
        public BusVariable(string name, string value, EnumVarMode varMode)
        {
            _name = name;
            _value = value;
            _varMode = varMode;
        }

        #endregion
    }
}
