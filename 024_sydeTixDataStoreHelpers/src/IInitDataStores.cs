using System;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Store setup and teardown for the client; each Initialize call is paired with its
    /// UnInitialize call.
    /// </summary>
    public interface IInitDataStores
    {
        #region Methods
        #region AllStores
        /// <summary>
        /// Initialize all the datastores present in the original location(Roaming) or local (Local).
        /// It assumes that xmlstorepath , programfiles path , fullpathofappname ..these variables are set properly before calling this function
        /// these variable have been moved from sydeTix.Info class to EngineHelper to avoid loading unecessary class inside
        /// eiglib.So before you call this make sure that you set these variables through config class or static methods
        /// 
        /// </summary>
        /// <returns></returns>
        bool InitializeAllStores(String appPath, String configPath, String currentUserAppDataPath);

        /// <summary>
        /// UnInitialize all the datastores present in the original location(Roaming) or local (Local)
        /// </summary>
        /// <returns></returns>
        bool UnInitializeAllStores();
        #endregion

        #region Database Store
        /// <summary>
        /// Initialize the Database datastore present in 
        /// original location (Roaming) your local location (Local). 
        /// </summary>
        /// <returns></returns>
        bool InitializeDatabaseStore(String appPath, String profilePath);

        /// <summary>
        /// UnInitialize the Datastores which is used.
        /// </summary>
        /// <returns></returns>
        bool UnInitializeDatabaseStore();
        #endregion

        #region Profile Store
        /// <summary>
        /// Initialize the Profile datastore present in original location(Roaming) your local location (Local).
        /// </summary>
        /// <returns></returns>
        bool InitializeProfileStore(String configPath);

        /// <summary>
        /// UnInitialize the Profile datastore present in original location(Roaming) your local location (Local).
        /// </summary>
        /// <returns></returns>
        bool UnInitializeProfileStore();
        #endregion

        #region User Preferences Store
        /// <summary>
        /// Initialize the User Preferences datastore present in original location(Roaming) your local location (Local).
        /// </summary>
        /// <returns></returns>
        bool InitializeUserPrefStore(String appPath);

        /// <summary>
        /// UnInitialize the User Preferences datastore present in original location(Roaming) your local location (Local).
        /// </summary>
        /// <returns></returns>
        bool UnInitializeUserPrefStore();
        #endregion

        #region Engine Store
        /// <summary>
        /// Initialize the Engine datastore present in original location(Roaming) your local location (Local)
        /// </summary>
        /// <returns></returns>
        bool InitializeEngineStore(String configPath);

        /// <summary>
        /// UnInitialize the Engine datastore present in original location(Roaming) your local location (Local).
        /// </summary>
        /// <returns></returns>
        bool UnInitializeEngineStore();
        #endregion

        #region Engine Map Store
        /// <summary>
        /// Initialize the EngineMap datastore present in original location(Roaming) your local location (Local)
        /// </summary>
        /// <returns></returns>
        bool InitializeEngineMapStore(String appPath);

        /// <summary>
        /// UnInitialize the EngineMap datastore present in original location(Roaming) your local location (Local).
        /// </summary>
        /// <returns></returns>
        bool UnInitializeEngineMapStore();
        #endregion

				#region FH Database Store
				/// <summary>
				/// Initialize the Database datastore present in 
				/// original location (Roaming) your local location (Local). 
				/// </summary>
				/// <returns></returns>
				bool InitializeFHDatabaseStore(String appPath, String profilePath);

				/// <summary>
				/// UnInitialize the Datastores which is used.
				/// </summary>
				/// <returns></returns>
				bool UnInitializeFHDatabaseStore();
				#endregion

        #endregion
    }
}
