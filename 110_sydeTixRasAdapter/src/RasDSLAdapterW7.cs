using System;
using sydeTix.AdapterCommon;
using sydeTix.RasAdapter.Interop;
using sydeTix.RasAdapter.RasDef;
using sydeTix.Logger;
using sydeTix.NetworkStructs;


namespace sydeTix.RasAdapter
{
	/// <summary>
	/// This class is specific to windows 7 Operating System
	/// This adapter is responsible for DSL connection and RASDeviceInformation
	/// associated with it.If there is any existing RAS DSL Connection, we can use it
	/// </summary>
	/// <remarks>
	/// Basic Flow
	/// Check if there is any existing DSL connection.
	///          If exists,it will set the _handle to Existing RAS Connection CurrentHandle
	/// </remarks>
	internal class RasDSLAdapterW7 : AbsRasAdapter
	{
		/// <summary>
		/// The entry name is fixed, so IsConnected will adopt any active RAS connection dialed
		/// under this name, including one this process did not start.
		/// </summary>
		public RasDSLAdapterW7(GenericDeviceInfo deviceinfo, DSLNetwork dslNetwork)
			: base(deviceinfo, dslNetwork)
		{
			EntryName = "sydeTixDSLConnection";
			InheritDSLConnection = false;
		}

		///<summary>
		/// Check if DSL Adapter state is connected or not
		/// 1) First it will check with active connection
		/// 2) Otherwise check if any existing Connection exists. If yes, it will set the handle
		/// </summary>
		public override bool IsConnected
		{
			get
			{
				try
				{
					// check if _handle is valid handle
					RasConnection connection = RasConnection.GetActiveConnectionByHandle(_handle);
					// The stored handle is not an active connection, so fall back to looking one
					// up by entry name.
					if (null == connection)
					{
						// check if connection exists with the same entry name
						if (string.IsNullOrEmpty(PhoneBookPath))
						{
							// PhoneBookPath is filled here on first need, so the name lookup and
							// later dials have a path even before CreateRasEntry runs.
							RasPhoneBookW7 rasPhoneBook = new RasPhoneBookW7();
							rasPhoneBook.Open();
							PhoneBookPath = rasPhoneBook.Path;
						}

						if (!string.IsNullOrEmpty(EntryName) && !string.IsNullOrEmpty(PhoneBookPath))
						{
							connection = RasConnection.GetActiveConnectionByName(EntryName, PhoneBookPath);
						}
						
						if (null != connection)
						{
							// Adopt the found connection's handle. InheritDSLConnection is only
							// ever set to true here and never cleared.
							_handle = connection.Handle;

							// the existing RAS connection with the same entry name is inherited
							if(!InheritDSLConnection)
								InheritDSLConnection = true;
						}
					}
					if (null != connection)
					{
						RasConnectionStatus status = connection.GetConnectionStatus();
						// Only the fully connected state counts; a connection that is still
						// dialing or authenticating reads as false.
						return (status.ConnectionState == RasDef.RasConnectionState.Connected);
					}
				}
				catch (Exception ex)
				{
					// Any failure, including failing to open the phonebook, reports not connected
					// rather than throwing.
					_log.Info(ex);
					return false;
				}
				return false;
			}

		}


		/// <summary>
		/// create ras entry in the 'RasPhoneBook'. 
		/// </summary>
		protected override bool CreateRasEntry()
		{
			try
			{
				RasPhoneBookW7 rasPhoneBook = new RasPhoneBookW7();
				rasPhoneBook.Open();

				// Create new Entry
				RasFactory.IRasPhoneBookEntryFactory factory = new RasFactory.RasPhoneBookEntryFactory();
				// When DeviceInfo is not a RASDeviceInfo, a null device is passed to the entry
				// factory.
				RASDeviceInfo rasDeviceInfo = DeviceInfo as RASDeviceInfo;
				RasDevice rasDevice = null;
				if (null != rasDeviceInfo)
				{
					// for PPP over Ethernet Connection
					rasDevice = rasDeviceInfo.RASDevice;
				}
				RasEntryW7 entry = factory.CreateRasPhoneBookEntry(EntryName, ServiceName, rasDevice) as RasEntryW7;
				// An entry with this name that is already in the phonebook is kept as is. The
				// newly built entry is then dropped and the method still returns true.
				if (!rasPhoneBook.Entries.Contains(EntryName))
				{
					// add an entry to ras phonebook object
					rasPhoneBook.Entries.Add(entry);
				}
				// set the path in case it is getting created while this adapter instance has been created
				PhoneBookPath = rasPhoneBook.Path;
			}
			catch (Exception ex)
			{
				_log.Info(ex);
				return false;
			}
			return true;
		}


		/// <summary>
		/// Ras dial helper
		/// </summary>
		/// <param name="credentials"></param>
		/// <param name="asynchronous"></param>
		protected override RasHandle InternalDial(IRasConnectParam credentials, bool asynchronous)
		{
			RasHandle handle = RasStructCommon.INVALID_HANDLE_VALUE; // initialise with invalid handle
			// These checks return the invalid handle before _dialing is touched.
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

			// _dialing is read and set under _syncRoot so only one dial runs at a time; a second
			// call meanwhile returns the invalid handle.
			lock (_syncRoot)
			{
				if (_dialing)
				{
					_log.Info("RAS Dial is already in progress");
					return handle;
				}
				_dialing = true;
				try
				{
					RasStructW7.RASDIALPARAMS rasDialParams = new RasStructW7.RASDIALPARAMS();
					rasDialParams.callbackId = IntPtr.Zero;
					rasDialParams.subEntryId = SubEntryId;

					if(!string.IsNullOrEmpty(CallbackNumber))
						rasDialParams.callbackNumber = CallbackNumber;

					rasDialParams.entryName = EntryName;
					rasDialParams.phoneNumber = ServiceName;
					if (null != credentials)
					{
						rasDialParams.userName = credentials.UserId;
						rasDialParams.password = credentials.Password;
						rasDialParams.domain = credentials.Domain;
					}

					RasStructW7.RASDIALEXTENSIONS rasDialExtensions = new RasStructW7.RASDIALEXTENSIONS();

					// Check for Async connection. make the reference null for synchronous connection
					RasStructCommon.RasDialFunc2 callback = null;
					if (asynchronous)
					{
						callback = _rasDialCallback;
					}

					// make a connection with existing RAS entryname
					_handle = RasDialHelperW7.Instance.Dial(this.PhoneBookPath, rasDialParams, rasDialExtensions, callback, this.EapOptions);
					// For asynchronous dials the flag stays set after this returns, so further
					// dials are refused until it is cleared when that dial finishes.
					if (!asynchronous)
					{
						_dialing = false;
					}
				}
				catch (Exception ex)
				{
					_log.Info("An exception was thrown when the component was attempting to PPPoE a connection.");
					_log.Info(ex);
					_dialing = false;
				}
			}

			// Returns the field, not the local. If Dial threw, this is whatever _handle held
			// before the call.
			return _handle;
		}


		/// <summary>
		/// Determines whether LCP(Link Control Protocal) extensions is enabled/disabled 
		/// </summary>
		/// <remarks>
		/// flag "1" - LCP extension is disable.
		/// </remarks>
		public override string PPPExtensions
		{
			get
			{
				try
				{
					RasPhoneBookW7 rasPhoneBook = new RasPhoneBookW7();
					rasPhoneBook.Open();
					RasEntryW7 rasEntry = RasDialHelperW7.Instance.GetEntryProperties(rasPhoneBook, EntryName);
					// Only ever assigns "1". When the entry is missing, the flag is off or reading
					// fails, the previously held value is returned unchanged.
					if (null != rasEntry)
					{
						// if disbale lcp flag set
						if (rasEntry.Options.DisableLcpExtensions)
							_pppExtensions = "1";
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
		/// Determine whether software compression is on or off
		/// </summary>
		/// <remarks>
		/// "1" - software compression flag is set on the entry.
		/// </remarks>
		public override string SWCompression
		{
			get
			{
				try
				{
					RasPhoneBookW7 rasPhoneBook = new RasPhoneBookW7();
					rasPhoneBook.Open();
					RasEntryW7 rasEntry = RasDialHelperW7.Instance.GetEntryProperties(rasPhoneBook, EntryName);
					// Same rule as PPPExtensions: "1" is set here but never reset.
					if (null != rasEntry)
					{
						// if software compression flag set
						if (rasEntry.Options.SoftwareCompression)
							_swCompression = "1";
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
