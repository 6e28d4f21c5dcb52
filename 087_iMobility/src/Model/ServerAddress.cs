/*
 * Holds a hostname and port pair as a validated model: both values live in one private struct and
 * are written through SetValue, and the constructor registers a validator for each that reports a
 * key string when its value is null or empty. Clone builds a fresh instance and copies the struct
 * and the base state into it.
 */
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
	public class ServerAddress : BaseModel
	{
        public const string NP_ADD_PROXY_SETTING_SERVER_INFO = "NP_ADD_PROXY_SETTING_SERVER_INFO";
        public const string NP_ADD_PROXY_SETTING_PORT_INFO = "NP_ADD_PROXY_SETTING_PORT_INFO";

		/// <summary>
		/// Keeping the plain values in one struct lets CopyFrom take all of them with a single
		/// value assignment.
		/// </summary>
		private struct SimpleFields
		{
			public string Hostname;
			public string Port;
		}

		private SimpleFields _fields = new SimpleFields {Hostname = string.Empty, Port = string.Empty};

		public ServerAddress()
		{
			InitValidation();
		}

		public string Hostname { get { return _fields.Hostname; } set { SetValue(ref _fields.Hostname, value, "Hostname"); } }
		public string Port { get { return _fields.Port; } set { SetValue(ref _fields.Port, value, "Port"); } }

		private void InitValidation()
		{
            SetPropertyValidator(ValidatePort, "Port");
            SetPropertyValidator(ValidateServerAddress, "Hostname");
		}

        /// <summary>
        /// Sets Error to the port key only for a null or empty Port; otherwise it returns Error as
        /// it already stands.
        /// </summary>
        private string ValidatePort(string propertyName)
        {
            if (string.IsNullOrEmpty(Port))
            {
                Error = NP_ADD_PROXY_SETTING_PORT_INFO;
            }
            return Error;
        }

        private string ValidateServerAddress(string propertyName)
        {
            if (string.IsNullOrEmpty(Hostname))
            {
                Error = NP_ADD_PROXY_SETTING_SERVER_INFO;
            }
            return Error;
        }

        public override object Clone()
		{
			var c = new ServerAddress();
			c.CopyFrom(this);
			return c;
		}

		public void CopyFrom(ServerAddress other)
		{
			_fields = other._fields;
			base.CopyFrom(other);
		}
	}
}
