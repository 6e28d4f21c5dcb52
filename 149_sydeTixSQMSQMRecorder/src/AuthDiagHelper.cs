/*
 * Records an FH authentication diagnostic. CreateDiagRecord accepts only AuthenticationMethod.FH
 * and pulls the "payload" object and the "extAttr3" SQM code from the caller's dictionary.
 * PrepareFHDiagRecord serializes the payload to JSON, and CreateFHDiagRecord receives both values.
 * That method gets a "Diag"/"fhis" record from the shared SQMDataCollector and fills in client ID,
 * session ID, SQM code and profile. It stores the JSON under the "fhis" attribute and writes the
 * record. Every failure ends as a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.ConfigMgr;
using System.Security;
using sydeTix.SensitiveDataStore;
using sydeTix.SQM.SQMRecord;
using sydeTix.SQM.DataCollector;

namespace sydeTix.SQM.SQMRecorder
{
    public class AuthDiagHelper : SQMAbstractHelper
    {
        #region Private fields

        /// <summary>
        /// Static, so all instances share one logger created with the "AUDIAG: " argument.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("AUDIAG: ", true);

        /*SQM constants*/
        //define a constant for sqmrecord class
        private const string SqmRecordClass = "Diag";
        private const string SqmSubClass = "fhis";

        #endregion Private fields
        #region Auth Diag methods
        /// <summary>                                                       
        /// API to create an FH authentication DiagRecord
        /// </summary>
        /// <param name="authMethod">Authentication method of the diag record</param>
        /// <param name="diagRecord">Diag values, holding the payload and the SQM code</param>
        public bool CreateDiagRecord(AuthenticationMethod authMethod, Dictionary<string, object> diagRecord)
        {
            bool result = false;
            try
            {
                // Any other authentication method skips all work and returns false.
                if (authMethod == AuthenticationMethod.FH)
                {
                    var diagDetails = PrepareFHDiagRecord(diagRecord);
                    _log.Verbose(diagDetails);
                    object sqmCode = "";
                    // TryGetValue overwrites sqmCode, so a missing "extAttr3" key leaves it null
                    // and ToString throws; the catch below then returns false.
                    diagRecord.TryGetValue("extAttr3", out sqmCode);

                    result = CreateFHDiagRecord(diagDetails, sqmCode.ToString());
                }
                

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Method to create the SQM diag record for FH authentication
        /// </summary>
        /// <param name="diagDetails">Serialized diag details</param>
        /// <param name="sqmCode">SQM code of the record</param>
        /// <returns></returns>
        private bool CreateFHDiagRecord(string diagDetails, string sqmCode)
        {
            try
            {
                //Create a FHDiag DiagRecord from SQMDataCollector
                ISQMRecord record = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);

                if (record != null)
                {
                    string clientID = USID.Instance.GetDialerId();
                    if (clientID == USID.DEFAULT_ID)
                    {
                        clientID = GetInstallID();
                    }
                    // Unlike GetProfileIDVersion in the base class, this formats whenever a
                    // profile exists, so an empty ID or version still yields text such as ".V" or
                    // "123.V".
                    Profile dProfile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
                    string prof = "";
                    if (dProfile != null)
                    {
                        prof = string.Format("{0}.V{1}", dProfile.ProfileID, dProfile.Version);
                    }
                    // The attribute layout differs from the ACA helper: here extAttr1 is the
                    // escaped client ID, extAttr2 the session, extAttr3 the SQM code and extAttr4
                    // the profile.
                    record.SetAttribute("extAttr1", SecurityElement.Escape(clientID));

                    string sessionid = USID.Instance.GetCurrentSessionID();
                    record.SetAttribute("extAttr2", sessionid);
                    record.SetAttribute("extAttr3", sqmCode);
                    record.SetAttribute("extAttr4", prof);

                    record.SetAttribute(SqmSubClass, diagDetails);

                    SQMDataCollector.Instance.WriteSQMRecord(record);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception er)
            {
                _log.Info("Exception while creating record :{0}", er);
                return false;
            }
        }

        private string PrepareFHDiagRecord(Dictionary<string, object> diagRecords)
        {
            sydeTix.EngineDefinitions.FHISDiagRecord dr = null;
            if (diagRecords != null)
            {
                // The indexer throws when the dictionary has no "payload" key, which
                // CreateDiagRecord catches; a value of any other type becomes null here.
                dr = diagRecords["payload"] as sydeTix.EngineDefinitions.FHISDiagRecord;
            }
            // A null dictionary or a payload of another type is replaced by an empty
            // FHISDiagRecord, so serialization still has an object to work on.
            if(dr == null)
            {
                dr = new sydeTix.EngineDefinitions.FHISDiagRecord();
            }
            sydeTix.galroLor.JsonSerializer jsonSerializer = new sydeTix.galroLor.JsonSerializer(_log);
            return jsonSerializer.SerializeToJsonString(dr);
        }
        #endregion Auth Diag methods
    }
}
