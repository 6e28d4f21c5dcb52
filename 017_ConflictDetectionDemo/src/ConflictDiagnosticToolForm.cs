/*
 * Hosts a `ConflictDetector` in a small form for exercising it by hand, and acts as the
 * `IAppFramework` that the detector's engine access and the UI window call. Those calls reach the
 * wrapped `AppFramework` through this form, which raises conflict triggers around connect and
 * disconnect. The constructor builds the log, OpSys, base framework, config path, detector and
 * harness receiver, then starts a timer. Each tick watches the config file's write time through a
 * two-tick state machine, mirrors media state into the checkboxes, and raises a networks update
 * when the network list changes. Buttons raise service, wake-up and UI triggers directly.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using ConflictDetectionDemo.Properties;

using ConflictDetection;
using ConflictDetection.Shared;
using sydeTix.Constants;
using sydeTix.Logger;

namespace ConflictDetectionDemo
{
    public class ConflictDiagnosticToolForm : Form,
        IAppFramework
	{
        #region Private Data
        private readonly IAppLog _log;
        private readonly string _owner;
        private readonly Configurator _configurator;
        private readonly IOpSys _opsys;
        private readonly AppFramework _baseApp;
        /// <summary>
        /// Set to `this` in the constructor, so `EngineAccess` and `SydeTixUI` go through the
        /// explicit `IAppFramework` members below rather than straight to `_baseApp`.
        /// </summary>
        private readonly IAppFramework _app;
		private readonly ConflictDetector _conflictDetector;
		private readonly IConflictTriggers _conflictTriggers;
        private SydeTixUI _uiForm;
        /// <summary>
        /// Holds the single callback set by `IAppFramework.RegisterNetworksUpdate`; it stays null
        /// until something registers.
        /// </summary>
        private OnNetworksUpdateDelegate _onNetworksUpdate;

        /// <summary>
        /// Used when the registry value is missing, empty or unreadable.
        /// </summary>
        private string DefaultConfigFile = @"C:\XML\ConflictDetectionConfig.xml";
        private string ConfigRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ConflictDetection";
        private string ConfigRegValue = "ConflictDetectionConfig";

        /// <summary>
        /// Path most recently passed to `TestConfigFile`, even if it failed; `CheckConfigFile`
        /// watches this path.
        /// </summary>
        private string _configFilename;
        /// <summary>
        /// Starts empty, so the first non-empty list returned by `GetNetworks` counts as a change
        /// and raises `OnNetworksUpdate`.
        /// </summary>
        private NetworkInfo[] _networks = new NetworkInfo[0];
        /// <summary>
        /// Last write time seen for the watched file; a difference from the file's current time
        /// starts a reload.
        /// </summary>
        private DateTime _configTimeStamp;
        
        /// <summary>
        /// `Idle` looks for a changed write time, and `Start` applies the file on the following
        /// tick.
        /// </summary>
        private enum CheckConfigState
        {
            Idle = 0, 
            Start, 
        }
        private CheckConfigState _checkConfigState;
        #endregion

        #region Ctors
        /// <summary>
        /// `_app` must be assigned before `EngineAccess` is built, and `_configFilename` must be
        /// set before the detector receives it.
        /// </summary>
        public ConflictDiagnosticToolForm()
		{
			InitializeComponent();
			// set position
            buttonEnterConfig.Visible = true;
            // A 1×1 button stays visible so it can serve as `AcceptButton`. Pressing Enter clicks
            // it, which checks the checkbox and applies the path typed into the text box.
            buttonEnterConfig.Size = new Size(1, 1);
            AcceptButton = buttonEnterConfig;
            // The height is saved and restored around `Position` so that only the location
            // changes.
            var height = Height;
            FormAppearence.Position(this, new Point(0, 1));
            Height = height;

		    string logFilename = Application.ProductName + ".log";
		    string logPathName = System.IO.Path.Combine(ConflictDetectionConsts.LogDir, logFilename);
			AppLog.Initialize(logPathName, null);

			_log = new AppLog("`Confl:", true);
            _log.Info("Starting ConflictDetectorDemo");

            _owner = "sydeTix";

            // create the application framework
            _opsys = new OpSys(_log, _owner);
            _baseApp = new AppFramework(_log, _owner, _opsys);
            _app = this;	// bootstrap

            // create the configurator object
            _configurator = new Configurator(_log);

            // get and validate the config file
            _configFilename = GetConfigFile();
            // The result is not used here. The detector is created with this path either way, and
            // the outcome shows only in the message box and the text box colour.
            TestConfigFile(_configFilename);

            // create the conflict detector
            var conflictReporting = new List<IConflictStateReporting>();
            // Only one reporting sink is registered.
            conflictReporting.Add(new ConflictStateReporting(_log));

            IEngineAccess engineAccess = new EngineAccess(_app, _owner);

            IUserContext userContext = new UserContext(_log);

            _conflictDetector = new ConflictDetector(_log, 
                                                    _configFilename, 
                                                    conflictReporting,
                                                    engineAccess,
                                                    userContext);
		    // The form watches the file itself in `CheckConfigFile` and applies changes through
		    // `SetConfiguration`.
		    _conflictDetector.AllowMonitorConfigFile = false;

			// The same detector object seen through its trigger interface. All simulated events,
			// UI open and close, and connect and disconnect go to it.
			_conflictTriggers = _conflictDetector;

            // create the harness receiver
            new  ConflictDetection.Harness.ConflictTableTriggers.Receiver(_log, _conflictTriggers);

            // Brings the checkboxes in line with media state before the first tick.
            RefreshMedia();

            // validate networks file
            ValidateNetworks();
            
            // start a timer
            timer.Interval = 500; // ms
            // The 500 ms set above replaces the designer's 2000 ms interval.
            timer.Enabled = true;

	        // Base-framework network updates are forwarded to whatever registered on this form
	        // through `IAppFramework.RegisterNetworksUpdate`.
	        _baseApp.RegisterNetworksUpdate(OnNetworksUpdate);
		}

        /// <summary>
        /// Nothing may have registered yet, hence the null check.
        /// </summary>
        private void OnNetworksUpdate()
        {
            if (_onNetworksUpdate != null)
            {
                _onNetworksUpdate();
            }
        }

        /// <summary>
        /// Registry read errors are swallowed, and an empty result falls back to the default path.
        /// </summary>
        private string GetConfigFile()
        {
            string configFileName = null;
            try
            {
                configFileName = (string) Registry.GetValue(ConfigRegKey, ConfigRegValue, null);
            }
            catch
            {
            }

            if (String.IsNullOrEmpty(configFileName))
            {
                configFileName = DefaultConfigFile;
            }

            return configFileName;
        }

	    private void ValidateNetworks()
	    {
            // create directories
            var networksPathName = ConflictDetectionConsts.NetworksFilename;
            // An existing networks file is left untouched. Only a missing one is written, using
            // the embedded resource text.
            if (File.Exists(networksPathName)) return;

            string dir = Path.GetDirectoryName(networksPathName);

            if (!Directory.Exists(dir))
            {
                // `CreateDirectory` also creates any missing parent folders.
                Directory.CreateDirectory(dir);
            }

            File.WriteAllText(networksPathName, Resources.Networks);
        }
	    #endregion

        #region Event Handlers
        private void buttonStartUI_Click(object sender, EventArgs e)
        {
            var icon = Resources.sydeTixUI;
            // Only one UI window exists at a time: the button stays disabled until `OnFormClosed`
            // re-enables it.
            _uiForm = new SydeTixUI(_log, _owner, "sydeTix", _app, icon);
            _uiForm.FormClosed += OnFormClosed;
            _uiForm.Show();

            // The UI launch trigger fires after the window has been shown.
            OnFormOpened();

            buttonStartUI.Enabled = false;
        }

        private void buttonSimulateServiceStart_Click(object sender, EventArgs e)
        {
            _conflictTriggers.OnServiceStart();
        }

        private void buttonSimulateServiceStop_Click(object sender, EventArgs e)
        {
            _conflictTriggers.OnServiceStop();
        }

        private void buttonSimulateResume_Click(object sender, EventArgs e)
        {
            _conflictTriggers.OnWakeup();
        }

        /// <summary>
        /// Any edit marks the path as not yet applied. Leaving the checkbox unchecked but enabled
        /// lets a later check apply the typed path.
        /// </summary>
        private void textBoxConfig_TextChanged(object sender, EventArgs e)
        {
            textBoxConfig.BackColor = SystemColors.Window;
            checkBoxValidConfig.Checked = false;
            checkBoxValidConfig.Enabled = true;
        }

        /// <summary>
        /// Records and displays the path, checks that the file exists and then validates it,
        /// colours the text box, and saves the path to the registry whatever the outcome. Returns
        /// true only when the file exists and `TestConfiguration` accepts it.
        /// </summary>
        private bool TestConfigFile(string configFile)
        {
            _configFilename = configFile;
            // Setting the text raises `TextChanged`, which unchecks and enables the checkbox; the
            // lines below then undo that.
            textBoxConfig.Text = configFile;

            bool ok = false;
            try
            {
                ok = File.Exists(configFile);
            }
            catch
            {
            }

            if (!ok)
            {
                // While the file is missing, `CheckConfigFile` returns early. When the file
                // appears, its write time differs from this value and a reload starts.
                _configTimeStamp = DateTime.Now;
                string info = string.Format("Cannot open {0}", configFile);
                MessageBox.Show(this, info);
            }

            if (ok)
            {
                // The time is recorded before validation, so a file that fails is not retried
                // until it is written again.
                _configTimeStamp = File.GetLastWriteTime(_configFilename);

                ok = _configurator.TestConfiguration(configFile);
                if (ok == false)
                {
                    string message = string.Format("Validate '{0}' against the Schema.", configFile);
                    MessageBox.Show(this, message, "Invalid Config File");
                }
            }

            textBoxConfig.BackColor = ok ? Color.LightGreen : Color.Red;

            // Disabling before checking makes `checkBoxValidConfig_CheckedChanged` return at once,
            // so testing does not recurse into `TrySetConfiguration`.
            checkBoxValidConfig.Enabled = false;
            checkBoxValidConfig.Checked = true;

            // save the config file name

            try
            {
                // The next start's `GetConfigFile` reads this value; write failures are ignored.
                Registry.SetValue(ConfigRegKey, ConfigRegValue, configFile);
            }
            catch
            {
            }

            return ok;
        }

        private void buttonEnterConfig_Click(object sender, EventArgs e)
        {
            checkBoxValidConfig.Checked = true;
            checkBoxValidConfig.Select();
        }

        /// <summary>
        /// Ignores changes made from code while the box is disabled, and ignores unchecking; only a
        /// user check applies the text box path.
        /// </summary>
        private void checkBoxValidConfig_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxValidConfig.Enabled == false) return;
            if (checkBoxValidConfig.Checked == false) return;

            var config = textBoxConfig.Text;
            TrySetConfiguration(config);
        }

        /// <summary>
        /// Cancelling the dialog leaves the configuration unchanged.
        /// </summary>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            FileDialog dialog = new OpenFileDialog();
            dialog.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
            var result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                string configfile = dialog.FileName;
                TrySetConfiguration(configfile);
            }
        }

        /// <summary>
        /// The detector receives only files that pass `TestConfigFile`; a failing file leaves its
        /// previous configuration in place.
        /// </summary>
        private void TrySetConfiguration(string configFile)
        {
            bool ok = TestConfigFile(configFile);
            if (ok)
            {
                _conflictDetector.SetConfiguration(configFile);
            }
        }
        #endregion

        #region private methods

        private void OnFormOpened()
        {
            _conflictTriggers.OnUILaunch();
        }


        /// <summary>
        /// Raises the exit trigger and allows a new UI window to be opened.
        /// </summary>
        private void OnFormClosed(object obj, FormClosedEventArgs args)
        {
            _conflictTriggers.OnUIExit();
            buttonStartUI.Enabled = true;
            _uiForm = null;
        }

        /// <summary>
        /// Each checkbox is assigned only when it differs from the reported media state.
        /// </summary>
        private void RefreshMedia()
        {
            if (checkBoxManageEthernet.Checked != _baseApp.IsMediaEnabled(EnumMediaType.Ethernet))
            {
                checkBoxManageEthernet.Checked = _baseApp.IsMediaEnabled(EnumMediaType.Ethernet);
            }

            if (checkBoxManageWiFi.Checked != _baseApp.IsMediaEnabled(EnumMediaType.WiFi))
            {
                checkBoxManageWiFi.Checked = _baseApp.IsMediaEnabled(EnumMediaType.WiFi);
            }

            if (checkBoxManageMB.Checked != _baseApp.IsMediaEnabled(EnumMediaType.MobileData))
            {
                checkBoxManageMB.Checked = _baseApp.IsMediaEnabled(EnumMediaType.MobileData);
            }
        }

        /// <summary>
        /// Example: a tick in `Idle` sees a new write time, turns the box yellow and sets the
        /// interval to 1000 ms. The next tick, about one second later, returns to `Idle`, applies
        /// the file and restores 500 ms. The file is therefore read one tick after the change is
        /// seen.
        /// </summary>
        private void CheckConfigFile()
        {
            switch (_checkConfigState)
            {
                case CheckConfigState.Idle:

                    // Monitor the most recently accepted configfile - no modifed file, no action
                    if (File.Exists(_configFilename) == false) return;

                    var timeStamp = File.GetLastWriteTime(_configFilename);
                    if (timeStamp != _configTimeStamp)
                    {
                        _checkConfigState = CheckConfigState.Start;
                        _configTimeStamp = timeStamp;
                        textBoxConfig.BackColor = Color.Yellow;

                        checkBoxValidConfig.Checked = false;
                        checkBoxValidConfig.Enabled = false;

                        timer.Interval = 1000; // seems like it takes a moment for the file handle to relax
                    }
                    break;

                case CheckConfigState.Start:
                    _checkConfigState = CheckConfigState.Idle;
                    // `TestConfigFile` records the write time again, so applying the file does not
                    // start another cycle.
                    TrySetConfiguration(_configFilename);
                    timer.Interval = 500;
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread every interval: config watch first, then media, then networks.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            CheckConfigFile();

            RefreshMedia();

            var networks = _baseApp.GetNetworks();
            // `SequenceEqual` compares element by element in order, using `NetworkInfo` equality,
            // so a reordered list also counts as an update.
            if (!networks.SequenceEqual(_networks))
            {
                _networks = networks;
                _conflictTriggers.OnNetworksUpdate();
            }
        }
#endregion

        #region IAppFramework methods
        bool IAppFramework.CheckRegistryChanges()
        {
            return _baseApp.CheckRegistryChanges();
        }

        /// <summary>
        /// The preconnect trigger fires before the base framework connects.
        /// </summary>
        string IAppFramework.Connect(NetworkInfo network)
        {
            _conflictTriggers.OnPreconnect();
            return _baseApp.Connect(network);
        }

        /// <summary>
        /// The disconnect trigger fires only after the base framework has disconnected.
        /// </summary>
        void IAppFramework.Disconnect(NetworkInfo network)
        {
            _baseApp.Disconnect(network);
            _conflictTriggers.OnDisconnect();
        }

        void IAppFramework.EnableMedia(EnumMediaType media, bool enable)
        {
            _baseApp.EnableMedia(media, enable);
        }

        bool IAppFramework.IsMediaEnabled(EnumMediaType media)
        {
            return _baseApp.IsMediaEnabled(media);
        }

        NetworkInfo[] IAppFramework.GetNetworks()
        {
            return _baseApp.GetNetworks();
        }

        /// <summary>
        /// Replaces any earlier callback; only one is kept.
        /// </summary>
        void IAppFramework.RegisterNetworksUpdate(OnNetworksUpdateDelegate onNetworksUpdate)
        {
            _onNetworksUpdate = onNetworksUpdate;
        }
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConflictDiagnosticToolForm));
            this.buttonStartUI = new System.Windows.Forms.Button();
            this.checkBoxManageWiFi = new System.Windows.Forms.CheckBox();
            this.checkBoxManageMB = new System.Windows.Forms.CheckBox();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.buttonSimulateResume = new System.Windows.Forms.Button();
            this.buttonSimulateServiceStart = new System.Windows.Forms.Button();
            this.groupEventSimulation = new System.Windows.Forms.GroupBox();
            this.buttonSimulateServiceStop = new System.Windows.Forms.Button();
            this.checkBoxManageEthernet = new System.Windows.Forms.CheckBox();
            this.textBoxConfig = new System.Windows.Forms.TextBox();
            this.checkBoxValidConfig = new System.Windows.Forms.CheckBox();
            this.buttonEnterConfig = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.groupEventSimulation.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonStartUI
            // 
            this.buttonStartUI.Location = new System.Drawing.Point(12, 79);
            this.buttonStartUI.Name = "buttonStartUI";
            this.buttonStartUI.Size = new System.Drawing.Size(75, 23);
            this.buttonStartUI.TabIndex = 0;
            this.buttonStartUI.Text = "StartUI";
            this.buttonStartUI.UseVisualStyleBackColor = true;
            this.buttonStartUI.Click += new System.EventHandler(this.buttonStartUI_Click);
            // 
            // checkBoxManageWiFi
            // 
            this.checkBoxManageWiFi.AutoSize = true;
            this.checkBoxManageWiFi.Checked = true;
            this.checkBoxManageWiFi.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxManageWiFi.Enabled = false;
            this.checkBoxManageWiFi.Location = new System.Drawing.Point(13, 30);
            this.checkBoxManageWiFi.Name = "checkBoxManageWiFi";
            this.checkBoxManageWiFi.Size = new System.Drawing.Size(89, 17);
            this.checkBoxManageWiFi.TabIndex = 1;
            this.checkBoxManageWiFi.Text = "Manage WiFi";
            this.checkBoxManageWiFi.UseVisualStyleBackColor = true;
            // 
            // checkBoxManageMB
            // 
            this.checkBoxManageMB.AutoSize = true;
            this.checkBoxManageMB.Checked = true;
            this.checkBoxManageMB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxManageMB.Enabled = false;
            this.checkBoxManageMB.Location = new System.Drawing.Point(12, 51);
            this.checkBoxManageMB.Name = "checkBoxManageMB";
            this.checkBoxManageMB.Size = new System.Drawing.Size(84, 17);
            this.checkBoxManageMB.TabIndex = 1;
            this.checkBoxManageMB.Text = "Manage MB";
            this.checkBoxManageMB.UseVisualStyleBackColor = true;
            // 
            // timer
            // 
            this.timer.Interval = 2000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // buttonSimulateResume
            // 
            this.buttonSimulateResume.ForeColor = System.Drawing.Color.Crimson;
            this.buttonSimulateResume.Location = new System.Drawing.Point(10, 54);
            this.buttonSimulateResume.Name = "buttonSimulateResume";
            this.buttonSimulateResume.Size = new System.Drawing.Size(88, 23);
            this.buttonSimulateResume.TabIndex = 3;
            this.buttonSimulateResume.Text = "Wake Up";
            this.buttonSimulateResume.UseVisualStyleBackColor = true;
            this.buttonSimulateResume.Click += new System.EventHandler(this.buttonSimulateResume_Click);
            // 
            // buttonSimulateServiceStart
            // 
            this.buttonSimulateServiceStart.ForeColor = System.Drawing.Color.Crimson;
            this.buttonSimulateServiceStart.Location = new System.Drawing.Point(10, 19);
            this.buttonSimulateServiceStart.Name = "buttonSimulateServiceStart";
            this.buttonSimulateServiceStart.Size = new System.Drawing.Size(88, 23);
            this.buttonSimulateServiceStart.TabIndex = 2;
            this.buttonSimulateServiceStart.Text = "Start Service";
            this.buttonSimulateServiceStart.UseVisualStyleBackColor = true;
            this.buttonSimulateServiceStart.Click += new System.EventHandler(this.buttonSimulateServiceStart_Click);
            // 
            // groupEventSimulation
            // 
            this.groupEventSimulation.BackColor = System.Drawing.SystemColors.Control;
            this.groupEventSimulation.Controls.Add(this.buttonSimulateServiceStop);
            this.groupEventSimulation.Controls.Add(this.buttonSimulateServiceStart);
            this.groupEventSimulation.Controls.Add(this.buttonSimulateResume);
            this.groupEventSimulation.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.groupEventSimulation.ForeColor = System.Drawing.Color.Black;
            this.groupEventSimulation.Location = new System.Drawing.Point(135, 9);
            this.groupEventSimulation.Name = "groupEventSimulation";
            this.groupEventSimulation.Size = new System.Drawing.Size(198, 93);
            this.groupEventSimulation.TabIndex = 4;
            this.groupEventSimulation.TabStop = false;
            this.groupEventSimulation.Text = "Event Simulation";
            // 
            // buttonSimulateServiceStop
            // 
            this.buttonSimulateServiceStop.ForeColor = System.Drawing.Color.Crimson;
            this.buttonSimulateServiceStop.Location = new System.Drawing.Point(104, 19);
            this.buttonSimulateServiceStop.Name = "buttonSimulateServiceStop";
            this.buttonSimulateServiceStop.Size = new System.Drawing.Size(88, 23);
            this.buttonSimulateServiceStop.TabIndex = 4;
            this.buttonSimulateServiceStop.Text = "Stop Service";
            this.buttonSimulateServiceStop.UseVisualStyleBackColor = true;
            this.buttonSimulateServiceStop.Click += new System.EventHandler(this.buttonSimulateServiceStop_Click);
            // 
            // checkBoxManageEthernet
            // 
            this.checkBoxManageEthernet.AutoSize = true;
            this.checkBoxManageEthernet.Checked = true;
            this.checkBoxManageEthernet.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxManageEthernet.Enabled = false;
            this.checkBoxManageEthernet.Location = new System.Drawing.Point(13, 9);
            this.checkBoxManageEthernet.Name = "checkBoxManageEthernet";
            this.checkBoxManageEthernet.Size = new System.Drawing.Size(108, 17);
            this.checkBoxManageEthernet.TabIndex = 5;
            this.checkBoxManageEthernet.Text = "Manage Ethernet";
            this.checkBoxManageEthernet.UseVisualStyleBackColor = true;
            // 
            // textBoxConfig
            // 
            this.textBoxConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.textBoxConfig.Location = new System.Drawing.Point(69, 130);
            this.textBoxConfig.Name = "textBoxConfig";
            this.textBoxConfig.Size = new System.Drawing.Size(249, 20);
            this.textBoxConfig.TabIndex = 6;
            this.textBoxConfig.TextChanged += new System.EventHandler(this.textBoxConfig_TextChanged);
            // 
            // checkBoxValidConfig
            // 
            this.checkBoxValidConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxValidConfig.AutoSize = true;
            this.checkBoxValidConfig.BackColor = System.Drawing.SystemColors.Control;
            this.checkBoxValidConfig.Checked = true;
            this.checkBoxValidConfig.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxValidConfig.ForeColor = System.Drawing.SystemColors.Control;
            this.checkBoxValidConfig.Location = new System.Drawing.Point(323, 133);
            this.checkBoxValidConfig.Name = "checkBoxValidConfig";
            this.checkBoxValidConfig.Size = new System.Drawing.Size(15, 14);
            this.checkBoxValidConfig.TabIndex = 8;
            this.checkBoxValidConfig.UseVisualStyleBackColor = false;
            this.checkBoxValidConfig.CheckedChanged += new System.EventHandler(this.checkBoxValidConfig_CheckedChanged);
            // 
            // buttonEnterConfig
            // 
            this.buttonEnterConfig.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonEnterConfig.Location = new System.Drawing.Point(7, 108);
            this.buttonEnterConfig.Name = "buttonEnterConfig";
            this.buttonEnterConfig.Size = new System.Drawing.Size(40, 15);
            this.buttonEnterConfig.TabIndex = 10;
            this.buttonEnterConfig.Text = "Enter Config";
            this.buttonEnterConfig.UseVisualStyleBackColor = true;
            this.buttonEnterConfig.Click += new System.EventHandler(this.buttonEnterConfig_Click);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(1, 129);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(65, 21);
            this.buttonBrowse.TabIndex = 11;
            this.buttonBrowse.Text = "Config File";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // ConflictDiagnosticToolForm
            // 
            this.AcceptButton = this.buttonEnterConfig;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 152);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.buttonEnterConfig);
            this.Controls.Add(this.checkBoxValidConfig);
            this.Controls.Add(this.textBoxConfig);
            this.Controls.Add(this.checkBoxManageEthernet);
            this.Controls.Add(this.groupEventSimulation);
            this.Controls.Add(this.checkBoxManageMB);
            this.Controls.Add(this.checkBoxManageWiFi);
            this.Controls.Add(this.buttonStartUI);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ConflictDiagnosticToolForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Conflict Diagnostic Tool";
            this.groupEventSimulation.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private System.Windows.Forms.Button buttonStartUI;
        /// <summary>
        /// The three Manage checkboxes are disabled in the designer and only display the media
        /// state pushed by `RefreshMedia`.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxManageWiFi;
        private System.Windows.Forms.CheckBox checkBoxManageMB;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Button buttonSimulateResume;
        private System.Windows.Forms.Button buttonSimulateServiceStart;
        private System.Windows.Forms.GroupBox groupEventSimulation;
        private System.Windows.Forms.CheckBox checkBoxManageEthernet;
        private System.Windows.Forms.TextBox textBoxConfig;
        /// <summary>
        /// Drawn in the control colour beside the text box. Its checked state means the shown path
        /// has been tested, and a user check applies that path.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxValidConfig;
        private System.Windows.Forms.Button buttonEnterConfig;
        private System.Windows.Forms.Button buttonSimulateServiceStop;
        private System.Windows.Forms.Button buttonBrowse;
	}
}
