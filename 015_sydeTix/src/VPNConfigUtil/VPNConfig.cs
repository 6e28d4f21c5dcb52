using System;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Security.Managers;
using sydeTix.Security;
using System.Security;
using sydeTix.PortableHotspotUtil;
using CDRLogger = sydeTix.CDRLib;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics.Contracts;


using PPTPHelper;
using IPSecHelper;
using SSLVPNHelper;
using NortelVPNHelper;

using sydeTix.XMLStructHelper;
using sydeTix.RLBHelper;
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
