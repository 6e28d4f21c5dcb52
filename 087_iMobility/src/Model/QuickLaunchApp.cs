/*
 * Describes a quick-launch entry that starts either a desktop process or a URL, with its path,
 * arguments, icon and launch conditions. The flags depend on each other. AutoLaunch and
 * CorpVpnConnectivityRequired read as false unless InternetConnectivityRequired is set. Turning
 * AutoLaunch on forces the internet requirement on, and turning the internet requirement off
 * clears AutoLaunch. ToString renders the entry as an indented XML fragment. All values sit in one
 * struct, so CopyFrom and Clone copy them in a single assignment.
 */
using System;
using System.Text;
using System.Windows.Media;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using sydeTix.Presentation.ComponentModel;
using System.Xml;

namespace iMobility.Model
{
	internal class QuickLaunchApp : BaseModel
	{
		#region Data Members

		/// <summary>
		/// New entries default to a desktop process with empty strings, and their URL arguments
		/// start as the http prefix instead of empty. The icon, the icon path and all flags start
		/// unset.
		/// </summary>
		private QLAppFields _fields = new QLAppFields
		{
			AppType = EnumAppType.Process,
			AppId = String.Empty,
			AppDescription = String.Empty,
			AppArguments = String.Empty,
			AppPath = String.Empty,
			UrlArguments = HTTP_PREFILL,
		};

		private const string HTTP_PREFILL = "http://";

		static readonly IAppLog _log = new AppLog("", true);
		#endregion

		#region Constructor / Destructor
		// Constructor
		public QuickLaunchApp()
		{
		}

		#endregion

		#region Public Properties

		public string AppId
		{
			get { return _fields.AppId; }
			set { SetValue(ref _fields.AppId, value, () => AppId); }
		}

		public string AppDescription
		{
			get { return _fields.AppDescription; }
			set { SetValue(ref _fields.AppDescription, value, () => AppDescription); }
		}

		public EnumAppType AppType
		{
			get { return _fields.AppType; }
			// IsDesktopApp and IsURL are also named here because both are derived from AppType.
			set { SetValue(ref _fields.AppType, value, () => AppType, () => IsDesktopApp, () => IsURL); }
		}

		public bool IsDesktopApp
		{
			get { return AppType == EnumAppType.Process; }
			// True selects Process and false selects URL, so this setter only ever produces one of
			// those two types.
			set { AppType = value ? EnumAppType.Process : EnumAppType.URL; }
		}

		public bool IsURL
		{
			get { return AppType == EnumAppType.URL; }
			set { AppType = value ? EnumAppType.URL : EnumAppType.Process; }
		}

		public string AppArguments
		{
			get { return _fields.AppArguments; }
			set { SetValue(ref _fields.AppArguments, value, () => AppArguments); }
		}

		public string UrlArguments
		{
			get { return _fields.UrlArguments; }
			set { SetValue(ref _fields.UrlArguments, value, () => UrlArguments); }
		}

		public string AppPath
		{
			get { return _fields.AppPath; }
			set { SetValue(ref _fields.AppPath, value, () => AppPath); }
		}

		public bool InternetConnectivityRequired
		{
			get { return _fields.InternetConnectivityRequired; }
			set
			{
				// The follow-up runs only when SetValue reports a change.
				// CorpVpnConnectivityRequired is also named because its getter depends on this
				// flag.
				if (SetValue(ref _fields.InternetConnectivityRequired, value, () => InternetConnectivityRequired, () => CorpVpnConnectivityRequired))
				{
					if (!value)
					{
						// Clearing the internet requirement also clears AutoLaunch. Because the
						// value assigned is false, the AutoLaunch setter does not set the internet
						// flag back.
						AutoLaunch = false;
					}
				}
			}
		}

		public bool CorpVpnConnectivityRequired
		{
			// The stored VPN flag survives while the internet requirement is off. For example,
			// with VPN set to true and internet turned off, this reads false; turning internet
			// back on makes it read true again.
			get { return InternetConnectivityRequired && _fields.CorpVpnConnectivityRequired; }
			set { SetValue(ref _fields.CorpVpnConnectivityRequired, value, () => CorpVpnConnectivityRequired); }
		}

		public ImageSource AppIcon
		{
			get { return _fields.AppIcon; }
			set
			{
				if (SetValue(ref _fields.AppIcon, value, () => AppIcon))
				{
					// Once stored, the image is frozen, which makes it unmodifiable and usable
					// from other threads.
					if (value != null && !value.IsFrozen)
					{
						value.Freeze();
					}
				}
			}
		}

		public bool AutoLaunch
		{
			// Reads false while the internet requirement is off, even if the stored flag is true.
			get { return InternetConnectivityRequired && _fields.AutoLaunch; }
			set
			{
				if (SetValue(ref _fields.AutoLaunch, value, () => AutoLaunch))
				{
					if (value)
					{
						// Turning AutoLaunch on forces the internet requirement on, which keeps
						// the getter above returning true.
						InternetConnectivityRequired = true;
					}
				}
			}
		}

		public bool ShowInAppToolbar
		{
			get { return _fields.ShowInAppToolbar; }
			set { SetValue(ref _fields.ShowInAppToolbar, value, () => ShowInAppToolbar); }
		}

		public string AppIconPath
		{
			get { return _fields.AppIconPath; }
			set { SetValue(ref _fields.AppIconPath, value, () => AppIconPath); }
		}

		public bool PinAppIcon
		{
			get { return _fields.PinAppIcon; }
			set { SetValue(ref _fields.PinAppIcon, value, () => PinAppIcon); }
		}

		#endregion


		#region Overriden methods
		public override object Clone()
		{
			var clone = new QuickLaunchApp();
			clone.CopyFrom(this);
			return clone;
		}

		public void CopyFrom(QuickLaunchApp other)
		{
			// The struct copy shares the AppIcon reference with the other entry. Base-class state,
			// including Name, is copied separately.
			_fields = other._fields;
			CopyFrom(other as BaseModel);
		}

		/// <summary>
		/// Produces an Application element with Name, ID, Description and Type attributes. Its
		/// children are Program (the path), Arguments, and LaunchCondition holding Internet and VPN
		/// as Yes/No, plus an optional Icon element last.
		/// </summary>
		public override string ToString()
		{
			try
			{

				var doc = new XmlDocument();

				XmlNode root = doc.CreateElement("Application");
				var node = doc.CreateElement("Program");
				var args = doc.CreateElement("Arguments");
				XmlNode internetNode = doc.CreateElement("LaunchCondition"),
						iNet = doc.CreateElement("Internet"),
						vpn = doc.CreateElement("VPN");

				XmlNode iconNode = null;

				// The Icon element is built only for entries shown in the app toolbar. Its Pin
				// attribute is Yes or No and its text is the icon path, or empty when the path is
				// null.
				if (ShowInAppToolbar)
				{
					iconNode = doc.CreateElement("Icon");
					var pin = doc.CreateAttribute("Pin");
					var data = doc.CreateTextNode(AppIconPath ?? string.Empty);
					pin.Value = PinAppIcon ? "Yes" : "No";
					iconNode.Attributes.Append(pin);
					iconNode.AppendChild(data);
				}

				// write the root element
				doc.AppendChild(root);

				var type = doc.CreateAttribute("Type");
				var id = doc.CreateAttribute("ID");
				var name = doc.CreateAttribute("Name");
				var description = doc.CreateAttribute("Description");

				id.Value = AppId;
				// Name is not declared in this class and comes from the base class.
				name.Value = Name;
				description.Value = AppDescription;
				type.Value = AppType.ToString();

				root.Attributes.Append(name);
				root.Attributes.Append(id);
				root.Attributes.Append(description);
				root.Attributes.Append(type);

				// Write the path and arguments of the application.
				XmlText path = doc.CreateTextNode(AppPath);
				node.AppendChild(path);
				root.AppendChild(node);

				// Desktop apps write AppArguments and URL entries write UrlArguments, so only one
				// of the two appears in the output.
				string argData = IsDesktopApp ? AppArguments : UrlArguments;
				XmlText arg = doc.CreateTextNode(argData);
				args.AppendChild(arg);
				root.AppendChild(args);

				XmlText iNetText = doc.CreateTextNode(InternetConnectivityRequired ? "Yes" : "No");
				iNet.AppendChild(iNetText);
				// This writes the effective value, so VPN is always No whenever Internet is No.
				XmlText vpnText = doc.CreateTextNode(CorpVpnConnectivityRequired ? "Yes" : "No");
				vpn.AppendChild(vpnText);

				internetNode.AppendChild(iNet);
				internetNode.AppendChild(vpn);

				root.AppendChild(internetNode);

				if (iconNode != null)
				{
					// Attached after LaunchCondition, so the Icon element is always the last
					// child.
					root.AppendChild(iconNode);
				}

				var xmlString = new StringBuilder();
				// The output is indented and has no XML declaration, so it is a bare fragment.
				XmlWriter stringWriter = XmlWriter.Create(xmlString, new XmlWriterSettings {Indent = true, OmitXmlDeclaration = true});

				// write the XML to a string.
				doc.Save(stringWriter);
				
				return xmlString.ToString();
			}
			catch (Exception ex)
			{
				// Any failure is logged, and an empty string is returned instead of throwing.
				_log.Error(ex);
			}
			return string.Empty;
		}

		#endregion

		/// <summary>
		/// Keeping every value together lets CopyFrom copy them all in one struct assignment.
		/// </summary>
		private struct QLAppFields
		{
			public string AppId;
			public string AppDescription;
			public EnumAppType AppType;
			public string AppArguments;
			public string UrlArguments;
			public string AppPath;
			public ImageSource AppIcon;
			public string AppIconPath;
			public bool InternetConnectivityRequired;
			public bool CorpVpnConnectivityRequired;
			public bool AutoLaunch;
			public bool ShowInAppToolbar;
			public bool PinAppIcon;
		}
	}
}
