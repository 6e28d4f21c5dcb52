using System;
using System.Xml.Serialization;


namespace sydeTix.EPcmdHelper
{
	/// <summary>
	/// Enum to hold user or system variable mode
	/// </summary>
	public enum EnumVarMode
	{
		/// <summary>
		/// Selects whether a variable is read or written at user or system scope.
		/// </summary>
		User,
		System
	}



}
