using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security;
using CDRLogger = sydeTix.CDRLib;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics.Contracts;


using NortelVPNHelper;

using System.Resources;
using sydeTix.Localizer;

// disable warning messages like "variable declared but never used"
#pragma warning disable 0219

namespace sydeTix.VPNConfigUtil
{
	[System.SerializableAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	public enum MessageType
	{
		Notification,
		Confirmation,
	}

	[System.SerializableAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public enum NortelVPNAuthType
	{
		Local,
		[System.Xml.Serialization.XmlEnumAttribute("Connection Profile")]
		ConnectionProfile,
		[System.Xml.Serialization.XmlEnumAttribute("RADIUS / LDAP")]
		RADIUSLDAP,
	}
}
