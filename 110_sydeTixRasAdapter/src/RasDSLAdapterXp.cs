/*
 * Provides the XP DSL adapter on top of the base RAS adapter. It keeps one fixed entry in the
 * default phonebook, creating it when missing. It dials that entry with the service name as the
 * phone number and the caller's credentials. IsConnected also adopts an already active connection
 * of the same entry name, which makes the base class post connected events for it. PPPExtensions
 * and SWCompression read their values from the stored entry's options.
 */
using System;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.RasAdapter.Interop;
using sydeTix.RasAdapter.RasDef;
using sydeTix.RasAdapter.RasFactory;

namespace sydeTix.RasAdapter
{	
    /// <summary>
    /// Implemenation of RasDSL Adapter functionality
    /// </summary>
    internal class RasDSLAdapterXp : AbsRasAdapter
    {
        public RasDSLAdapterXp(GenericDeviceInfo deviceinfo, DSLNetwork dslNetwork) : base (deviceinfo, dslNetwork)
        {
            EntryName = "sydeTixDSLConnection";
            // Setting false here only stores the flag, so construction posts no events.
            InheritDSLConnection = false;
        }
        
        #region IRasAdapter overrides


        /// <summary>
        /// First tries the current handle. If that finds no connection, it fills in the default
        /// phonebook path if needed and looks the entry up by name. It returns true only when the
        /// found connection's status is Connected, and false on any exception.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                try
                {
                    RasConnection conn = RasConnection.GetActiveConnectionByHandle(_handle);
                    if (conn == null)
                    {
                        if (string.IsNullOrEmpty(PhoneBookPath))
                        {
                            RasPhoneBook phonebook = new RasPhoneBook();
                            phonebook.Open();
                            PhoneBookPath = phonebook.Path;
                        }
                        if (! string.IsNullOrEmpty (EntryName) && ( ! string.IsNullOrEmpty(PhoneBookPath)))
                        {
                            conn = RasConnection.GetActiveConnectionByName(EntryName, PhoneBookPath);
                        }

                        if (conn != null)
                        {
                            _handle = conn.Handle;

                            // An active connection found by name is adopted once. Its handle is
                            // taken over, and setting the flag runs Watcher_Connected, posting
                            // connected events and blocking about 2.5 s unless a dial is in
                            // progress.
                            if (!InheritDSLConnection)
                            {
                                InheritDSLConnection = true;
                            }
                        }
                    }
                    if (conn != null)
                    {
                        RasConnectionStatus state = conn.GetConnectionStatus();
                        return (state.ConnectionState == RasConnectionState.Connected);
                    }
                }
                catch (Exception ex)
                {
                    _log.Info (ex);
                    return false;
                }
                return false;
            }
        }
        #endregion
        
        #region AbsRasAdapter overrides

        /// <summary>
        /// Opens the default phonebook and adds the factory-built entry only when no entry of that
        /// name exists; an existing entry is left as it is. Storing the path is required, because
        /// InternalDial refuses to dial without it.
        /// </summary>
        protected override bool CreateRasEntry()
        {
            try
            {
                RasPhoneBook phoneBook = new RasPhoneBook();
                phoneBook.Open();
                IRasPhoneBookEntryFactory factory = new RasPhoneBookEntryFactory();

                RASDeviceInfo rasDevInfo = DeviceInfo as RASDeviceInfo;

                RasDevice rasDevice = null;

                if (null != rasDevInfo)
                {
                    rasDevice = rasDevInfo.RASDevice;
                }

                RasEntry entry = factory.CreateRasPhoneBookEntry(EntryName, ServiceName, rasDevice) as RasEntry;

                if (!phoneBook.Entries.Contains(EntryName))
                {
                    phoneBook.Entries.Add(entry);
                }
                PhoneBookPath = phoneBook.Path;
            }
            catch (Exception ex)
            {
                _log.Info (ex);
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty entry name, service name or phonebook path, or a dial already in progress,
        /// returns an invalid handle without changing _handle.
        /// </summary>
        protected override RasHandle InternalDial(IRasConnectParam credentials, bool asynchronous)
        {
            RasHandle handle = RasStructCommon.INVALID_HANDLE_VALUE;

            if (string.IsNullOrEmpty(EntryName))
            {
                _log.Error("EntryName", "cannot be null or empty");
                return handle;
            }

            if (string.IsNullOrEmpty(ServiceName))
            {
                _log.Error("Service Name ", "cannot be null or empty");
                return handle;
            }

            if (string.IsNullOrEmpty(PhoneBookPath))
            {
                _log.Error("PhoneBookPath", "cannot be null or empty");
                return handle;
            }

            lock ( _syncRoot )
            {
                // Check if dialing is already in progress
                if (_dialing)
                {
                    _log.Info ("RAS Dial is already in progress");
                    return handle;
                }

                // Set under the lock before dialing, so two concurrent calls cannot both start a
                // dial; for asynchronous dials the base class clears it later.
                _dialing = true;

                try
                {
                    RasStruct.RASDIALPARAMS rdp = new RasStruct.RASDIALPARAMS();
                    
                    rdp.callbackId = IntPtr.Zero;
                    rdp.subEntryId = SubEntryId;
                    if (!string.IsNullOrEmpty (CallbackNumber))
                    {
                        rdp.callbackNumber = CallbackNumber;
                    }
                    
                    rdp.entryName = EntryName;
                    
                    // The service name is what RAS receives as the number to dial.
                    rdp.phoneNumber = ServiceName;
                    
                    // With null credentials the user name, password and domain stay unset in the
                    // dial parameters.
                    if (credentials != null)
                    {
                        rdp.userName = credentials.UserId;
                        rdp.password = credentials.Password;
                        rdp.domain = credentials.Domain;
                    }
                    
                    RasStruct.RASDIALEXTENSIONS extensions = new RasStruct.RASDIALEXTENSIONS ();
                    RasStructCommon.RasDialFunc2 callback = null;

                    if (asynchronous)
                        callback = _rasDialCallback;
                
                    _handle = RasDialHelper.Instance.Dial(PhoneBookPath, rdp, extensions, callback, EapOptions);

                    // A synchronous dial has finished by the time it returns, so the in-progress
                    // flag is cleared here; an asynchronous one stays marked until a callback or
                    // disconnect ends it.
                    if (!asynchronous)
                        _dialing = false;
                }
                catch (Exception ex)
                {
                    _log.Info("An exception was thrown when the component was attempting to dial a connection.");
                    _log.Info (ex);
                    _dialing = false;
                }
            }

            // Returns the field, so after an exception the caller gets whatever _handle held
            // before the dial; Connect sets it to null beforehand.
            return _handle;
        }
        #endregion

        /// <summary>
        /// Opens the default phonebook and reads this entry on each access. The field is only ever
        /// changed to "1" here, never back to "0".
        /// </summary>
        public override string PPPExtensions
        {
            get
            {
                try
                {
                    RasPhoneBook phoneBook = new RasPhoneBook();
                    phoneBook.Open();
                    RasEntry entry = RasDialHelper.Instance.GetEntryProperties(phoneBook, EntryName);
                    if (entry != null)
                    {
                        if (entry.Options.DisableLcpExtensions == true)
                        {
                            _pppExtensions = "1";
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Info(ex);
                }
                return _pppExtensions;
            }
        }
        
        /// <summary>
        /// Same pattern as PPPExtensions: "1" once the stored entry enables software compression,
        /// otherwise the base default "0".
        /// </summary>
        public override string SWCompression
        {
            get
            {
                try
                {
                    RasPhoneBook phoneBook = new RasPhoneBook();
                    phoneBook.Open();
                    RasEntry entry = RasDialHelper.Instance.GetEntryProperties(phoneBook, EntryName);
                    if (entry != null)
                    {
                        if (entry.Options.SoftwareCompression == true)
                        {
                            _swCompression = "1";
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Info(ex);
                }
                return _swCompression;
            }
        }
    }
}
