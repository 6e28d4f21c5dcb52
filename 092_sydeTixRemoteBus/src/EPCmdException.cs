using System;
using System.Runtime.Serialization;

namespace sydeTix.RemoteBus
{
	/// <summary>
	/// Thrown by the command proxy wrapper when a command returns anything other than success;
	/// callers catch it to turn a failed registration into a false result.
	/// </summary>
	[Serializable]
	public class EPCmdException : Exception
	{
		// parameterless constructor is required by custom exception class implementation pattern
		public EPCmdException()
		{
		}

		public EPCmdException(string message)
			: base(message)
		{
		}

		public EPCmdException(string message, Exception inner) : base(message, inner)
		{
		}

		// Constructor needed for serialization when exception propagates from a remoting server to the client.
		protected EPCmdException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
