/*
 * Coordinates client activation. One shared instance, once initialized, listens for engine
 * connection events, profile update progress and lost ACA credentials, and hands them to an
 * AcaCredentialsMigrator and a DeviceRegistrationManager; both are created with this manager as
 * their callback. Progress reaches subscribers through one private event, raised synchronously by
 * OnAcaProgressEvent and fed by the activation link, profile reload and failure paths. An
 * activation link is reduced to its first query parameter and turned into a code or token event,
 * and a token is also saved through AcaRegistryUtil. Profile reloads and failures end by posting
 * an Activated or NotActivated confirmation record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.AcaUtils;

namespace sydeTix.Aca
{
    /*!
    @class AcaMgr
    @brief Used for handling ACA management. 
    */
    public class AcaMgr : IAcaProgressCallback
    {
        //!Logger for ACA
        private static readonly IAppLog _log = new AppLog("AcaMgr: ", true);

        /// <summary>
        /// Created in Initialize with this manager as its callback; receives connection, profile
        /// update and email work, and is uninitialized but kept by UnInitialize.
        /// </summary>
        private AcaCredentialsMigrator _migrator;
        /// <summary>
        /// Created in Initialize; its registration check runs after each connected event, and
        /// UnInitialize drops the reference.
        /// </summary>
        private DeviceRegistrationManager _acaRegChecker;

        /// <summary>
        /// Built eagerly when the type is first used; the private constructor does no wiring, so
        /// nothing is subscribed until Initialize runs.
        /// </summary>
        private static readonly AcaMgr _instance = new AcaMgr();

        /// <summary>
        /// Signature used to wrap HandleConnectionEvent for the engine dispatcher; registration and
        /// unregistration each build a new wrapper over the same method.
        /// </summary>
        private delegate void ConnectionEventDelegate(ConnectionEvent evt);

        public static AcaMgr Instance
        {
            get { return _instance; }
        }

        
        /// <summary>
        /// Kept private so outside code attaches only through SubcribeACAProgressEvent and
        /// UnSubcribeACAProgressEvent; it is null while nobody is subscribed.
        /// </summary>
        private event AcaProgressEventCallback AcaEventCallback;

        private AcaMgr()
        {
            
        }

        //-----------------------------------------------------------------------------
        // Initialize
        //
        // - Initialize the AcaMgr after object creation.
        //
        //-----------------------------------------------------------------------------
        public void Initialize()
        {
            RegisterEvents();
            // The connection and profile handlers and ProcessEmailProvided all use this migrator,
            // so Initialize must run before any of them is reached.
            _migrator = new AcaCredentialsMigrator(_log,this);
            _acaRegChecker=new DeviceRegistrationManager(this);
        }

        //-----------------------------------------------------------------------------
        // RegisterEvents
        //
        // - Register connected, disconnected and ACA specific profile events.
        //
        //-----------------------------------------------------------------------------
        private void RegisterEvents()
        {
            MobilityEngineEventDispatcher.RegisterEvent(new ConnectionEventDelegate(HandleConnectionEvent));
            ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(HandleProfileUpdateEvents);
            MultiAccountMgr.Instance.SubscribeACACredentialsLostEvent(HandleAcaCredentialsLostEvent);
        }

        //-----------------------------------------------------------------------------
        // UnregisterEvents
        //
        // - UnRegister connected, disconnected and ACA specific profile events.
        //
        //-----------------------------------------------------------------------------
        private void UnregisterEvents()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new ConnectionEventDelegate(HandleConnectionEvent));
            ConfigManager.ConfigManagerInstance.UnSubcribeClientUpdateProgressEvent(
                HandleProfileUpdateEvents);
        }

        //-----------------------------------------------------------------------------
        // SubcribeACAProgressEvent
        //
        // - Subscription for ACA state change events for UI notification sending.
        //
        //-----------------------------------------------------------------------------
        public void SubcribeACAProgressEvent(AcaProgressEventCallback callback)
        {
            // Adding the same callback twice makes it run twice for each notification.
            AcaEventCallback += callback;
        }

        //-----------------------------------------------------------------------------
        // UnSubcribeACAProgressEvent
        //
        // - Unsubcrtipion for ACA state change events.
        //
        //-----------------------------------------------------------------------------
        public void UnSubcribeACAProgressEvent(AcaProgressEventCallback callback)
        {
            // Removing a callback that was never added leaves the subscriber list unchanged.
            if (this.AcaEventCallback != null)
            {
                this.AcaEventCallback -= callback;
            }
        }

        //-----------------------------------------------------------------------------
        // OnAcaProgressEvent
        //
        // - Event to notify the ACA states change.
        //
        //-----------------------------------------------------------------------------
        public void OnAcaProgressEvent(AcaProgressEventArg arg)
        {
            // The null check avoids invoking an event with no subscribers; handlers then run in
            // order on the caller's thread, and an exception from one reaches the caller and skips
            // the rest.
            if (this.AcaEventCallback != null)
            {
                this.AcaEventCallback(arg);
            }
        }

        //-----------------------------------------------------------------------------
        // HandleProfileUpdateEvents
        //
        // - Callback function for profile progress events.
        //
        //-----------------------------------------------------------------------------
        private void HandleProfileUpdateEvents(ClientUpdateEventArg updateArg)
        {
            // Migration is triggered only by a finished, non-partial update whose message equals
            // this exact, case-sensitive text; any other state, wording or a partial update is
            // ignored.
            if (updateArg.UpdateProgressState == EnumUpdateProgressState.Done &&
                updateArg.NotificationMessage.Equals("Configuration file was successfully updated.") && !updateArg.PartialUpdate)
            {
                _log.Verbose("Received profile updated event...");
                _migrator.HandleProfileUpdatedEvent();
            }
        }

        //-----------------------------------------------------------------------------
        // HandleConnectionEvent
        //
        // - Callback function for connected and disconnected events.
        //
        //-----------------------------------------------------------------------------
        private void HandleConnectionEvent(ConnectionEvent evt)
        {
            try
            {
                if (evt is ConnectedEvent)
                {
                    _log.Verbose("Received connected event...");
                    // If the migrator throws, the registration check below is skipped for this
                    // event; either exception is logged by the catch and not rethrown, so the
                    // dispatcher never sees it.
                    _migrator.HandleConnectedEvent();
                    _acaRegChecker.DoRegistrationCheck();
                }
                else if (evt is DisconnectedEvent)
                {
                    _log.Verbose("Received disconnected event...");
                    _migrator.HandleDisconnectedEvent();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception occured while migrating credentials: {0}", ex);
            }
        }

        //-----------------------------------------------------------------------------
        // ProcessEmailProvided
        //
        // - Process the email provided on a separate thread.
        //
        //-----------------------------------------------------------------------------
        public void ProcessEmailProvided(string email)
        {
            // The migrator's email handling runs on a new thread so the caller returns at once;
            // the email travels as the thread start argument and is cast back to string.
            var t = ManagedThread.CreateThread("Process ACA Email", o => _migrator.OnEmailProvided((string)o));
            t.Start(email);
        }

        //-----------------------------------------------------------------------------
        // UnInitialize
        //
        // - UnInitialize the ACAMgr
        //
        //-----------------------------------------------------------------------------
        public void UnInitialize()
        {
            UnregisterEvents();
            if (_migrator != null)
            {
                // The migrator is uninitialized but its reference is kept, while the registration
                // checker is simply dropped; calling Initialize again creates fresh ones.
                _migrator.Unintialize();
            }
            _acaRegChecker = null;
        }

        //-----------------------------------------------------------------------------
        // GetMachineId
        //
        // - returns the machine id
        //
        //-----------------------------------------------------------------------------
        public String GetMachineId()
        {
            try
            {
                return MachineId.get();
            }
            catch (Exception ex)
            {
                _log.Error("Exception occured while getting machine id, exception => {0}", ex);
            }
            // Failures are logged and become an empty string, so callers must treat an empty
            // result as no machine id.
            return "";
        }

        /// <summary>
        /// Only the first query parameter counts: code starts code activation, token starts token
        /// activation, and any other name, a missing value or an empty query does nothing. For a
        /// query ?code=AB%2DC&amp;x=1 the text after the question mark splits into code=AB%2DC and
        /// x=1, and the first yields AB-C after unescaping. A malformed url makes the Uri
        /// constructor throw to the caller.
        /// </summary>
        public void HandleActivationUrl(String url)
        {
            var uri = new Uri(url);

            if (!string.IsNullOrEmpty(uri.Query))
            {
                // Uri.Query includes the leading question mark, which is dropped here.
                var query = uri.Query.Substring(1);

                var parameters = query.Split(new[] { '&' });
                if (parameters.Length > 0)
                {
                    // take first param
                    var param = parameters[0].Split(new[] { '=' });
                    // A parameter without '=' has no value and ends processing; with more than one
                    // '=', only the text between the first and second is used, so token=a=b yields
                    // a.
                    if (param.Length < 2)
                    {
                        return;
                    }

                    var unescapedValue = Uri.UnescapeDataString(param[1]);

                    // Names are compared case-insensitively, so CODE or Token also match.
                    if (param[0].Equals("code", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ActivateByActivationCode(unescapedValue);
                    }
                    else if (param[0].Equals("token", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ActivateByToken(unescapedValue);
                    }
                }
            }
        }

        private void ActivateByActivationCode(String activationCode)
        {
            var arg = new AcaProgressEventArg();
            arg.ACAProgress = EnumACAProgress.ActivateByCode;
            arg.ActivationCode = activationCode;
            
            // Subscribers receive the code in ActivationCode; this class does nothing further with
            // it.
            OnAcaProgressEvent(arg);
        }

        private void ActivateByToken(String token)
        {
            var arg = new AcaProgressEventArg();
            arg.ACAProgress = EnumACAProgress.ActivateByToken;
            arg.Token = token;
            
            // Subscribers are notified synchronously, so they all run before SetOAT stores the
            // token.
            OnAcaProgressEvent(arg);

            var regutil = new AcaRegistryUtil(_log);

            // Save OAT token in reg
            regutil.SetOAT(token);
        }

        public void ResetACAState()
        {
            AcaRegistryUtil regutil = new AcaRegistryUtil(_log);
            // Nothing is cached in this class; each call uses a new AcaRegistryUtil and the reset
            // is left entirely to it.
            regutil.ResetACAState();
        }

        public List<string> GetAcaActivationDomainList()
        {
            AcaRegistryUtil regutil = new AcaRegistryUtil(_log);
            EnumACAProgress progress;
            string email;
            string[] emailDomainList;
            // One call returns progress, stored email and domain list; only the progress decides
            // whether the domain list is returned.
            regutil.GetACAProgressState(out progress, out email, out emailDomainList);

            List<string> response;
            switch (progress)
            {
                case EnumACAProgress.EmailRequired:
                    // Assumes the registry returns a non-null list for this state; any other
                    // state yields an empty list.
                    response = emailDomainList.ToList();
                    break;
                default:
                    response = new List<string>();
                    break;
            }
            return response;
        }

        public EnumACAProgress GetAcaProgress()
        {
            AcaRegistryUtil regutil = new AcaRegistryUtil(_log);
            EnumACAProgress progress;
            string email;
            string[] emailDomainList;
            // The email and domain list are read and discarded; each call reads the state again
            // rather than using a cached value.
            regutil.GetACAProgressState(out progress, out email, out emailDomainList);
            return progress;
        }

        public void OnProfileReloaded()
        {
            // Accounts are reloaded before subscribers are told and before the confirmation record
            // looks up the ACA account.
            MultiAccountMgr.Instance.ReloadAdminAccounts();

            var progressArg = new AcaProgressEventArg();
            progressArg.ACAProgress = EnumACAProgress.ProfileReloaded;
           
            OnAcaProgressEvent(progressArg);
            
            // The confirmation is posted on this thread after every subscriber has run.
            SendActivationConfirmationRecord("Activated");
        }

        private static void SendActivationConfirmationRecord(string status)
        {
            // Stays empty when there is no ACA account name or the account lookup gives null, so
            // the record is still sent, only without an email.
            var activationEmail = "";
            var acaAccountName = MultiAccountMgr.Instance.GetACAAccountName();
            if (!string.IsNullOrEmpty(acaAccountName))
            {
                var aca = new AccountInfo();
                MultiAccountMgr.Instance.GetAccount(acaAccountName, ref aca);
                if(aca != null)
                {
                    activationEmail = aca.GetActivationEmail();
                }
            }

            // Unlike GetActivationEmail, nothing here catches exceptions, so any exception from
            // the account lookup or the post reaches OnProfileReloaded or HandleActivationFailed.
            var activationLogger = new ActivationConfirmationHelper(_log);
            activationLogger.SendActivationConfirmation(status, activationEmail);
        }

        /// <summary>
        /// Same lookup as SendActivationConfirmationRecord, but exceptions are logged and whatever
        /// email was found so far, usually empty, is returned.
        /// </summary>
        public string GetActivationEmail()
        {
            var acaEmail = string.Empty;
            try
            {
                var acaAccountName = MultiAccountMgr.Instance.GetACAAccountName();
                if(!string.IsNullOrEmpty(acaAccountName))
                {
                    var aca = new AccountInfo();
                    MultiAccountMgr.Instance.GetAccount(acaAccountName, ref aca);
                    if (aca != null)
                    {
                        acaEmail = aca.GetActivationEmail();
                    }
                }
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }
            return acaEmail;
        }

        public void HandleActivationFailed(EnumACAProgress progress)
        {
            // The NotActivated record is posted before subscribers hear of the failure, the
            // reverse of the order in OnProfileReloaded.
            SendActivationConfirmationRecord("NotActivated");
            
            var progressArg = new AcaProgressEventArg();
            progressArg.ACAProgress = progress;
            
            // Subscribers receive the caller's progress value unchanged, with no code or token
            // set.
            OnAcaProgressEvent(progressArg);            
        }

        public void HandleAcaCredentialsLostEvent()
        {
            // The credentials are not handled here; a new AccountsUpdateEvent is dispatched so
            // engine listeners learn that the accounts changed.
            MobilityEngineEventDispatcher.DispatchEvent(new Events.AccountsUpdateEvent());
        }

        public void ProcessActivationToken(string token)
        {
            // A new TokenActivationMgr handles each token; nothing is kept between calls.
            var tokenActivationMgr = new TokenActivationMgr();
            tokenActivationMgr.ProcessToken(token);
        }
    }
}
