/*
 * Sends the logged-in user's master-account credentials, or the existing ACA account for a
 * reissue, to an activation server as a JSON POST, then acts on the result string the server
 * returns. MigrateCredentials and ReissueACACredentials build the request and post it under a
 * static lock. HandleResponse then saves credentials, persists progress in the registry, drives
 * RetryStateMgr and raises progress events to the callback. Every request first rebuilds
 * _acaDiagRecordPayload with its request fields, and CreateAcaDiagRecord later adds the response
 * fields and writes the record, so a params builder must run before CreateAcaDiagRecord for the
 * same request. _acaProgress, loaded at construction and set on EmailSent, blocks further
 * migration attempts.
 */
namespace sydeTix.Aca
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using sydeTix.Constants;
    using sydeTix.Logger;
    using sydeTix.Shared.MultiUserAccount;
    using sydeTix.galroLor;
    using sydeTix.ConfigMgr;
    using sydeTix.AcaUtils;
    using sydeTix.SQM.SQMRecorder;
    using sydeTix.EngineDefinitions;
    using sydeTix.Aca.Contracts;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.SQM.DiagRecorder;
    using sydeTix.Aca.Utils;
    using sydeTix.Aca.Events;

    /// <summary>
    /// Migrates user credentials to ACA
    /// </summary>
    internal class AcaCredentialsMigrator
    {
        /// <summary>
        /// Tells HandleResponse whether a success should raise the AcaMigrated progress event. Only
        /// Migration does; a reissue saves credentials silently.
        /// </summary>
        private enum EnumRequestType
        {
            Migration = 0,
            Reissue
        };

        private readonly IAppLog _log;
        /// <summary>
        /// Built from the profile's migration URL. OnEmailProvided posts to this URL as well. It is
        /// set to empty when either config object is missing.
        /// </summary>
        private readonly string _migrationApi;
        private readonly string _credentialsReissueApi;
        /// <summary>
        /// Not readonly because Unintialize sets it to null.
        /// </summary>
        private RetryStateMgr _retryHelper;
        /// <summary>
        /// Static, so it is shared by every instance. A migration and a reissue never post at the
        /// same time. A caller that finds the lock taken does nothing; it does not wait.
        /// </summary>
        private static readonly object _lockObj = new object();

        private readonly AcaRegistryUtil _registryUtil;
        private readonly IAcaProgressCallback _callback;
        /// <summary>
        /// Written only as the out value of ActivePath.IsDeactivated in HandleStartup.
        /// </summary>
        private EnumActivationState _activationState;
        /// <summary>
        /// Persisted progress as last loaded or set. IsACAInProgress reads it to block new
        /// migration attempts while an activation email is outstanding.
        /// </summary>
        private EnumACAProgress _acaProgress;
        /// <summary>
        /// Replaced with a fresh payload by each params builder. Its request half is filled there,
        /// and its response half is filled in CreateAcaDiagRecord.
        /// </summary>
        private AcaMigartionRecordPayload _acaDiagRecordPayload;

        /// <summary>
        /// Resolves both endpoint URLs, creates the retry helper (which loads the stored retry time
        /// from the registry), and then restores startup state. The callback can therefore receive
        /// an event while the constructor is still running.
        /// </summary>
        internal AcaCredentialsMigrator(IAppLog log, IAcaProgressCallback callback)
        {
            _log = log;
            var serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            var profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();

            if (serverConfig != null && profileConfig != null)
            {
                // Only the placeholder together with its trailing slash is replaced. For example,
                // "@ACTIVATION_SERVER/api/x" with ActivationServer "S/" becomes "S/api/x", so
                // ActivationServer has to supply its own separator.
                _migrationApi = profileConfig.ACAMigrationURL.Replace(@"@ACTIVATION_SERVER/", serverConfig.ActivationServer);
                _credentialsReissueApi = profileConfig.ACACredReissueURL.Replace(@"@ACTIVATION_SERVER/", serverConfig.ActivationServer);
            }
            else
            {
                _log.Error("ServerConfig / ProfileConfig is null");
                _migrationApi = String.Empty;
            }

            // When the retry timer fires, RetryStateMgr sets its state to Ready and calls
            // HandleTimeElapsed. That path only ever retries migration, never a reissue.
            _retryHelper = new RetryStateMgr(_log, HandleTimeElapsed);
            _registryUtil = new AcaRegistryUtil(log);

            _callback = callback;
            // Restores the persisted progress state and raises a pending EmailRequired or
            // ACADeactivated event before any request can be made.
            HandleStartup();
        }

        /// <summary>
        /// The gates run in order: prelogon, migration required, email outstanding, retry wait. The
        /// first gate that fails returns before anything is posted. The method produces no value;
        /// its effects come entirely from HandleResponse or from the diag record written on
        /// failure.
        /// </summary>
        private void MigrateCredentials()
        {
            // An empty logged-in user name means no user session exists, so there are no user
            // credentials to send.
            bool isPreLogon = string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername());
            if (isPreLogon)
            {
                _log.Info("Skipping credentials migration as we are in Prelogon mode...");
                return;
            }

            if (!IsCredentialsMigrationRequired())
            {
                _log.Verbose("Credential migration is not required...");
                return;
            }

            if (IsACAInProgress())
            {
                _log.Info("ACA activation is in progess...");
                return;
            }

            // CanProceed is true only in the Ready state, so both a short authorized wait and a
            // 24-hour wait block the attempt here.
            if (!_retryHelper.CanProceed)
            {
                _log.Info("Cannot proceed migration as wait time is not over...");
                return;
            }

            _log.Info("Migrating user credentials to ACA...");
            // The master account is filled in through the ref argument. Its password attribute is
            // what gets sent to the server.
            AccountInfo acctInfo = new AccountInfo();
            MultiAccountMgr.Instance.GetMasterAccount(
                ref acctInfo, false);

            // The parameters are built, and the diag payload is reset, before the lock is tried.
            // This happens even when the lock turns out to be held.
            string parameters = GetParams(acctInfo);

            var lockTaken = false;
            try
            {
                // TryEnter with no timeout returns at once. If another migration or reissue holds
                // the lock, this attempt is dropped, with no retry scheduled and no diag record
                // written.
                lockTaken = Monitor.TryEnter(_lockObj);
                if (lockTaken)
                {
                    var client = new HttpClient("sydeTixConnect", _log);
                    string result, error, httpCode;
                    // A true return means the POST itself succeeded. The server's verdict is still
                    // inside result and is parsed by HandleResponse.
                    var isSuccess = client.PostData(_migrationApi, parameters, out httpCode, out error, out result, true);
                    if (isSuccess)
                        HandleResponse(result, httpCode, EnumRequestType.Migration);
                    else
                    {
                        _log.Error("Credentials migration failed...");
                        // A transport failure writes a diag record with an empty result code. It
                        // raises no progress event and leaves the retry state unchanged.
                        CreateAcaDiagRecord("", error, httpCode);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lockObj);
            }
        }

        /// <summary>
        /// Apart from HandleStartup reloading it, nothing here clears the in-memory value during a
        /// run. Once EmailSent is set, MigrateCredentials stays blocked for that instance.
        /// </summary>
        private bool IsACAInProgress()
        {
            // _acaProgress is loaded from the registry in HandleStartup and set when the server
            // replies EmailSent during a run.
            return _acaProgress == EnumACAProgress.EmailSent;
        }

        /// <summary>
        /// Fills a CredentialsMigrationRequest from the profile, the machine and the account,
        /// records the same values for diagnostics, and returns the JSON body.
        /// </summary>
        private string GetParams(AccountInfo acctInfo)
        {
            Profile profile = ConfigManager.ConfigManagerInstance.GetProfileProperties();

            string manufacturer;
            string model;
            WmiUtils.GetManufacturerDetails(out manufacturer, out model);

            CredentialsMigrationRequest migrationRequest = new CredentialsMigrationRequest();

            migrationRequest.username = NaiUtil.buildNAI(acctInfo);
            migrationRequest.password = acctInfo.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD].Value;
            migrationRequest.prodversion = WinProgram.ProductVersion;
            migrationRequest.profile = profile.ProfileID;
            migrationRequest.targetplatform = "Windows";
            migrationRequest.lang = CurrentUserUtils.GetUserLocale();
            migrationRequest.customer = profile.AccountID;
            migrationRequest.targetclass = "OPEN_MOBILE";
            migrationRequest.prodname = SharedRegkeyHelper.GetEntityName();
            migrationRequest.manufacturer = manufacturer;
            migrationRequest.model = model;
            migrationRequest.guid = MachineId.get();

            // The password is logged only as <Empty> or <Not empty>, never as its value.
            _log.Info("Migration request parameters: User = {0}, Password = {1}, ProdVersion = {2}, Customer = {3}, Profile = {4}, TargetPlatform = {5}, Lang = {6}, Manufacturer = {7}, Model = {8}, Guid = {9}",
                    migrationRequest.username,
                    string.IsNullOrEmpty(migrationRequest.password) ? "<Empty>" : "<Not empty>",
                    migrationRequest.prodversion,
                    migrationRequest.customer,
                    migrationRequest.profile,
                    migrationRequest.targetplatform,
                    migrationRequest.lang,
                    migrationRequest.manufacturer,
                    migrationRequest.model,
                    migrationRequest.guid);

            // The payload is reset before it is populated, so response fields from an earlier
            // request cannot carry over into this record.
            ResetAcaMigrationRecordPatload();

            // passwordpresent is stored as the text of a bool. A non-empty password becomes
            // "True", and an empty or null one becomes "False".
            PopulateDiagRequestParam(migrationRequest.customer, migrationRequest.guid, migrationRequest.lang, migrationRequest.manufacturer, migrationRequest.model,
                string.IsNullOrEmpty(migrationRequest.password)? false.ToString() : true.ToString(), migrationRequest.prodname, migrationRequest.prodversion,
                migrationRequest.profile, migrationRequest.targetclass, migrationRequest.targetplatform, migrationRequest.username,
                ref _acaDiagRecordPayload.acaMigrationRecord.acaRequestParams);

            return new JsonSerializer(_log).SerializeToJsonString(migrationRequest);
        }

        /// <summary>
        /// Copies each argument into the diag parameters and stamps them with the current UTC time.
        /// Email is written only when non-empty, so the default "" leaves emailaddress as the reset
        /// payload had it.
        /// </summary>
        private void PopulateDiagRequestParam(string customerId, string guid, string lang, string manufacturer, string model, 
            string passwordpresent, string prodname, string prodversion, string profile, string targetclass, string targetplatform,
            string username, ref AcaRequestParams diagRequestParams, string email = "")
        {
            diagRequestParams.customerid = customerId;
            diagRequestParams.guid = guid;
            diagRequestParams.lang = lang;
            diagRequestParams.manufacturer = manufacturer;
            diagRequestParams.model = model;
            diagRequestParams.passwordpresent = passwordpresent;
            diagRequestParams.productname = prodname;
            diagRequestParams.productversion = prodversion;
            diagRequestParams.profileid = profile;
            diagRequestParams.targetclass = targetclass;
            diagRequestParams.targetplatform = targetplatform;
            diagRequestParams.timeStamp = GetCurrentTimeStamp();
            diagRequestParams.username = username;
            if (!string.IsNullOrEmpty(email))
            {
                diagRequestParams.emailaddress = email;
            }
        }

        /// <summary>
        /// Completes the response half of the payload created by the last params builder and hands
        /// the whole record to AcaDiagRecordHelper. Every server reply reaches this method, and so
        /// does every failed POST.
        /// </summary>
        private void CreateAcaDiagRecord(string acaMigrationResponseCode, string error, string httpCode)
        {
            var migrationDiagResponse = _acaDiagRecordPayload.acaMigrationRecord.acaMigrationResponse;
            migrationDiagResponse.acaMigrationResponseCode = acaMigrationResponseCode;
            migrationDiagResponse.timeStamp = GetCurrentTimeStamp();
            migrationDiagResponse.httpResponseCode = httpCode;
            migrationDiagResponse.error = error;

            var acaDiagHelper = new AcaDiagRecordHelper();
            acaDiagHelper.CreateAcaMigrationDiagRecord(_acaDiagRecordPayload);
        }

        /// <summary>
        /// In a custom format string "Z" is not a specifier, so it is copied as a literal. "H"
        /// gives 24-hour time without padding; for example, 03:05:07.045 renders as "3:05:07:045
        /// Z". The "/" and ":" characters are replaced by the current culture's date and time
        /// separators.
        /// </summary>
        private string GetCurrentTimeStamp()
        {
            // Format yyyy/MM/dd H:mm:ss:fff Z (UTC)
            return DateTime.UtcNow.ToString("yyyy/MM/dd H:mm:ss:fff Z");
        }

        /// <summary>
        /// A diag record is written for every reply before any branching. A reply that does not
        /// deserialize, or that has an empty result, is recorded with an empty code and then
        /// ignored.
        /// </summary>
        private void HandleResponse(string response, string httpCode, EnumRequestType requestType)
        {
            var jsonSerializer = new JsonSerializer(_log);
            var migrationResponse = jsonSerializer.Deserialize(typeof(MigrationResponse), response) as MigrationResponse;
            CreateAcaDiagRecord(migrationResponse != null ? migrationResponse.result : string.Empty, "", httpCode);
            _log.Info("Result = {0}", migrationResponse != null ? migrationResponse.result : string.Empty);
            if (migrationResponse != null && !string.IsNullOrEmpty(migrationResponse.result))
            {
                switch (migrationResponse.result)
                {
                    // The server asks for nothing, so neither progress nor retry state changes.
                    case "NoAction":
                        break;

                    // The persisted progress and the retry count, stored time and timer are
                    // cleared whether or not SaveToACAAccount reported success.
                    case "Success":
                        HandleSuccessfulResponse(migrationResponse.credentials, requestType);
                        _registryUtil.ResetACAState();
                        _retryHelper.Reset();
                        break;

                    // The progress state is persisted and the event raised inside
                    // HandleEmailRequired. The reply to the user's address then arrives through
                    // OnEmailProvided.
                    case "EmailRequired":
                        HandleEmailRequired(migrationResponse.emaildetails);
                        break;

                    case "EmailSent":
                        // Persisted first, so a restart reloads EmailSent and keeps
                        // IsACAInProgress blocking new attempts.
                        _registryUtil.SaveACAProgressState(EnumACAProgress.EmailSent);
                        _acaProgress = EnumACAProgress.EmailSent;
                        HandleEmailSent();
                        break;

                    // A short wait is allowed up to three times, three minutes each. The fourth
                    // such reply stores the current time and starts the 24-hour wait. The count is
                    // cleared only by a Success reply.
                    case "AuthorizedRetryLater":
                        _retryHelper.AuthorizedRetryLater();
                        break;

                    // ServerError and ServiceNotEnabled are the only results that start the
                    // 24-hour retry wait, through HandleError.
                    case "ServerError":
                        HandleError(EnumACAProgress.ServerError);
                        break;

                    case "ServiceNotEnabled":
                        HandleError(EnumACAProgress.ServiceNotEnabled);
                        break;

                    case "InvalidEmail_CompanyNotFound":
                        HandleError(EnumACAProgress.InvalidEmail_CompanyNotFound);
                        break;

                    case "ValidEmail_FavoriteProfileNotFound":
                        HandleError(EnumACAProgress.FavouriteProfileNotFound);
                        break;

                    // The suspended state is written to the registry before HandleUserSuspended
                    // deletes the ACA credentials and resets the ACA state. The in-memory
                    // _acaProgress is not changed here.
                    case "Deactivate_UserSuspended":
                        _registryUtil.SaveACAProgressState(EnumACAProgress.Deactivate_UserSuspended);
                        HandleUserSuspended();
                        break;

                    default:
                        // Unknown result strings are reported as Error and start no retry
                        // wait.
                        HandleError(EnumACAProgress.Error);
                        break;
                }
            }
        }

        /// <summary>
        /// Only ServiceNotEnabled and ServerError record an attempt time and switch the retry state
        /// to Wait. Every progress value, including those two, is then forwarded to the callback.
        /// </summary>
        private void HandleError(EnumACAProgress progress)
        {
            switch (progress)
            {
                case EnumACAProgress.ServiceNotEnabled:
                case EnumACAProgress.ServerError:
                    _retryHelper.HandleError();
                    break;
            }
                

            SendAcaProgressEvent(new AcaProgressEventArg
            {
                ACAProgress = progress
            });
        }

        /// <summary>
        /// The ACA credentials are removed and the persisted progress is cleared before the event
        /// is raised. HandleError leaves the retry state alone for this value.
        /// </summary>
        private void HandleUserSuspended()
        {
            _log.Info("User is suspended...");
            MultiAccountMgr.Instance.DeleteACACredentials();
            _registryUtil.ResetACAState();
            HandleError(EnumACAProgress.Deactivate_UserSuspended);
        }

        /// <summary>
        /// Maps the server's credential fields onto account attributes and saves them as the ACA
        /// account.
        /// </summary>
        private void HandleSuccessfulResponse(AcaCredentials generatedCredentials, EnumRequestType requestType)
        {
            // An unknown credtype is saved as UNKNOWN rather than rejected.
            ENUMACACREDTYPE credentialsType = GetCredentialsType(generatedCredentials);

            var acctAttrs =new Dictionary<ENUMACCOUNTATTRIBUTE, string>();
            acctAttrs.Add(ENUMACCOUNTATTRIBUTE.ATTR_PREFIX, generatedCredentials.prefix);
            acctAttrs.Add(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, generatedCredentials.username);
            acctAttrs.Add(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, generatedCredentials.domain);
            acctAttrs.Add(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, generatedCredentials.password);
            acctAttrs.Add(ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE, credentialsType.ToString());
            acctAttrs.Add(ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL, generatedCredentials.activationemail);

            var saved = false;
            // A failed save is only logged. No event is raised, and the caller's reset of ACA and
            // retry state still follows.
            saved = MultiAccountMgr.Instance.SaveToACAAccount(acctAttrs);

            if (saved)
            {
                _log.Info("Successfully saved ACA credentials...");
                // A reissue saves without this event. AccountsUpdateEvent is dispatched for both
                // request types once the save succeeds.
                if (requestType == EnumRequestType.Migration)
                    SendAcaProgressEvent(new AcaProgressEventArg
                    {
                        ACAProgress = EnumACAProgress.AcaMigrated
                    });

                MobilityEngineEventDispatcher.DispatchEvent(new AccountsUpdateEvent());
            }
            else
                _log.Error("Failed to save ACA credentials...");
        }

        /// <summary>
        /// Runs from the one-shot retry timer after RetryStateMgr has set its state to Ready.
        /// MigrateCredentials still rechecks every gate, and the static lock keeps this attempt
        /// from overlapping another post.
        /// </summary>
        private void HandleTimeElapsed()
        {
            _log.Info("Time elapsed, retrying credential migration...");
            MigrateCredentials();
        }

        /// <summary>
        /// With details present, the progress state, address and domain list are persisted together
        /// with the current profile id. This lets GetEmailRequestParams read the profile back and
        /// lets HandleStartup re-raise the prompt after a restart. With null details the event
        /// carries no address or domains, and nothing is persisted.
        /// </summary>
        private void HandleEmailRequired(EmailDetails emailDetails)
        {
            _log.Info("Email address is required...");
            AcaProgressEventArg acaArg = new AcaProgressEventArg();
            if (emailDetails != null)
            {
                _registryUtil.SaveACAProgressState(EnumACAProgress.EmailRequired, emailDetails.email, emailDetails.domainlist);
                var profile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
                if (profile != null)
                {
                    _registryUtil.SaveProfileId(profile.ProfileID);
                }
                acaArg.Email = emailDetails.email;
                acaArg.DomainList = emailDetails.domainlist;
            }
            
            acaArg.ACAProgress = EnumACAProgress.EmailRequired;

            SendAcaProgressEvent(acaArg);
        }

        /// <summary>
        /// Posts to the migration URL without the static lock and without the prelogon, progress or
        /// retry checks. The reply is handled as a migration, so a Success raises AcaMigrated.
        /// </summary>
        internal void OnEmailProvided(string email)
        {
            if (string.IsNullOrEmpty(email))   // the user shouldn't have been able to get here...
            {
                _log.Error("Email id provided is empty, cannot proceed...");
                return;
            }

            _log.Info("Processing email provided " + email);

            var emailRequestParams = GetEmailRequestParams(email);
            var client = new HttpClient("sydeTixConnect", _log);
            string response, error, httpCode;
            // A transport failure raises Error through HandleError before the diag record is
            // written.
            var isSuccess = client.PostData(_migrationApi, emailRequestParams, out httpCode, out error, out response, true);
            if (isSuccess)
                HandleResponse(response, httpCode, EnumRequestType.Migration);
            else
            {
                // A failed email request raises Error so the UI can leave the prompt, and it
                // starts no retry wait.
                HandleError(EnumACAProgress.Error);
                CreateAcaDiagRecord("", error, httpCode);
                _log.Error("Email request failed...");
            }
        }

        private void ResetAcaMigrationRecordPatload()
        {
            _acaDiagRecordPayload = new AcaMigartionRecordPayload();
        }

        /// <summary>
        /// The profile id is read from the registry, where HandleEmailRequired saved it, and not
        /// from the live config. If no EmailRequired has been persisted, the value depends on
        /// whatever the registry holds.
        /// </summary>
        private string GetEmailRequestParams(string email)
        {
            string manufacturer;
            string model;
            WmiUtils.GetManufacturerDetails(out manufacturer, out model);

            EmailRequest emailRequest = new EmailRequest();
            emailRequest.emailaddress = email;
            emailRequest.lang = CurrentUserUtils.GetUserLocale();
            emailRequest.targetplatform = "Windows";
            emailRequest.targetclass = "OPEN_MOBILE";
            emailRequest.prodname = SharedRegkeyHelper.GetEntityName();
            emailRequest.prodversion = WinProgram.ProductVersion;
            emailRequest.manufacturer = manufacturer;
            emailRequest.model = model;
            emailRequest.guid = MachineId.get();
            emailRequest.profile = _registryUtil.GetCurrentProfileId();

            _log.Info("Migration request parameters: Email = {0}, ProdVersion = {1}, TargetPlatform = {2}, Lang = {3}, Manufacturer = {4}, Model = {5}, Guid = {6}, Profile = {7}",
                    emailRequest.emailaddress,
                    emailRequest.prodversion,
                    emailRequest.targetplatform,
                    emailRequest.lang,
                    emailRequest.manufacturer,
                    emailRequest.model,
                    emailRequest.guid,
                    emailRequest.profile);
            ResetAcaMigrationRecordPatload();
            // Customer, profile and username are recorded as empty strings, and passwordpresent is
            // always "False", because an email request sends no account credentials.
            PopulateDiagRequestParam("", emailRequest.guid, emailRequest.lang, emailRequest.manufacturer, emailRequest.model,
                false.ToString(), emailRequest.prodname, emailRequest.prodversion, "", emailRequest.targetclass,
                emailRequest.targetplatform, "", ref _acaDiagRecordPayload.acaMigrationRecord.acaRequestParams,
                emailRequest.emailaddress);
            return new JsonSerializer(_log).SerializeToJsonString(emailRequest);
        }

        private void HandleEmailSent()
        {
            _log.Info("Activation email sent...");
            SendAcaProgressEvent(new AcaProgressEventArg
            {
                ACAProgress = EnumACAProgress.EmailSent
            });
        }

        /// <summary>
        /// The match is exact and case-sensitive. "ACAMigrated" maps to ACAMIGRATED, while
        /// "acamigrated" or a null credtype falls to UNKNOWN.
        /// </summary>
        private static ENUMACACREDTYPE GetCredentialsType(AcaCredentials generatedCredentials)
        {
            switch (generatedCredentials.credtype)
            {
                case "ACAMigrated":
                    return ENUMACACREDTYPE.ACAMIGRATED;
                case "AutoAssigned":
                    return ENUMACACREDTYPE.AUTOASSIGNED;
                default:
                    return ENUMACACREDTYPE.UNKNOWN;
            }
        }

        private bool IsCredentialsMigrationRequired()
        {
            bool migrationRequired = MultiAccountMgr.Instance.IsCredentialsMigrationRequired();
            if (migrationRequired)
            {
                _log.Info("Credentials need to be migrated to ACA...");
            }

            return migrationRequired;
        }

        /// <summary>
        /// The retry state is reloaded from the registry first. A pending short wait becomes Ready
        /// when no attempt time is stored, or becomes Wait when a stored time is less than 24 hours
        /// old. Missing ACA credentials then take the reissue path, which skips the retry gate.
        /// </summary>
        internal void HandleConnectedEvent()
        {
            _retryHelper.HandleConnectedEvent();
            if (MultiAccountMgr.Instance.IsACACredentialsMissing())
            {
                // reissue credentials
                ReissueACACredentials();
            }
            else
            {
                MigrateCredentials();
            }
        }

        /// <summary>
        /// The only gate is prelogon. Unlike MigrateCredentials, it does not check whether
        /// migration is required, whether an email is outstanding, or whether a retry wait is
        /// pending.
        /// </summary>
        private void ReissueACACredentials()
        {
            bool isPreLogon = string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername());
            if (isPreLogon)
            {
                _log.Info("Skipping credentials migration as we are in Prelogon mode...");
                return;
            }
            _log.Info("Initiating reissue of ACA credentials as some credentials were found invalid...");
            // The ACA account is looked up by name, so the request carries the ACA account's own
            // NAI and password.
            string acaAccountName = MultiAccountMgr.Instance.GetACAAccountName();
            var acctInfo = new AccountInfo();
            MultiAccountMgr.Instance.GetAccount(acaAccountName, ref acctInfo);
            string parameters = GetCredentialsReissueParams(acctInfo);

            var lockTaken = false;
            try
            {
                lockTaken = Monitor.TryEnter(_lockObj);
                if (lockTaken)
                {
                    var client = new HttpClient("sydeTixConnect", _log);
                    string result, error, httpCode;
                    // The reply goes through the same HandleResponse as migration. A Success saves
                    // the credentials but raises no AcaMigrated progress event.
                    var isSuccess = client.PostData(_credentialsReissueApi, parameters, out httpCode, out error, out result, true);
                    if (isSuccess)
                        HandleResponse(result, httpCode, EnumRequestType.Reissue);
                    else
                    {
                        CreateAcaDiagRecord("", error, httpCode);
                        _log.Error("Credentials reissue failed...");
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lockObj);
            }
        }

        /// <summary>
        /// Builds the same request type as migration but adds the activation email. A missing
        /// password or email attribute is sent as an empty string instead of throwing.
        /// </summary>
        private string GetCredentialsReissueParams(AccountInfo acctInfo)
        {

            Profile profile = ConfigManager.ConfigManagerInstance.GetProfileProperties();

            string manufacturer;
            string model;
            WmiUtils.GetManufacturerDetails(out manufacturer, out model);

            CredentialsMigrationRequest reissueRequest = new CredentialsMigrationRequest();

            if(acctInfo != null)
            {
                reissueRequest.username = NaiUtil.buildNAI(acctInfo);
                reissueRequest.password = acctInfo.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD) ? acctInfo.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD].Value : string.Empty;
                reissueRequest.emailaddress = acctInfo.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL) ? acctInfo.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL].Value : string.Empty;
            }
            
            reissueRequest.prodversion = WinProgram.ProductVersion;
            reissueRequest.profile = profile.ProfileID;
            reissueRequest.targetplatform = "Windows";
            reissueRequest.lang = CurrentUserUtils.GetUserLocale();
            reissueRequest.customer = profile.AccountID;
            reissueRequest.targetclass = "OPEN_MOBILE";
            reissueRequest.prodname = SharedRegkeyHelper.GetEntityName();
            reissueRequest.manufacturer = manufacturer;
            reissueRequest.model = model;
            reissueRequest.guid = MachineId.get();

            _log.Info("Migration request parameters: User = {0}, Password = {1}, ProdVersion = {2}, Customer = {3}, Profile = {4}, TargetPlatform = {5}, Lang = {6}, Manufacturer = {7}, Model = {8}, Guid = {9}",
                    reissueRequest.username,
                    string.IsNullOrEmpty(reissueRequest.password) ? "<Empty>" : "<Not empty>",
                    reissueRequest.prodversion,
                    reissueRequest.customer,
                    reissueRequest.profile,
                    reissueRequest.targetplatform,
                    reissueRequest.lang,
                    reissueRequest.manufacturer,
                    reissueRequest.model,
                    reissueRequest.guid);

            ResetAcaMigrationRecordPatload();
            // Unlike the migration record, this diag record includes the activation email, when
            // present, through the optional parameter.
            PopulateDiagRequestParam(reissueRequest.customer, reissueRequest.guid, reissueRequest.lang, reissueRequest.manufacturer, reissueRequest.model,
                string.IsNullOrEmpty(reissueRequest.password) ? false.ToString() : true.ToString(), reissueRequest.prodname, reissueRequest.prodversion,
                reissueRequest.profile, reissueRequest.targetclass, reissueRequest.targetplatform, reissueRequest.username,
                ref _acaDiagRecordPayload.acaMigrationRecord.acaRequestParams, reissueRequest.emailaddress);

            return new JsonSerializer(_log).SerializeToJsonString(reissueRequest);
        }

        /// <summary>
        /// Once ACA profile update event is received FE, ACA manager starts ACA 
        /// migration
        /// </summary>
        internal void HandleProfileUpdatedEvent()
        {
            // The update always goes through the full set of gates in MigrateCredentials, so it
            // can still be skipped by prelogon, an outstanding email or a retry wait.
            MigrateCredentials();
        }

        internal void HandleDisconnectedEvent()
        {
            // Only a pending short wait is affected. It becomes the 24-hour wait with the current
            // time stored, and every other state is left as it is.
            _retryHelper.HandleDisconnected();
        }

        /// <summary>
        /// For restarting of service
        /// </summary>
        internal void HandleStartup()
        {
            // set default value to progress
            _acaProgress = EnumACAProgress.Undefined;
            // True means the product is deactivated, and the concrete state is returned through
            // the out parameter.
            bool isActivationStateInvalid = ActivePath.IsDeactivated(out _activationState);
            if (isActivationStateInvalid)
            {
                // Any deactivated state other than AcaDeactivated leaves progress at Undefined and
                // raises no event.
                if (_activationState != EnumActivationState.AcaDeactivated)
                    return;

                //Starting with deactivated state and attempt state 0 should show 
                //deactivate success message if started deactivation from advance 
                //status window
                SendAcaProgressEvent(new AcaProgressEventArg
                {
                    ACAProgress = EnumACAProgress.ACADeactivated
                });
                // Set to ACADeactivated after the event is raised, so an event handler that reads
                // progress state sees the previous value.
                _acaProgress = EnumACAProgress.ACADeactivated;
            }
            else
            {
                string email;
                string[] domainList;
                // Reads the persisted progress along with the stored address and domain list. Only
                // EmailRequired is re-raised. A persisted EmailSent just sets _acaProgress, which
                // keeps MigrateCredentials blocked.
                _registryUtil.GetACAProgressState(out _acaProgress, out email, out domainList);
                if (_acaProgress == EnumACAProgress.EmailRequired)
                {
                    SendAcaProgressEvent(new AcaProgressEventArg
                    {
                        ACAProgress = EnumACAProgress.EmailRequired,
                        Email = email,
                        DomainList = domainList
                    });
                };
            }

        }

        /// <summary>
        /// With a null callback, progress events are dropped without notice. Otherwise the handler
        /// runs synchronously on the caller's thread, which may be the retry timer's thread.
        /// </summary>
        private void SendAcaProgressEvent(AcaProgressEventArg acaProgressEventArg)
        {
            if (_callback != null)
                _callback.OnAcaProgressEvent(acaProgressEventArg);
        }

        /// <summary>
        /// Disposes the retry timer through the helper and drops the helper. The null check lets
        /// this run more than once.
        /// </summary>
        internal void Unintialize()
        {
            if (_retryHelper != null)
            {
                _retryHelper.Uninitialize();
                _retryHelper = null;
            }
        }
    }
}
