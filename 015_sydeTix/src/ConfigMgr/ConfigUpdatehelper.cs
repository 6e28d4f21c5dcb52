/*
 * Drives configuration updates for the client. It asks the updater through EPCmdProxy to fetch or
 * activate updates. When the updater reports downloaded files, ProcessConfigUpdate parses the
 * notice and reloads the named files, or refreshes a brown list or the FHIS database. Progress
 * goes to ClientUpdateCallback subscribers as notifications, and on success the list of reloaded
 * files goes to ConfigFileUpdatedEventCallback subscribers. ReloadFile tries the engine reload
 * first and falls back to OptionalConfiguration when that fails. IsConfigUpdateInProgress mirrors
 * the state of the last notification sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sydeTix.EngineDefinitions;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.ConfigMgr.BrownList;
using sydeTix.ConfigMgr.ConfigUpdateActions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Updater;
using sydeTix.Constants;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.galroLor;

namespace sydeTix.ConfigMgr
{
    class ConfigUpdateHelper
    {
        private const string UICONFIG_FILE = "UIConfig.xml";

        private readonly IAppLog _log = new AppLog();
        /// <summary>
        /// Files reloaded on a full profile reload. The comparer ignores case, so names that differ
        /// only by case count once. HashSet does not define enumeration order, so the reload order
        /// is not fixed. UIConfig.xml is listed, but ReloadFile skips it.
        /// </summary>
        private readonly HashSet<string> _configFilesToReload = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Profile.xml", "Engine.xml", "Accounts.xml", "CorpNetworkDetection.xml", "UIConfig.xml" };

        private event ClientUpdateCallback _clientUpdateCallback;
        private event ConfigFileUpdatedEventCallback _configFileUpdatedEventCallback;
        private event WebWizardActivationDataLoadedCallback _webWizardActivatedCallback;

        /// <summary>
        /// True after an InProgress notification and false after Done; a failed reload sends no
        /// Done, so the flag stays true.
        /// </summary>
        public bool IsConfigUpdateInProgress { get; private set; }

        /// <summary>
        /// Both updater commands run even if the first fails; a nonzero return from either makes
        /// the result false.
        /// </summary>
        public bool GetConfigUpdate()
        {
            bool retVal = true;

            string strOut;
            if (EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.Updater.GetUpdates", out strOut) != 0)
            {
                _log.Error("Could not execute command {0}, status {1}", "sydeTix.Updater.GetUpdates", strOut);
                retVal = false;
            }

            if (EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.PBUpdater.GetPhonebookUpdates", out strOut) != 0)
            {
                _log.Error("Could not execute command {0}, status {1}", "sydeTix.PBUpdater.GetPhonebookUpdates", strOut);
                retVal = false;
            }
            return retVal;
        }

        public void SubcribeClientUpdateProgressEvent(ClientUpdateCallback updateCallback)
        {
            _clientUpdateCallback += updateCallback;
        }

        public void UnSubcribeClientUpdateProgressEvent(ClientUpdateCallback updateCallback)
        {
            if (_clientUpdateCallback != null)
            {
                _clientUpdateCallback -= updateCallback;
            }
        }

        public void SubscribeConfigFileUpdatedEvent(ConfigFileUpdatedEventCallback configUpdatedCallback)
        {
            _configFileUpdatedEventCallback += configUpdatedCallback;
        }

        public void UnSubscribeConfigFileUpdatedEvent(ConfigFileUpdatedEventCallback configUpdatedCallback)
        {
            if (_configFileUpdatedEventCallback != null)
            {
                _configFileUpdatedEventCallback -= configUpdatedCallback;
            }
        }

        public void SubscribeWebWizardActivatedEvent(WebWizardActivationDataLoadedCallback callback)
        {
            _webWizardActivatedCallback += callback;
        }

        public void UnSubscribeWebWizardActivatedEvent(WebWizardActivationDataLoadedCallback callback)
        {
            if (_webWizardActivatedCallback != null)
            {
                _webWizardActivatedCallback -= callback;
            }
        }

        public bool CopyConfigUpdate(string configTempPath)
        {
            return false;
        }

        public bool ProcessActivationData(string activationXml)
        {
            bool retVal = true;
            // A null activation payload becomes empty, so the command text is then the command
            // name followed by a single space.
            if (activationXml == null)
            {
                activationXml = string.Empty;
            }
            string strOut;
            if (EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.Updater.ProcessActivationData " + activationXml, out strOut) != 0)
            {
                _log.Error("Could not execute command {0}", "sydeTix.Updater.ProcessActivationData");
                retVal = false;
            }
            return retVal;
        }

        public bool ProcessConfigUpdate(string parameter)
        {
            return ProcessDownloadedFiles(parameter);
        }

        /// <summary>
        /// parameter is a space-separated notice: the first token names the intent, and the second,
        /// when present, carries its argument. It must not be null, since Split is called on it
        /// directly. Unknown intents do nothing and still end with a Done notification.
        /// </summary>
        private bool ProcessDownloadedFiles(string parameter)
        {
            ICollection<string> configItems = null;
            bool fileReloaded = false;

            bool retVal = true;
            _log.Info("Processing downloaded file {0}", parameter);
            SendUpdateNotification("Reloading the new configuration file...", EnumUpdateProgressState.InProgress);

            var strArray = parameter.Split(' ');
            var updateIntent = strArray[0];

            switch (updateIntent)
            {
                case "Updater.CompleteReload.Profile":
                    if (strArray.Length > 1)
                    {
                        var profileType = strArray[1];
                        // A second token of "WebActivation_ProfileDownloaded" imports credentials
                        // and fires the web wizard callback instead of reloading files. Its break
                        // leaves the switch, so configItems stays null and no file-updated event
                        // is sent.
                        if (profileType.Equals("WebActivation_ProfileDownloaded", StringComparison.OrdinalIgnoreCase))
                        {
                            _log.Info("Web activation profile downloaded, reload profile");
                            MultiAccountMgr.Instance.ImportAssignedCredentials();
                            if (_webWizardActivatedCallback != null)
                            {
                                _webWizardActivatedCallback();
                            }
                            break;
                        }
                    }
                    // Stops at the first file that fails. configItems is set to the whole set
                    // either way, but the event below is sent only when retVal is true, that is,
                    // when every file reloaded.
                    foreach (var configFile in _configFilesToReload)
                    {
                        retVal = ReloadFile(configFile);
                        if (!retVal)
                        {
                            break;
                        }
                    }
                    configItems = _configFilesToReload;
                    break;
                case "Updater.SpecificReload.Directory":
                    if (strArray.Length > 1)
                    {
                        // Example: "Updater.SpecificReload.Directory Engine.xml,Accounts.xml"
                        // reloads those two files and marks the update partial. retVal is
                        // overwritten per file, so the outcome is that of the last file listed.
                        fileReloaded = true;
                        configItems = strArray[1].Split(',');
                        foreach (var fileName in configItems)
                        {
                            retVal = ReloadFile(fileName);
                        }
                    }
                    break;

                case "Updater.SpecificReload.BrownList":
                    _log.Info("received BrownList updated notification");

                    // A missing argument dispatches the event with an empty brown list name.
                    var brownListName = strArray.Length > 1 ? strArray[1] : string.Empty;
                    var sendEvent = new BrownListDownloadedEvent(brownListName);
                    MobilityEngineEventDispatcher.DispatchEvent(sendEvent);
                    break;

                case "Updater.SpecificReload.FHISV2":
                    string fhisArgument = strArray.Length > 1 ? strArray[1] : string.Empty;
                    _log.Info("received fhis db updated notification: {0}", fhisArgument);
                    // A new FHDatabase re-extracts its archives; the argument is only logged.
                    IFHDatabase fhDb = new FHDatabase();
                    fhDb.ReInitialize();
                    break;

                default:
                    break;
            }

            // On failure neither a Done notification nor a file-updated event is sent.
            if (retVal)
            {
                SendUpdateNotification("Configuration file was successfully updated.", EnumUpdateProgressState.Done, fileReloaded);
                if (configItems != null && configItems.Count > 0)
                {
                    SendConfigFileUpdatedEvent(configItems);
                }
            }

            return retVal;
        }

        private bool ReloadFile(string fileName)
        {
            var retVal = true;
            _log.Info("Reloading file {0}", fileName);

            // UIConfig.xml, in any letter case, is skipped and counts as success without any
            // reload.
            if (StringComparer.OrdinalIgnoreCase.Compare(fileName, UICONFIG_FILE) != 0)
            {
                var action = new ReloadConfigAction();
                var success = action.ExecuteReloadAction(fileName);
                if (success)
                {
                    var report = string.Format("Reloading was succeeded for {0}", fileName);
                    SendUpdateNotification(report, EnumUpdateProgressState.InProgress);
                    _log.Info(report);
                }
                else
                {
                    // When the engine reload reports failure, OptionalConfiguration gets the same
                    // name; an existing file it does not recognise also counts as success.
                    IOptionalConfiguration optional = new OptionalConfiguration();
                    if (optional.Load(fileName))
                    {
                        var report = string.Format("Reloading was succeeded for {0}", fileName);
                        SendUpdateNotification(report, EnumUpdateProgressState.InProgress);
                        _log.Info(report);
                    }
                    else
                    {
                        // An optional file absent from the profile is a feature not enabled, not a failure.
                        retVal = !File.Exists(Path.Combine(ActivePath.GetActiveProfilePath(), fileName));
                    }
                }
            }

            return retVal;
        }

        private void SendUpdateNotification(string notificationMessage, EnumUpdateProgressState updateProgressState, bool partialUpdate = false)
        {
            // Updated before the callback runs, so a subscriber reading the flag sees the new
            // state.
            IsConfigUpdateInProgress = updateProgressState == EnumUpdateProgressState.InProgress;
            var status = new UpdateNotificationArg();
            status.NotificationCode = EnumUpdateNotificationCode.Info;
            status.NotificationMessage = notificationMessage;
            status.UpdateProgressState = updateProgressState;
            status.PartialUpdate = partialUpdate;
            OnUpdateNotificationCallback(status);
        }

        private void OnUpdateNotificationCallback(UpdateNotificationArg notificationArg)
        {
            // Without a subscriber the notification is dropped; otherwise its fields are copied
            // into a ClientUpdateEventArg.
            if (_clientUpdateCallback != null)
            {
                var status = new ClientUpdateEventArg();
                status.UpdateNotificationCode = notificationArg.NotificationCode;
                status.NotificationMessage = notificationArg.NotificationMessage;
                status.UpdateProgressState = notificationArg.UpdateProgressState;
                status.PartialUpdate = notificationArg.PartialUpdate;
                _clientUpdateCallback(status);
            }
        }

        private void SendConfigFileUpdatedEvent(ICollection<string> fileList)
        {
            var sendEvent = new ConfigFileUpdatedEvent();
            // UpdatedFiles receives the names exactly as given, such as the whole reload set or
            // the split Directory list.
            sendEvent.UpdatedFiles.AddRange(fileList);
            // The callback is invoked only when a subscriber is registered.
            var callback = _configFileUpdatedEventCallback;
            if (callback != null)
            {
                callback(sendEvent);
            }
        }
    }
}
