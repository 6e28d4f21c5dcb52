using System;
using System.IO;
using System.Xml.Serialization;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Localizer;
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;
using System.Collections.Generic;
using sydeTix.Shared;
using Account = sydeTix.ConfigMgr.Account;
using Attributes = sydeTix.ConfigMgr.Attributes;
using Cache = sydeTix.ConfigMgr.Cache;
using Display = sydeTix.ConfigMgr.Display;
using DisplayText = sydeTix.ConfigMgr.DisplayText;
using Domain = sydeTix.ConfigMgr.Domain;
using Password = sydeTix.ConfigMgr.Password;
using Pin = sydeTix.ConfigMgr.Pin;
using Token = sydeTix.ConfigMgr.Token;
using Username = sydeTix.ConfigMgr.Username;

namespace sydeTix.VPNConfigUtil
{

	internal class VPNConfigSerializer
	{
		private readonly IVPNConfig _vpnConfig = null;
		private readonly Accounts _accounts = new Accounts();
		private readonly IAppLog _log = new AppLog("UCVPN:", true);
		private readonly string _vpnName = "";
		private readonly string _configpath = "";


		private VPNConnectionConfig _vpnConnectionConfig = null;

		#region Constructor

		public VPNConfigSerializer(IVPNConfig vpnConfig, string vpnName, string configpath)
		{
			_vpnConfig = vpnConfig;
			_configpath = configpath;
			_vpnName = vpnName;
		}

		#endregion

		#region Serialize

		public bool Serialize()
		{
			bool success = false;

			try
			{
				_vpnConnectionConfig = VPNConnectionConfigFactory.ConstructFromConfig(_vpnConfig.ConfiguredType, _vpnName);

				// Vpn ProfileId
				_vpnConnectionConfig.ProfileID = _vpnConfig.ProfileID;

				// VPN Client Type.
				_vpnConnectionConfig.VPNClient.VpnType = ConvertType.ToSC(_vpnConfig.ConfiguredType);

				// Common Options
				if (AccountOptions())
				{
					// Custom Account
					string tmpFilePath = Path.Combine(_configpath, "Unsec_AccountsEx.XML");

					using (TextWriter accountsWriter = new StreamWriter(tmpFilePath))
					{
						XmlSerializer accountsSerializer = new XmlSerializer(typeof(Accounts));
						accountsSerializer.Serialize(accountsWriter, _accounts);
					}

					try
					{
						string secureFilePath = Path.Combine(_configpath, "AccountsEx.XML");
						SecuredXML.Secure(tmpFilePath, secureFilePath, galroLor.SecuredXML.SecureOption.DecryptionAllowed);
					}
					catch (Exception ex)
					{
						_log.Error(ex);
					}

					if (File.Exists(tmpFilePath))
					{
						File.Delete(tmpFilePath);
					}
				}
				else
				{
					bool bupdate = true;
					if (_vpnConfig.VPNConfigAuthOptions.UseMasterAccount)
					{
						string masteraccountName = _vpnConfig.VPNConfigAuthOptions.AccountName;
						if (!String.IsNullOrEmpty(masteraccountName))
						{
							if (masteraccountName == "$sydeTixReservedVPNAccount$")
							{
								bupdate = false;
							}
						}
					}
					if (bupdate)
					{
						VPNConfigUtils.ResetUserDefAccountParams();

						string tmpFilePath = Path.Combine(_configpath, "AccountsEx.XML");
						if (File.Exists(tmpFilePath))
						{
							File.Delete(tmpFilePath);
						}
					}

				}
				VPNClientOptions();
				VPNPluginOptions();

				// Serialize Vpn Config
				using (TextWriter textWriter = new StreamWriter(Path.Combine(_configpath, "VPNConnectionConfigEx.XML")))
				{
					XmlSerializer oSerializer = new XmlSerializer(typeof(VPNConnectionConfig));
					oSerializer.Serialize(textWriter, _vpnConnectionConfig);
				}
				MultiAccountMgr.Instance.ReloadAdminAccounts();
				//Send VPN Reload Event
				VPNConfigUtils.FireVPNPluginReload(_log);
				if (!string.IsNullOrEmpty(_vpnConfig.VPNConfigGatewayOptions.DefaultDestination))
				{
					VPNConfigUtils.SetVPNGateway(_vpnConfig.VPNConfigGatewayOptions.DefaultDestination, _log);
				}
				
				success = true;
			}
			catch(Exception ex)
			{
				_log.Error(ex);
			}

			return success;
		}

		#endregion

		#region VPN Client Options

		private void VPNClientOptions()
		{
			switch (_vpnConfig.ConfiguredType)
			{
				case EnumVPNType.CheckPoint:
					var cp = _vpnConnectionConfig.VPNClient.Item as CheckPoint;
					cp.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.DefaultDestination;
					break;

				case EnumVPNType.CiscoAnyConnect:
					var cisco = _vpnConnectionConfig.VPNClient.Item as CiscoAnyConnect;
					cisco.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.DefaultDestination;
					cisco.AuthByCertificate = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					cisco.AuthByCertificateSpecified = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					cisco.RunHiddenEnabled = _vpnConfig.VPNConfigConnectivityOptions.RunHidden;
					break;

				case EnumVPNType.CiscoIPSec:
					var ciscoIpSec = _vpnConnectionConfig.VPNClient.Item as CiscoIPSec;
					ciscoIpSec.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.DefaultDestination;
					ciscoIpSec.RunHiddenEnabled = _vpnConfig.VPNConfigConnectivityOptions.RunHidden;
					break;

				case EnumVPNType.CiscoAnyConnectSSL:
					var ccssl = _vpnConnectionConfig.VPNClient.Item as VPNDetailType;
					ccssl.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.DefaultDestination;
					ccssl.RunHiddenEnabled = _vpnConfig.VPNConfigConnectivityOptions.RunHidden;
					if (_vpnConfig.VPNConfigGatewayOptions.GatewayViaEntry)
					{
						VPNDetailTypeGateways vconGateways = new VPNDetailTypeGateways();
						vconGateways.Gateway = new Gateway();
						vconGateways.Gateway.name = _vpnConfig.VPNConfigGatewayOptions.Name;
						vconGateways.Gateway.weburl = _vpnConfig.VPNConfigGatewayOptions.WebUrl;
						ccssl.Item = vconGateways;
						if (string.IsNullOrEmpty(ccssl.DefaultDestination))
						{
							ccssl.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.Name;
						}
					}
					else
					{
						ccssl.Item = _vpnConfig.VPNConfigGatewayOptions.IniFileContent;
					}
					break;

				case EnumVPNType.JunosPulse:
					var junpulse = _vpnConnectionConfig.VPNClient.Item as JunosPulse;
					junpulse.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.DefaultDestination;
					junpulse.AuthByCertificate = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					junpulse.AuthByCertificateSpecified = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					junpulse.Realm = _vpnConfig.VPNConfigAuthOptions.Realm;
					break;

				case EnumVPNType.NCP:
					var ncp = _vpnConnectionConfig.VPNClient.Item as NCP;
					ncp.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.DefaultDestination;
					ncp.AuthByCertificate = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					ncp.AuthByCertificateSpecified = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					break;

				case EnumVPNType.Nortel:
					var nortel = _vpnConnectionConfig.VPNClient.Item as Nortel;
					nortel.DefaultDestination = _vpnConfig.VPNConfigGatewayOptions.DefaultDestination;
					nortel.AuthByCertificate = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					nortel.AuthByCertificateSpecified = _vpnConfig.VPNConfigAuthOptions.AuthByCertificate;
					nortel.VPNAuthType = ConvertType.ToSC(_vpnConfig.VPNConfigGatewayOptions.VPNAuthType);
					if(nortel.VPNAuthType == NortelVPNAuthType.RADIUSLDAP)
					{
						nortel.GroupId = _vpnConfig.VPNConfigGatewayOptions.GroupId;
						nortel.GroupPassword = _vpnConfig.VPNConfigGatewayOptions.GroupPassword;
					}
					nortel.RunHiddenEnabled = _vpnConfig.VPNConfigConnectivityOptions.RunHidden;
					break;
				default:
					break;
			}
		}

		#endregion

		#region Acount Options

		private bool AccountOptions()
		{
			// Master account 
			if (_vpnConfig.VPNConfigAuthOptions.UseMasterAccount)
			{
				SetMasterAccountParams();
				return false;
			}

			// Client SSL
			if (_vpnConfig.VPNConfigAuthOptions.AuthByCertificate)
			{
				_vpnConnectionConfig.VpnPlugin.VPNAccount = null;
				return false;
			}

			// Custom Account
			if (_vpnConfig.VPNConfigAuthOptions.AuthByUserOptions == false)
			{
				return false;
			}

			if (String.IsNullOrEmpty(_vpnConfig.VPNConfigAuthOptions.UserName) || String.IsNullOrEmpty(_vpnConfig.VPNConfigAuthOptions.Password))
			{
				_vpnConnectionConfig.VpnPlugin.VPNAccount = null;
				return false;
			}

			SetCustomAccountParams();
			return true;
		}

		private void SetCustomAccountParams()
		{
			VPNAccount vpnAccount = _vpnConnectionConfig.VpnPlugin.VPNAccount;
			AccountInfo vpnaccount = new AccountInfo();
			IAccountAttribute aa = null;

			MultiAccountMgr.Instance.GetAccount("$sydeTixReservedVPNAccount$", ref vpnaccount);

			vpnAccount.UserNameProvided = _vpnConfig.VPNConfigAuthOptions.RequireUserName;
			vpnAccount.DomainProvided = _vpnConfig.VPNConfigAuthOptions.RequireDomain;
			vpnAccount.PasswordProvided = _vpnConfig.VPNConfigAuthOptions.RequirePassword;
			vpnAccount.PasscodeProvided = _vpnConfig.VPNConfigAuthOptions.RequirePasscode;
			vpnAccount.PinProvided = _vpnConfig.VPNConfigAuthOptions.RequirePin;
			
			_accounts.ProfileID = _vpnConfig.ProfileID;
			_accounts.Account = new Account[1];

			Account account = new Account();
			account.Description = "";
			account.DisplayText = new DisplayText();
			account.DisplayText.Value = "VPN";
			account.Name = "$sydeTixReservedVPNAccount$";
			account.Attributes = new Attributes();
			_accounts.Account[0] = account;

			vpnAccount.AccountName = "$sydeTixReservedVPNAccount$";
			
			//domain account attribute
			if (vpnAccount.DomainProvided || !string.IsNullOrEmpty(_vpnConfig.VPNConfigAuthOptions.Domain))
			{
				account.Attributes.Domain = new Domain();
				account.Attributes.Domain.DefaultValue = _vpnConfig.VPNConfigAuthOptions.Domain ?? string.Empty;

				account.Attributes.Domain.Display = new Display();
				account.Attributes.Domain.Display.AllowModify = AllowModify.Yes;
				account.Attributes.Domain.Display.AllowModifySpecified = true;
				account.Attributes.Domain.Display.EnableSave = EnableSave.Yes;
				account.Attributes.Domain.Display.EnableSaveSpecified = true;

				account.Attributes.Domain.Display.DisplayText = new DisplayText();
				account.Attributes.Domain.Display.DisplayText.Value = GetResource("Account_Domain", "Domain");

				account.Attributes.Domain.Display.Show = vpnAccount.DomainProvided ? Show.Yes : Show.No;
			}

			if (vpnAccount.UserNameProvided || !string.IsNullOrEmpty(_vpnConfig.VPNConfigAuthOptions.UserName))
			{
				account.Attributes.Username = new Username();
				account.Attributes.Username.DefaultValue = _vpnConfig.VPNConfigAuthOptions.UserName ?? string.Empty;
				if (vpnaccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out aa))
				{
					aa.Value = _vpnConfig.VPNConfigAuthOptions.UserName ?? string.Empty;
				}
				account.Attributes.Username.Display = new Display();
				account.Attributes.Username.Display.AllowModify = AllowModify.Yes;
				account.Attributes.Username.Display.AllowModifySpecified = true;
				account.Attributes.Username.Display.EnableSave = EnableSave.Yes;
				account.Attributes.Username.Display.EnableSaveSpecified = true;

				account.Attributes.Username.Display.DisplayText = new DisplayText();
				account.Attributes.Username.Display.DisplayText.Value = GetResource("Account_Username", "Username");
				account.Attributes.Username.Display.Show = vpnAccount.UserNameProvided ? Show.Yes : Show.No;

				account.Attributes.Username.Type = UsernameType.Static;
			}

			if (vpnAccount.PasswordProvided || !string.IsNullOrEmpty(_vpnConfig.VPNConfigAuthOptions.Password))
			{
				account.Attributes.Password = new Password();
				account.Attributes.Password.Cache = new Cache();
				account.Attributes.Password.Cache.AllowEditCache = AllowEditCache.Yes;
				account.Attributes.Password.Cache.AllowEditCacheSpecified = true;
				account.Attributes.Password.Cache.Interval = "";
				account.Attributes.Password.Cache.Type = CacheType.Forever;
				account.Attributes.Password.DefaultValue = _vpnConfig.VPNConfigAuthOptions.Password ?? string.Empty;
				if (vpnaccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out aa))
				{
					aa.Value = _vpnConfig.VPNConfigAuthOptions.Password ?? string.Empty;
				}
				account.Attributes.Password.Display = new Display();
				account.Attributes.Password.Display.AllowModify = AllowModify.Yes;
				account.Attributes.Password.Display.AllowModifySpecified = true;
				account.Attributes.Password.Display.EnableSave = EnableSave.Yes;
				account.Attributes.Password.Display.EnableSaveSpecified = true;

				account.Attributes.Password.Display.DisplayText = new DisplayText();
				account.Attributes.Password.Display.DisplayText.Value = GetResource("Account_Password", "Password");
				account.Attributes.Password.Display.Show = vpnAccount.PasswordProvided ? Show.Yes : Show.No;
				account.Attributes.Password.Type = PasswordType.Static;
			}
			if (vpnAccount.PinProvided || !string.IsNullOrEmpty(_vpnConfig.VPNConfigAuthOptions.Pin))
			{
				account.Attributes.Pin = new Pin();
				account.Attributes.Pin.Cache = new Cache();
				account.Attributes.Pin.Cache.AllowEditCache = AllowEditCache.Yes;
				account.Attributes.Pin.Cache.Interval = "";
				account.Attributes.Pin.Cache.Type = CacheType.Forever;
				account.Attributes.Pin.DefaultValue = _vpnConfig.VPNConfigAuthOptions.Pin ?? string.Empty;
				account.Attributes.Pin.Display = new Display();
				account.Attributes.Pin.Display.AllowModify = AllowModify.Yes;
				account.Attributes.Pin.Display.AllowModifySpecified = true;
				account.Attributes.Pin.Display.EnableSave = EnableSave.Yes;
				account.Attributes.Pin.Display.EnableSaveSpecified = true;
				account.Attributes.Pin.Display.Show = Show.Yes;

				account.Attributes.Pin.Display.DisplayText = new DisplayText();
				account.Attributes.Pin.Display.DisplayText.Value = GetResource("Account_PIN", "PIN");
				account.Attributes.Pin.Display.Show = vpnAccount.PinProvided ? Show.Yes : Show.No;
			}
			if (vpnAccount.PasscodeProvided || !string.IsNullOrEmpty(_vpnConfig.VPNConfigAuthOptions.TokenPin))
			{
				account.Attributes.Token = new Token();
				account.Attributes.Token.Cache = new Cache();
				account.Attributes.Token.Cache.AllowEditCache = AllowEditCache.Yes;
				account.Attributes.Token.Cache.Interval = "";
				account.Attributes.Token.Cache.Type = CacheType.Forever;
				account.Attributes.Token.DefaultValue = _vpnConfig.VPNConfigAuthOptions.TokenPin ?? string.Empty;
				account.Attributes.Token.Display = new Display();
				account.Attributes.Token.Display.AllowModify = AllowModify.Yes;
				account.Attributes.Token.Display.AllowModifySpecified = true;
				account.Attributes.Token.Display.EnableSave = EnableSave.Yes;
				account.Attributes.Token.Display.EnableSaveSpecified = true;
				account.Attributes.Token.Display.Show = Show.Yes;

				account.Attributes.Token.Display.DisplayText = new DisplayText();
				account.Attributes.Token.Display.DisplayText.Value = GetResource("Account_TokenPin", "Token PIN");
				account.Attributes.Token.Display.Show = vpnAccount.PasscodeProvided ? Show.Yes : Show.No;
				account.Attributes.Token.TokenProvider = "RSA Token";
				account.Attributes.Token.Type = TokenType.SoftToken;
				account.Attributes.Token.DataType = TokenDataType.Alphanumeric;
				account.Attributes.Token.MaxLength = "16";
				account.Attributes.Token.MinLength = "4";
				account.Attributes.Token.Type = TokenType.SoftToken;
			}
			

			//write new VPN Master account attributes back to account store.
			MultiAccountMgr.Instance.UpdateAccount(vpnaccount);
		}

		private string GetResource(string resourceId, string defaultValue)
		{
			string value;
			if (!Localize.DefaultLocalizer.GetResourceByID(resourceId, out value))
			{
				value = defaultValue;
			}
			return value;
		}

		private void SetMasterAccountParams()
		{
			VPNAccount vpnAccount = _vpnConnectionConfig.VpnPlugin.VPNAccount;
			vpnAccount.UseMasterAccount = _vpnConfig.VPNConfigAuthOptions.UseMasterAccount;

			string accountname = _vpnConfig.VPNConfigAuthOptions.AccountName;
			if (!string.IsNullOrEmpty(accountname))
			{
				vpnAccount.AccountName = accountname;
			}
			else
			{
				vpnAccount.AccountName = MultiAccountMgr.Instance.GetMasterAccountName(false);
			}

			AccountInfo masterAccount = new AccountInfo();


			if (MultiAccountMgr.Instance.GetAccount(vpnAccount.AccountName, ref masterAccount))
			{
				IAccountAttribute aa = null;

				if (masterAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out aa))
				{
					vpnAccount.UserNameProvided = true;
                }

				aa = null;
				if (masterAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, out aa))
				{
					vpnAccount.DomainProvided = true;
				}

				aa = null;
				if (masterAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out aa))
				{
					vpnAccount.PasswordProvided = true;
				}

				aa = null;
				if (masterAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE, out aa))
				{
					vpnAccount.PasscodeProvided = true;
				}

				aa = null;
				if (masterAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PIN, out aa))
				{
					vpnAccount.PinProvided = true;
				}
			}
		}
		#endregion

		#region VPN Plugin Options

		private void VPNPluginOptions()
		{
			PluginConfiguration pluginConfig = _vpnConnectionConfig.VpnPlugin.PluginConfiguration;

			// Launch Options      
			List<MediaType> alowedMediaTypes = new List<MediaType>();
			if (_vpnConfig.VPNConfigLaunchOptions.AutoConnect)
			{
				foreach (sydeTix.Constants.EnumMediaType item in _vpnConfig.VPNConfigLaunchOptions.AllowedAutoMediaTypes)
				{
					alowedMediaTypes.Add(ConvertType.ToSC(item));
				}

				pluginConfig.AllowedMediaTypes = alowedMediaTypes.ToArray();
				pluginConfig.AutoConnectEnabled.Value = _vpnConfig.VPNConfigLaunchOptions.AutoConnect;
				pluginConfig.AutoConnectEnabled.allowForInheritedConnection = _vpnConfig.VPNConfigLaunchOptions.AutoConnectInheritedConnection;
			}
			else
			{
				pluginConfig.AllowedMediaTypes = alowedMediaTypes.ToArray();
				pluginConfig.AutoConnectEnabled.Value = false;
				pluginConfig.AutoConnectEnabled.allowForInheritedConnection = false;
			}

			// Connectivity Options      
			if (_vpnConfig.VPNConfigConnectivityOptions.AutoReconnect)
			{
				AutoReconnect autoReconnect = pluginConfig.AutoReconnect;
				autoReconnect.AutoReconnectEnabled = _vpnConfig.VPNConfigConnectivityOptions.AutoReconnect;
				autoReconnect.NumberOfAttempts = _vpnConfig.VPNConfigConnectivityOptions.NumberOfAttempts;
				pluginConfig.AutoReconnect = autoReconnect;
			}

			if (_vpnConfig.VPNConfigConnectivityOptions.AutoTeardown)
			{
				AutoTeardown autoteardown = pluginConfig.AutoTeardown;
				autoteardown.AutoTeardownEnabled = _vpnConfig.VPNConfigConnectivityOptions.AutoTeardown;
			}
			pluginConfig.DisconnectOnNetworkSwitch = _vpnConfig.VPNConfigConnectivityOptions.DisconnectOnNetworkSwitch;
            pluginConfig.GatewaySelectionEnabled = _vpnConfig.VPNConfigGatewayOptions.GatewaySelection;

			if (_vpnConfig.VPNConfigConnectivityOptions.TunnelMonitoring)
			{
				pluginConfig.TunnelMonitoring.MonitoringEnabled = _vpnConfig.VPNConfigConnectivityOptions.TunnelMonitoring;
				pluginConfig.TunnelMonitoring.MonitoringPollInterval = _vpnConfig.VPNConfigConnectivityOptions.MonitoringPollInterval;
			}
			// Corporate Network
			pluginConfig.VpnOnCorpNetwork.Enabled = _vpnConfig.VPNConfigCorpNwOptions.VpnOnCorpNetwork;
			if (_vpnConfig.VPNConfigCorpNwOptions.VpnOnCorpNetworkWithMessage)
			{
				pluginConfig.VpnOnCorpNetwork.Enabled = true;
				pluginConfig.VpnOnCorpNetwork.WarnMessageString = new VpnOnCorpNetworkWarnMessageString[1];

				pluginConfig.VpnOnCorpNetwork.WarnMessageString[0] = new VpnOnCorpNetworkWarnMessageString();
				pluginConfig.VpnOnCorpNetwork.WarnMessageString[0].ResourceId = _vpnConfig.VPNConfigCorpNwOptions.WarningMessage;
				pluginConfig.VpnOnCorpNetwork.WarnMessageString[0].MsgType = ConvertType.ToSC(_vpnConfig.VPNConfigCorpNwOptions.WarningMessageType);
			}

			pluginConfig.VPNOnDemandEnabled = _vpnConfig.VPNConfigLaunchOptions.VPNOnDemand;
			pluginConfig.WaitConnectionTimeout = _vpnConfig.VPNConfigConnectivityOptions.WaitConnectionTimeout;
		}
		#endregion
	}


	#region XML Serializer Classes
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
	public class VPNConnectionConfig
	{
		private int profileIDField;

		private VPNClient vpnClientField;

		private VpnPlugin vpnPluginField;
		
		public int ProfileID
		{
			get
			{
				return this.profileIDField;
			}
			set
			{
				this.profileIDField = value;
			}
		}
		
		public VPNClient VPNClient
		{
			get
			{
				return this.vpnClientField;
			}
			set
			{
				this.vpnClientField = value;
			}
		}
		
		public VpnPlugin VpnPlugin
		{
			get
			{
				return this.vpnPluginField;
			}
			set
			{
				this.vpnPluginField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class VPNClient
	{
		private object itemField;
		private ItemChoiceType vpnType;
		private string nameField;

		[System.Xml.Serialization.XmlElementAttribute("CheckPoint", typeof(CheckPoint))]
		[System.Xml.Serialization.XmlElementAttribute("CiscoIPSec", typeof(CiscoIPSec))]
		[System.Xml.Serialization.XmlElementAttribute("Aventail", typeof(Aventail))]
		[System.Xml.Serialization.XmlElementAttribute("Custom", typeof(Custom))]
		[System.Xml.Serialization.XmlElementAttribute("CiscoAnyConnect", typeof(CiscoAnyConnect))]
		[System.Xml.Serialization.XmlElementAttribute("CiscoAnyConnectSSL", typeof(VPNDetailType))]
		[System.Xml.Serialization.XmlElementAttribute("JunosPulse", typeof(JunosPulse))]
		[System.Xml.Serialization.XmlElementAttribute("SoftRemote", typeof(SoftRemote))]
		[System.Xml.Serialization.XmlElementAttribute("Juniper", typeof(VPNDetailType))]
		[System.Xml.Serialization.XmlElementAttribute("NCP", typeof(NCP))]
		[System.Xml.Serialization.XmlElementAttribute("Nortel", typeof(Nortel))]
		[System.Xml.Serialization.XmlChoiceIdentifierAttribute("VpnType")]
		public object Item
		{
			get
			{
				return this.itemField;
			}
			set
			{
				this.itemField = value;
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public ItemChoiceType VpnType
		{
			get
			{
				return this.vpnType;
			}
			set
			{
				this.vpnType = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class Aventail
	{
		
		private string defaultDestinationField;

		public string DefaultDestination
		{
			get
			{
				return this.defaultDestinationField;
			}
			set
			{
				this.defaultDestinationField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public class VPNDetailType
	{
		private bool runHiddenEnabledField;
		private string defaultDestinationField;
		private object itemField;

		private string networkServiceNameField;

		public bool RunHiddenEnabled
		{
			get
			{
				return this.runHiddenEnabledField;
			}
			set
			{
				this.runHiddenEnabledField = value;
			}
		}

		public string DefaultDestination
		{
			get
			{
				return this.defaultDestinationField;
			}
			set
			{
				this.defaultDestinationField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("IniFileContent", typeof(string))]
		[System.Xml.Serialization.XmlElementAttribute("Gateways", typeof(VPNDetailTypeGateways))]
		public object Item
		{
			get
			{
				return this.itemField;
			}
			set
			{
				this.itemField = value;
			}
		}
		
		public string NetworkServiceName
		{
			get
			{
				return this.networkServiceNameField;
			}
			set
			{
				this.networkServiceNameField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class VPNDetailTypeGateways
	{
		private Gateway gatewayField;

		public Gateway Gateway
		{
			get
			{
				return this.gatewayField;
			}
			set
			{
				this.gatewayField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class Gateway
	{
		private string nameField;
		private string weburlField;

		public Gateway()
		{
			this.nameField = "";
			this.weburlField = "";
		}
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string weburl
		{
			get
			{
				return this.weburlField;
			}
			set
			{
				this.weburlField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class CheckPoint
	{
		private string defaultDestinationField;

		public string DefaultDestination
		{
			get
			{
				return this.defaultDestinationField;
			}
			set
			{
				this.defaultDestinationField = value;
			}
		}
	}

	#endregion
}
