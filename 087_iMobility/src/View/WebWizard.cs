using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using sydeTix.galroLor;
using sydeTix.Presentation.Controls;
using sydeTix.ClientUtilitySDK;
using iMobility.Util;
using iMobility.ViewModel;
using iMobility.Resources;

using Forms = System.Windows.Forms;

namespace iMobility.View
{
	internal partial class WebWizard : UserControl, BrowserLogin.IBrowserStatusCallback
	{
		private static readonly IClientUtilityMgr _clientUtil = new ClientUtilityMgr();

		/// <summary>
		/// Identifies the Mode dependency property.
		/// </summary>
		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(WebWizardMode), typeof(WebWizard), new PropertyMetadata(WebWizardMode.Default));

		/// <summary>
		/// Identifies the Value dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(WebWizard), new PropertyMetadata());

		/// <summary>
		/// Private half of the RSA pair from the latest PostData call. Each call replaces it, so
		/// only the page requested last can be decrypted.
		/// </summary>
		private string _privateKey;
		/// <summary>
		/// Host of the last posted request. Only pages from this host are searched for activation
		/// data. It is cleared when the current browser closes, and null matches no host.
		/// </summary>
		private string _serverHostName;
		/// <summary>
		/// Replaced on every Loaded. FrameBrowser_Closed clears it only while it still points to
		/// the closing instance.
		/// </summary>
		private BrowserLogin.FrameBrowser _frameBrowserWindow;

		public WebWizard()
		{
			InitializeComponent();
		}

		public bool CanCloseWindow { get; set; }

		public bool IsOperationInProgress
		{
			// returns true if 'loading animation' is visible
			get { return this.spinWait.Visibility == Visibility.Visible; }
			set { this.spinWait.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed; }
		}

		public WebWizardMode Mode
		{
			get { return (WebWizardMode)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}

		public string Value
		{
			get { return (string)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <remarks>
		/// Retrieves activation data from page loaded via "POST" request.
		/// Activation data is present in "hidden" controls of loaded page with ID == "activationData" and Key == "decryptKey".
		/// </remarks>
		private void ProcessActivationData(BrowserLogin.ExtendedWebBrowser exBrowser)
		{
			// The browser document is read here on the UI thread. Only the two strings go to the
			// SDK dispatcher.
			Forms.HtmlElement activationElement = exBrowser.Document.GetElementById("activationData");
			Forms.HtmlElement decryptKeyElement = exBrowser.Document.GetElementById("decryptKey");

			string activationData = activationElement.GetAttribute("value");
			string decryptKey = decryptKeyElement.GetAttribute("value");

			// Decryption and processing run on the SDK dispatcher. Control changes are sent back
			// to the UI dispatcher afterwards.
			App.SdkDispatcher.BeginInvoke((Action)(
				() =>
				{
					// Decrypt AES key with RSA key
					byte[] aesKey = BouncyCastleCrypto.RsaDecrypt(_privateKey, Convert.FromBase64String(decryptKey));

					// Decrypt Data with AES key
					byte[] activationBytes = BouncyCastleCrypto.AesEcbDecrypt(aesKey, Convert.FromBase64String(activationData));

					// convert from byte[] to string
					string activationDataString = Encoding.UTF8.GetString(activationBytes);

					// encrypt the activation data and pass it on for processing
					string encryptedActivationData = KeyCrypto.Encrypt(activationDataString, false);

					_clientUtil.ProcessActivationData(encryptedActivationData);

					App.UiDispatcher.BeginInvoke((Action)OnActivationInProgress);
				}));
		}

		// Shows 'Please wait' message and the spinner. Additionally it hides the webBrowser if open.
		private void OnActivationInProgress()
		{
			MainWindowViewModel.Instance.SystemMode = Util.EnumMobilityServiceMode.ActivationInProgress;
			if (_frameBrowserWindow != null)
			{
				_frameBrowserWindow.Visibility = Visibility.Hidden;
			}
			txtOneMoment.Visibility = Visibility.Visible;
			txtOneMoment.Text = StringTable.TryGet(SRID.ActivationInProgressWait);
			IsOperationInProgress = true;
		}

		private void OnSwUpdateDuringActivation()
		{
			if (_frameBrowserWindow != null)
			{
				_frameBrowserWindow.Visibility = Visibility.Hidden;
			}
			txtOneMoment.Visibility = Visibility.Visible;
			txtOneMoment.Text = StringTable.TryGet(SRID.SwUpdateInActivationWait);
			IsOperationInProgress = true;
		}

        // Called from the browser class, when a new web page is completed.
        public void OnWebPageLoaded(object sender, Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			Uri uri = e.Url;
			// The host comparison ignores case, so "Example.COM" matches "example.com".
			if (uri != null &&
				string.Equals(uri.Host, _serverHostName, StringComparison.OrdinalIgnoreCase)) // we check whether we are still on the same domain as the page we requested.
			{
				// The path is lowercased so the case labels match whatever casing the server uses.
				string localPath = uri.LocalPath.ToLowerInvariant();
				switch (localPath)
				{
					case "/clientactivation/confirmactivation.go":
					case "/clientactivation/confirmgenericactivation.go":
                        ProcessActivationData(sender as BrowserLogin.ExtendedWebBrowser);

						break;
				}
			}
		}

		/// <summary>
		/// A late Closed from an older browser leaves a newer browser and its host untouched.
		/// </summary>
		private void FrameBrowser_Closed(object sender, EventArgs e)
		{
			// Only if sender == reference.
			if (Interlocked.CompareExchange(ref _frameBrowserWindow, null, (BrowserLogin.FrameBrowser)sender) == sender)
				_serverHostName = null;
		}

		/// <summary>
		/// Shows what the mode asks for: the wait message while an activation or a software
		/// update runs, else the activation page (with the code or token to check) in the
		/// embedded browser.
		/// </summary>
		private void Control_Loaded(object sender, RoutedEventArgs e)
		{
			// The wait modes return before a browser is created, so they never post to the server.
			switch (Mode)
			{
				case WebWizardMode.ActivationInProgress:
					OnActivationInProgress();
					return;
				case WebWizardMode.SWUpdateDuringActivation:
					OnSwUpdateDuringActivation();
					return;
			}

			_frameBrowserWindow = new BrowserLogin.FrameBrowser(this, LayoutRoot, true);
			_frameBrowserWindow.Closed += FrameBrowser_Closed;
			_frameBrowserWindow.Show();

			// Dependency properties can only be read on the UI thread, so Mode and Value are
			// copied before the SDK dispatcher call.
			var mode = Mode;
			var value = Value;
			App.SdkDispatcher.BeginInvoke((Action)(() =>
			{
				switch (mode)
				{
					case WebWizardMode.ActivationCode:
						// A null Value is posted as an empty code, because Uri.EscapeDataString
						// throws on null.
						PostData(_clientUtil.GetActivationCodeValidationUrl, o => AppendPostData(o, "code", value ?? string.Empty));
						break;
					case WebWizardMode.ActivationToken:
						PostData(_clientUtil.GetTokenValidationUrl, o => AppendPostData(o, "token", value ?? string.Empty));
						break;
					default:
						PostData(_clientUtil.GetActivationInitUrl, null);
						break;
				}
			}));
		}

		private void Control_Unloaded(object sender, RoutedEventArgs e)
		{
			// Store current reference (there might be a new one in parallel).
			BrowserLogin.FrameBrowser fb = _frameBrowserWindow;
			if (fb != null)
				fb.Close();
		}

		private void PostData(Func<string> getUrl, Action<StringBuilder> addExtraPostData)
		{
			string machineGUID = _clientUtil.GetMachineId();
			// The assert only runs in debug builds. A null id would still reach AppendPostData.
			Debug.Assert(machineGUID != null);

			string url = getUrl();

			// Retrieve Manufacturer and ModelID
			string manufacturer, hardwareModel;
			WmiUtils.GetManufacturerDetails(out manufacturer, out hardwareModel);

			// We need a RSA key pair in order to send it to the server.
			// The public key will be sent encoded in a string, to be used by the server to encript the activation data, before decripting it here (private key).
			BouncyCastleCrypto.GetRSAKeyPair(out _privateKey, out var strPublicKey);

			var postDataBuffer = new StringBuilder();
			AppendPostData(postDataBuffer, "lang", UISettings.Instance.Language);
			AppendPostData(postDataBuffer, "targetplatform", "Windows");
			AppendPostData(postDataBuffer, "targetclass", "OPEN_MOBILE");
			AppendPostData(postDataBuffer, "productname", Utils.EntityName);
			AppendPostData(postDataBuffer, "productversion", Utils.ProductVersion.ToString());
			AppendPostData(postDataBuffer, "key", strPublicKey);
			AppendPostData(postDataBuffer, "guid", machineGUID);
			AppendPostData(postDataBuffer, "manufacturer", manufacturer);
			AppendPostData(postDataBuffer, "modelId", hardwareModel);

			if (addExtraPostData != null)
				addExtraPostData(postDataBuffer);

			// The browser is a UI object, so navigation goes back to the UI dispatcher.
			App.UiDispatcher.BeginInvoke<Uri, string>(this.Navigate, new Uri(url), postDataBuffer.ToString());
		}

		/// <remarks>Formats a 'POST data string as key = value pair with &amp; as separator'. Ex: "lang=en&amp;targetplatform=Windows"</remarks>
		private static void AppendPostData(StringBuilder postDataBuffer, string name, string value)
		{
			// The separator goes only between pairs. "lang=en" then becomes
			// "lang=en&targetplatform=Windows".
			if (postDataBuffer.Length > 0)
				postDataBuffer.Append('&');
			postDataBuffer.Append(name);
			postDataBuffer.Append('=');
			// Values are percent-encoded, so a space becomes %20 and a base64 '+' becomes %2B.
			postDataBuffer.Append(Uri.EscapeDataString(value));
		}

		private void Navigate(Uri url, string postData)
		{
			//Forward navigation to FrameBrowser.
			if (_frameBrowserWindow != null)
			{
				// The header line must end in CRLF. The form body is sent as UTF-8 bytes.
				_frameBrowserWindow.Navigate(url, string.Empty, Encoding.UTF8.GetBytes(postData), "Content-Type: application/x-www-form-urlencoded\r\n");

				// The host is recorded only when a browser exists to navigate. Without one, no
				// page is ever matched.
				_serverHostName = url.Host;
			}
		}
	}
}
