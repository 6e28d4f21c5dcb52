/*
 * Defines the data contracts for the ACA migration diagnostic payload that AcaDiagRecordHelper
 * serializes to JSON. A wrapper holds one AcaMigrationRecord, which holds the request parameters
 * and the migration response, all as strings. EmitDefaultValue=false on every member asks a
 * data-contract serializer to leave out members still at their null default.
 */
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.ConfigMgr;
using System.Security;
using sydeTix.SensitiveDataStore;
using System.Runtime.Serialization;

namespace sydeTix.SQM.DiagRecorder
{
    [DataContract]
    public class AcaMigartionRecordPayload
    {
        /// <summary>
        /// The constructor creates the nested record, so a new payload always has one to fill.
        /// </summary>
        public AcaMigartionRecordPayload()
        {
            this.acaMigrationRecord = new AcaMigrationRecord();
        }

        [DataMember(EmitDefaultValue = false, Name = "acaMigrationRecord")]
        public AcaMigrationRecord acaMigrationRecord {get; set;}
    }

    //Aca : Aca Migartion record, Separate record, not FHRecord
    [DataContract]
    public class AcaMigrationRecord
    {
        /// <summary>
        /// Both nested objects are created up front, so callers can set fields such as
        /// acaRequestParams.lang without null checks.
        /// </summary>
        public AcaMigrationRecord()
        {
            this.acaMigrationResponse = new AcaMigrationResponse();
            this.acaRequestParams = new AcaRequestParams();
        }
        /// <summary>
        /// These two are public fields, not properties, but they are serialized the same way
        /// because they carry DataMember.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "acaRequestParams")]
        public AcaRequestParams acaRequestParams;
        [DataMember(EmitDefaultValue = false, Name = "acaMigrationResponse")]
        public AcaMigrationResponse acaMigrationResponse;
    }

    [DataContract]
    public class AcaMigrationResponse
    {
        /// <summary>
        /// Members without an explicit Name serialize under their property name, such as
        /// "httpResponseCode".
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string httpResponseCode{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string error{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string acaMigrationResponseCode{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string timeStamp{get;set;}
    }

    [DataContract]
    public class AcaRequestParams
    {
        /// <summary>
        /// Every value is a string, including flags such as passwordpresent and the timeStamp, so
        /// the caller decides their text form.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string lang{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string targetplatform{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string targetclass{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string productname{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string productversion{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string guid{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string manufacturer{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string model{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string username{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string passwordpresent{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string profileid{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string customerid{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string timeStamp{get;set;}
        [DataMember(EmitDefaultValue=false)]
        public string emailaddress{get;set;}
    }
}
