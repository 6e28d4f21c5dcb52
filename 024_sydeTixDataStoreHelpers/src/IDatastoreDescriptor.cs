using System;
using sydeTix.Logger;
using System.Runtime.Serialization;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// The EnumMember values fix the serialized names independently of the member names.
    /// </summary>
    public enum accessType
    {
        [EnumMember(Value = "Undefined")]
        Undefined = 0,
        [EnumMember(Value = "ReadOnly")]
        ReadOnly,
        [EnumMember(Value = "ReadWrite")]
        ReadWrite,
    }

    /// <summary>
    /// The serialized names differ from some member names, for example Map_Memory is written as
    /// "Memory", so renaming a member does not change stored data.
    /// </summary>
    public enum storageType
    {
        [EnumMember(Value = "Undefined")]
        Undefined = 0,
        [EnumMember(Value = "Memory")]
        Map_Memory,
        [EnumMember(Value = "XML")]
        XML,
        [EnumMember(Value = "RelationalDB")]
        RelationalDB_SQLite,	
        [EnumMember(Value = "ClientPreferenceStore")]
        ClientPreferenceStore,	
    }

    /// <summary>
    /// Describes a store's name, medium, access and resource.
    /// </summary>
    public interface IDatastoreDescriptor 
    {
        #region Methods
        #endregion

        #region Properties
        /// <summary>
        /// Name of the DataStore.
        /// </summary>
        string StoreName { get; set; }

        /// <summary>
        /// Storage could be of differnt types like XML based, LocalRelationalDB(EDB)
        /// </summary>
        storageType StorageMedia { get; set; }

        /// <summary>
        /// Share access types. Read-only/Read-Write.
        /// Ideally this should map to security ACLs of underlying store but can be 
        /// provided to clients
        /// </summary>
        accessType AllowedAccess { get; set; }

        /// <summary>
        /// Store specific pointer like XPath, or table name.  It uniquely identifies logical block of store
        /// (like configuration).  If it does not apply to the store than left as NULL
        /// </summary>
        string PhysicalResource { get; set; }
        #endregion
    }
}
