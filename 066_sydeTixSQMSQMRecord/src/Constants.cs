namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// SQM Error Codes Returned
    /// </summary>
    public enum SQM_ERR_CODE
    {
        /// <summary>
        /// ERR_SUCCESS is pinned to 0. The other codes follow in declaration order, so inserting a
        /// member shifts every value after it.
        /// </summary>
        ERR_SUCCESS = 0,
        ERR_FAIL,
        ERR_FAIL_DATA_COLLECTOR_NOT_INITIALIZED,
        ERR_FAIL_INVALID_INPUT_PARAMS,
        ERR_FAIL_MANDATORY_PARAMS_NOT_AVAILABLE,
        ERR_DUPLICATE_RECORD,
    }

    /// <summary>
    /// Various SQM Record Types
    /// </summary>
    public enum EnumSQMRecordType
    {
        /// <summary>
        /// UNKNOWN = 0 is also the value of any field of this enum that was never assigned.
        /// </summary>
        UNKNOWN = 0,
        USAGE = 1,
        USERACCEPTANCE = 2,
        CONNECTION = 3,
        DEVICE = 4,
        CLIENT = 5,
        APPLICATION = 6
    }

    /// <summary>
    /// SQM Media Types
    /// </summary>
    public enum SQMMediaType
    {
        UNKNOWN = 0,
        WIFI = 1,
        ETHERNET = 2,
        MOBILEDATA = 3,
        DIAL = 4,
        DSL = 5
    }

    /// <summary>
    /// SQM Application Types
    /// </summary>
    public enum SQMApplicationType
    {
        UNKNOWN = 0,
        VPN = 1,
        ROP = 2
    }

    /// <summary>
    /// Filter Types Possible
    /// </summary>
    public enum DataFilterType
    {
        UNKNOWN = 0,
        REPLACE = 1,
        DISCARD = 2
    }

    /// <summary>
    /// Data Visibility Types Possible
    /// </summary>
    public enum DataVisibilityType
    {
        /// <summary>
        /// Visibility sets the prefix in the record XML: ENCRYPTED writes "[E]", HASHED writes
        /// "[H]", and PLAIN and UNKNOWN write none.
        /// </summary>
        UNKNOWN = 0,
        ENCRYPTED = 1,
        HASHED = 2,
        PLAIN = 3
    }

    /// <summary>
    /// Data Source Types Possible
    /// When a Filter has a REPLACE action, this setting determines how the filter should calculate the new data
    /// STATIC: Use a static value to replace the data
    /// OM:     Use a Value in the OM to replace the data
    /// SUBSTITUTE: Use a regex replace to on the original data to construct the replaced value. (Similar to Regex.Replace)
    /// </summary>
    public enum DataSourceType
    {
        UNKNOWN = 0,
        STATIC = 1,
        OM = 2,
        SUBSTITUTE = 3
    }

    /// <summary>
    /// Criteria Type; Connection Mode for the record
    /// </summary>
    public enum ConditionConnectionType
    {
        UNKNOWN = 0,
        INHERITED = 1,
        CLIENTINITIATED = 2
    }

    /// <summary>
    /// Critertia Type; Provisoping mode for the record
    /// </summary>
    public enum ConditionProvisionerType
    {
        UNKNOWN = 0,
        PROVISIONED = 1,
        PERSONAL = 2
    }

    /// <summary>
    /// Constants related to end users
    /// </summary>
    public static class FilterConsts
    {
        /// <summary>
        /// File Name to save Filters to and load from
        /// </summary>
        public const string SQM_FILTERFILE_NAME = @"SQMFilters.xml";

        /// <summary>
        /// MEDIA TYPES
        /// </summary>
        public const string MEDIA_TYPE_WIFI = "wifi";
        /// <summary>
        /// SQMUtils compares these strings against lowercased user input, so they must stay
        /// lowercase to match.
        /// </summary>
        public const string MEDIA_TYPE_ETHERNET = "ethernet";
        public const string MEDIA_TYPE_MOBILEDATA = "mobiledata";
        public const string MEDIA_TYPE_DIAL = "dial";
        public const string MEDIA_TYPE_DSL = "dsl";

        /// <summary>
        /// APPLICATION TYPES
        /// </summary>
        public const string APP_TYPE_VPN = "vpn";
        public const string APP_TYPE_ROP = "rop";

        /// <summary>
        /// FILTER TYPES
        /// </summary>
        public const string FILTER_TYPE_REPLACE = "replace";
        public const string FILTER_TYPE_DISCARD = "discard";

        /// <summary>
        /// VISIBILITY TYPES
        /// </summary>
        public const string VISIBILITY_TYPE_PLAIN = "plain";
        public const string VISIBILITY_TYPE_ENCRYPTED = "encrypted";
        public const string VISIBILITY_TYPE_HASHED = "hashed";

        /// <summary>
        /// Data Replacement Types
        /// </summary>
        public const string DATA_SOURCE_TYPE_STATIC = "static";
        public const string DATA_SOURCE_TYPE_OM = "om";
        public const string DATA_SOURCE_TYPE_SQMELEMENT = "sqmelement";

        /// <summary>
        /// Condition Critertia - BroadPass Connection Type
        /// </summary>
        public const string CONNECTION_CRITERIA_INHERITED = "inherited";
        public const string CONNECTION_CRITERIA_CLIENT_INITIATED = "clientinitiated";

        /// <summary>
        /// Condition Criteria - BroadPass Provisioner - Personal / Provisioned
        /// </summary>
        public const string PROVISONER_CRITERIA_PROVISIONED = "provisioned";
        public const string PROVISONER_CRITERIA_PERSONAL = "personal";
        /// <summary>
        /// Spelled "unknown", unlike the other provisioner strings, which name a mode.
        /// </summary>
        public const string PROVISONER_CRITERIA_UNKNOWN = "unknown";

        /// <summary>
        /// Record type names are matched against recordType.ToLower() in
        /// SQMUtils.GetRecordTypeRootElementAndSubtype.
        /// </summary>
        public const string RECORD_TYPE_CLIENT = "client";
        public const string RECORD_TYPE_APPLICATION = "application";
        public const string RECORD_TYPE_CONNECTION = "connection";
        public const string RECORD_TYPE_DEVICE = "device";
        public const string RECORD_TYPE_USAGE = "usage";
        public const string RECORD_TYPE_USERACCEPTANCE = "useracceptance";

        /// <summary>
        /// Record Filter Root Elements
        /// </summary>
        public const string CLIENT_RECORD_ROOT = "client";
        /// <summary>
        /// A root element need not equal its record type name: application maps to "sqmlist" and
        /// device maps to "devicelist".
        /// </summary>
        public const string APPLICATION_RECORD_ROOT = "sqmlist";
        public const string CONNECTION_RECORD_ROOT = "connection";
        public const string DEVICE_RECORD_ROOT = "devicelist";
        public const string USAGE_RECORD_ROOT = "usage";
        public const string USERACCPTANCE_RECORD_ROOT = "useracceptance";

        /// <summary>
        /// Record Filter Sub Elements
        /// </summary>
        public const string CONNECTIONRECORD_WIFI = "wifi";
        public const string CONNECTIONRECORD_ETHERNET = "ethernet";
        /// <summary>
        /// The input media type is "mobiledata", but the connection sub element is "mobile".
        /// </summary>
        public const string CONNECTIONRECORD_MOBILEDATA = "mobile";
        public const string CONNECTIONRECORD_DSL = "dsl";
        public const string CONNECTIONRECORD_DIAL = "dial";

        /// <summary>
        /// Device Media Types
        /// </summary>
        public const string DEVICE_WIFI = "wifidevice";
        /// <summary>
        /// Each device sub element is the media name followed by "device", except mobile data,
        /// which uses "mobiledevice".
        /// </summary>
        public const string DEVICE_ETHERNET = "ethernetdevice";
        public const string DEVICE_MOBILEDATA= "mobiledevice";
        public const string DEVICE_DIAL = "dialdevice";
        public const string DEVICE_DSL = "dsldevice";

        /// <summary>
        /// Application Media Types
        /// </summary>
        public const string APPLICATION_VPN = "vpn";
        /// <summary>
        /// These equal the APP_TYPE values, so each application type maps to itself.
        /// </summary>
        public const string APPLICATION_ROP = "rop";
    }
}
