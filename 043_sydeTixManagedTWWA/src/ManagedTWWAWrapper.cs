/*
 * Exposes a native mobile-broadband device library to managed callers as one static class of
 * pass-through methods, each forwarding its arguments to the matching TWWAInterop entry and
 * returning the native reason code unchanged. Most methods hold the shared twwaApiCallLock only
 * around their single native call, so locked calls from different threads run one at a time.
 * Another thread's call can still land between two calls of one thread, for example between a
 * GetFirst and a GetNext. A few methods call straight through without the lock. The connectoid Ex
 * methods and the supported-device capacity checks are the only places that do more than forward
 * arguments.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace sydeTix.ManagedTWWA
{
    /// <summary>
    /// Holds no state besides twwaApiCallLock. Results reach the caller only through the returned
    /// reason code, ref parameters, the boxed object of the Ex methods, or StringBuilder buffers
    /// the native side writes into.
    /// </summary>
    public static class ManagedTWWAWrapper
    {
        //Library has static members so has to be locked so that it is not invoked multiple times.
        static readonly object twwaApiCallLock = new object();

        #region TWWA library API

        /// <summary>
        /// Create calls the native library without taking the lock, so it can overlap a locked call
        /// running on another thread. Its counterpart Destroy does take the lock.
        /// </summary>
        public static TwwaReasonCodeEnum Create(string szLogFile)
        {
            return TWWAInterop.TWWA_Create(szLogFile);
        }

        /// <summary>
        /// Because Destroy takes the lock, the native teardown waits until any locked call already
        /// in progress has returned. Unlocked calls such as Connect, CancelConnect or
        /// IsCurrentDevicePresent are not held back by it.
        /// </summary>
        public static TwwaReasonCodeEnum Destroy()
        {
            TwwaReasonCodeEnum retCode;
            lock(twwaApiCallLock)
            {
                // The lock covers only the native call. The code is copied into a local and
                // returned after the lock is released, and the other locked wrappers follow the
                // same pattern.
                retCode =  TWWAInterop.TWWA_Destroy();
            }
            return retCode;
        }

        /// <summary>
        /// nDeviceID is passed by ref, so its value after the call is whatever the native side
        /// leaves there. The two builders receive the manufacturer and model text.
        /// </summary>
        public static TwwaReasonCodeEnum GetFirstSupportedDevice(ref ushort nDeviceID, [Out] StringBuilder strManufacturer, [Out] StringBuilder strModel, [In]UInt16 nBufferSize)
        {
            // The call is rejected when either builder's Capacity is below nBufferSize, or when
            // neither builder's Capacity equals nBufferSize.
            if ( (strManufacturer.Capacity < nBufferSize) || (strModel.Capacity < nBufferSize) ||
                 ((strManufacturer.Capacity != nBufferSize) && (strModel.Capacity != nBufferSize)) )
            {
                // With nBufferSize 64, capacities of 64 and 64 pass, and 64 and 128 pass because
                // one matches. Capacities of 128 and 128 are refused because neither matches, and
                // 32 and 64 are refused because 32 is too small. The refusal happens before the
                // lock is taken, so no native call is made.
                return TwwaReasonCodeEnum.TWWAERR_BUFFER_WRONG_SIZE;
            }
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                // The native side is told nBufferSize, not each builder's own capacity. In the 64
                // and 128 case it is told 64 for both buffers.
                retCode = TWWAInterop.TWWA_GetFirstSupportedDevice(ref nDeviceID, strManufacturer, strModel, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// This class keeps no enumeration position, so any position after GetFirstSupportedDevice
        /// is held below this layer. The lock is released between calls, so one thread's First/Next
        /// walk can be interleaved with another thread's.
        /// </summary>
        public static TwwaReasonCodeEnum GetNextSupportedDevice(ref ushort nDeviceID, [Out] StringBuilder strManufacturer, [Out] StringBuilder strModel, [In]UInt16 nBufferSize)
        {
            // Same capacity rule as GetFirstSupportedDevice: the call is refused when either
            // builder's Capacity is below nBufferSize, or when neither equals it.
            if ((strManufacturer.Capacity < nBufferSize) || (strModel.Capacity < nBufferSize) ||
                ((strManufacturer.Capacity != nBufferSize) && (strModel.Capacity != nBufferSize)))
            {
                // A new StringBuilder() has a Capacity of 16. Two default builders pass with
                // nBufferSize 16. With nBufferSize 0 they are refused, because neither capacity
                // equals 0.
                return TwwaReasonCodeEnum.TWWAERR_BUFFER_WRONG_SIZE;
            }
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                // nDeviceID goes in holding whatever the previous call left in it and comes back
                // with the native side's new value.
                retCode = TWWAInterop.TWWA_GetNextSupportedDevice(ref nDeviceID, strManufacturer, strModel, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// The path string is forwarded as given. No null, empty or existence check happens here,
        /// so those cases are decided by the native library and reported through its reason code.
        /// </summary>
        public static TwwaReasonCodeEnum SetODFDatabasePath(string szODFDatabasePath)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetODFDatabasePath(szODFDatabasePath);
            }
            return retCode;
        }

        /// <summary>
        /// The file name goes straight to the native loader. Whether the file is acceptable, and
        /// which code a bad file yields, is decided there.
        /// </summary>
        public static TwwaReasonCodeEnum LoadDeviceDatabase(string szDatabaseFile)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_LoadDeviceDatabase(szDatabaseFile);
            }
            return retCode;
        }

        /// <summary>
        /// Forwarded under the lock like LoadDeviceDatabase, with the same lack of checks on the
        /// file name at this layer.
        /// </summary>
        public static TwwaReasonCodeEnum LoadConnectoidDatabase(string szDatabaseFile)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_LoadConnectoidDatabase(szDatabaseFile);
            }
            return retCode;
        }

        /// <summary>
        /// Sets the log file and level in one locked native call, so no other locked call can run
        /// between them. Calling SetDebugLogFile and then SetDebugLevel takes the lock twice and
        /// leaves that gap open.
        /// </summary>
        public static TwwaReasonCodeEnum SetDebugLog(string szLogFileName, [In]UInt32 nfLevel)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetDebugLog(szLogFileName, nfLevel);
            }
            return retCode;
        }

        /// <summary>
        /// Changes only the log file name. The level is not passed here.
        /// </summary>
        public static TwwaReasonCodeEnum SetDebugLogFile([In] string szLogFileName)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetDebugLogFile(szLogFileName);
            }
            return retCode;
        }

        /// <summary>
        /// nfLevel is not reset before the call. On a failing code it holds whatever the native
        /// side left, which may still be the caller's original value.
        /// </summary>
        public static TwwaReasonCodeEnum GetDebugLevel(ref UInt32 nfLevel)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetDebugLevel(ref nfLevel);
            }
            return retCode;
        }

        /// <summary>
        /// The level is a UInt32 forwarded without any range check at this layer.
        /// </summary>
        public static TwwaReasonCodeEnum SetDebugLevel([In]UInt32 nfLevel)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetDebugLevel(nfLevel);
            }
            return retCode;
        }

        /// <summary>
        /// Takes no arguments and forwards under the lock. Its effect on later calls is decided
        /// natively.
        /// </summary>
        public static TwwaReasonCodeEnum Suspend()
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_Suspend();
            }
            return retCode;
        }

        /// <summary>
        /// szModel defaults to null, and null is forwarded as is, so the native call receives no
        /// model string when the caller omits it.
        /// </summary>
        public static TwwaReasonCodeEnum UseDevice([In]UInt16 nDeviceID, string szPortName, string szModel = null)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_UseDevice(nDeviceID, szPortName, szModel);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_IsDevicePresent with the id, port and model the caller supplies. It
        /// takes no lock, so it can run while another thread is inside a locked call.
        /// </summary>
        public static TwwaReasonCodeEnum IsCurrentDevicePresent([In]UInt16 nDeviceID, string szPortName, string szModel = null)
        {
            return TWWAInterop.TWWA_IsDevicePresent(nDeviceID, szPortName, szModel);
        }

        /// <summary>
        /// Takes no parameters. The device it acts on is whichever one the native side holds, for
        /// example after UseDevice.
        /// </summary>
        public static TwwaReasonCodeEnum VerifyDevice()
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_VerifyDevice();
            }
            return retCode;
        }

        /// <summary>
        /// The delay is returned through an int passed by ref. The wrapper does not convert or
        /// check it.
        /// </summary>
        public static TwwaReasonCodeEnum GetResumeDelay(ref int nResumeDelay)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetResumeDelay(ref nResumeDelay);
            }
            return retCode;
        }

        /// <summary>
        /// Port is passed by ref, so native code receives the caller's struct and its writes are
        /// copied back on return.
        /// </summary>
        public static TwwaReasonCodeEnum GetCurrentPort(ref TwwaPortStruct Port)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetCurrentPort(ref Port);
            }
            return retCode;
        }

        /// <summary>
        /// Begins a port walk. Any position for GetNextPort is kept below this layer, since this
        /// class stores none.
        /// </summary>
        public static TwwaReasonCodeEnum GetFirstPort(ref TwwaPortStruct Port)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetFirstPort(ref Port);
            }
            return retCode;
        }

        /// <summary>
        /// Continues the walk started by GetFirstPort. The lock is released between the two calls,
        /// so the walk as a whole is not atomic.
        /// </summary>
        public static TwwaReasonCodeEnum GetNextPort(ref TwwaPortStruct Port)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetNextPort(ref Port);
            }
            return retCode;
        }

        /// <summary>
        /// Three ref outputs come back from one locked native call, so they are read together with
        /// no other locked call in between.
        /// </summary>
        public static TwwaReasonCodeEnum GetSystemPower(ref UInt32 nSource, ref UInt32 nLevel, ref bool bCharging)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetSystemPower(ref nSource, ref nLevel, ref bCharging);
            }
            return retCode;
        }

        /// <summary>
        /// Takes no lock and returns nothing. It can be issued while another thread holds the lock,
        /// for example inside Connected or Disconnect, and the caller gets no code telling whether
        /// anything was cancelled.
        /// </summary>
        public static void CancelConnect()
        {
            TWWAInterop.TWWA_CancelConnect();
        }

        /// <summary>
        /// Called without the lock, so it can run concurrently with locked calls from other
        /// threads.
        /// </summary>
        public static TwwaReasonCodeEnum UpdateProfile(string szConnectoidName)
        {
            return TWWAInterop.TWWA_UpdateProfile(szConnectoidName);
        }

        /// <summary>
        /// Connect takes no lock, so it is not ordered against locked calls such as Disconnect made
        /// from another thread. pfnCallback is handed to native code, and nothing in this class
        /// stores it. The delegate must stay reachable elsewhere for as long as native code may
        /// invoke it, because the marshaled function pointer does not keep it alive.
        /// </summary>
        public static TwwaReasonCodeEnum Connect(string szConnectoidName, string szDialNumber,
                    string szUsername, string szPassword, string szDomain, TWWAInterop.TWWA_ConnectCallback pfnCallback)
        {
            // The dial number, user name, password and domain pass through as plain strings. The
            // wrapper does not inspect or alter them.
            return TWWAInterop.TWWA_Connect(szConnectoidName, szDialNumber, szUsername, szPassword, szDomain, pfnCallback);
        }

        /// <summary>
        /// Unlike Connect, this status check is serialized with the other locked calls.
        /// </summary>
        public static TwwaReasonCodeEnum Connected()
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_Connected();
            }
            return retCode;
        }

        /// <summary>
        /// Disconnect is locked but Connect is not, so this class does not order a Disconnect and a
        /// Connect issued from two threads.
        /// </summary>
        public static TwwaReasonCodeEnum Disconnect()
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_Disconnect();
            }
            return retCode;
        }

        /// <summary>
        /// Unlike the supported-device pair, there is no capacity check here. nBufferSize goes
        /// through as given, and keeping it within strError.Capacity is the caller's precondition.
        /// </summary>
        public static TwwaReasonCodeEnum GetLastConnectError(ref UInt32 nError, StringBuilder strError, UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetLastConnectError(ref nError, strError, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// NetStats is passed by ref and filled by the native side. Any size field it may need is
        /// left to the caller to set.
        /// </summary>
        public static TwwaReasonCodeEnum GetNetworkStatistics(ref TwwaNetStatsStruct NetStats)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetNetworkStatistics(ref NetStats);
            }
            return retCode;
        }

        /// <summary>
        /// Works like GetNetworkStatistics but passes the connection statistics struct instead.
        /// </summary>
        public static TwwaReasonCodeEnum GetConnectionStatistics(ref TwwaConnStatStruct ConnStats)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetConnectionStatistics(ref ConnStats);
            }
            return retCode;
        }

        /// <summary>
        /// Connectoid is a raw pointer, so the caller allocates, fills and frees that unmanaged
        /// memory. The wrapper only hands the pointer on under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum AddConnectoid(string szConnectoid, IntPtr Connectoid)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_AddConnectoid(szConnectoid, Connectoid);
            }
            return retCode;
        }

        /// <summary>
        /// The connectoid is identified only by its name string, forwarded as given.
        /// </summary>
        public static TwwaReasonCodeEnum DeleteConnectoid(string szConnectoid)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_DeleteConnectoid(szConnectoid);
            }
            return retCode;
        }

        /// <summary>
        /// Raw form of the lookup. The caller must supply a buffer laid out and sized for the
        /// native side. GetConnectoidEx builds that buffer itself.
        /// </summary>
        public static TwwaReasonCodeEnum GetConnectoid(string szConnectoid, IntPtr Connectoid)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetConnectoid(szConnectoid, Connectoid);
            }
            return retCode;
        }

        /// <summary>
        /// On success, Connectoid is replaced with a boxed struct. On failure it keeps whatever the
        /// caller passed in.
        /// </summary>
        public static TwwaReasonCodeEnum GetConnectoidEx(string szConnectoid, ref object Connectoid)
        {
            TwwaConnectoidTypeEnum Type;
            TwwaAccessConnectoidStruct Access;
            IntPtr AccessBuffer;
            TwwaReasonCodeEnum retCode;
            TwwaDialConnectoidStruct Dial;
            lock (twwaApiCallLock)
            {
                // Type starts as INVALID and is only reassigned after a successful read, so the
                // dial branch below cannot be taken on failure.
                Type = TwwaConnectoidTypeEnum.TWWA_CONNECTOID_TYPE_INVALID;
                Access = new TwwaAccessConnectoidStruct();
                // cbSize is set to the unmanaged marshaled size from Marshal.SizeOf, which can
                // differ from the managed size, before the struct is copied out. The native side
                // therefore receives the size along with the buffer.
                Access.cbSize = (UInt32)Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct));
                // The block is allocated at that same unmanaged size and holds uninitialized bytes
                // until StructureToPtr writes into it.
                AccessBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct)));
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure. Passing true would make the marshaler try to free whatever pointers
                // the uninitialized bytes happen to contain.
                Marshal.StructureToPtr(Access, AccessBuffer, false);
                // The pointer overload of TWWA_GetConnectoid lets native code fill the buffer in
                // place.
                retCode = TWWAInterop.TWWA_GetConnectoid(szConnectoid, AccessBuffer);
                if (retCode == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {                
                    // The buffer is copied back into a managed struct only after a success code,
                    // since on failure its contents are whatever the native side left.
                    Access = (TwwaAccessConnectoidStruct)Marshal.PtrToStructure(AccessBuffer, typeof(TwwaAccessConnectoidStruct));
                    Connectoid = Access;
                    Type = Access.type;
                    // For a dial entry, the same buffer is read a second time as
                    // TwwaDialConnectoidStruct, and that replaces the access struct in Connectoid.
                    // A dial entry therefore comes back as TwwaDialConnectoidStruct and any other
                    // successful type as TwwaAccessConnectoidStruct, so callers must test the
                    // boxed type.
                    if (Type == TwwaConnectoidTypeEnum.TWWA_CONNECTOID_TYPE_DIAL)
                    {
                        Dial = (TwwaDialConnectoidStruct)Marshal.PtrToStructure(AccessBuffer,
                                                            typeof(TwwaDialConnectoidStruct));
                        Connectoid = Dial;
                    }
                }
                // DestroyStructure releases memory the marshaler allocated for reference fields
                // inside the buffer. FreeHGlobal then releases the block itself. The order matters
                // because the block cannot be walked once freed. Both run whether or not the
                // native call succeeded.
                Marshal.DestroyStructure(AccessBuffer, typeof(TwwaAccessConnectoidStruct));
                Marshal.FreeHGlobal(AccessBuffer);
                AccessBuffer = IntPtr.Zero;
            }
            return retCode;
        }

        /// <summary>
        /// Raw pointer form. Buffer ownership stays with the caller, as in AddConnectoid.
        /// </summary>
        public static TwwaReasonCodeEnum GetFirstConnectoid(IntPtr Connectoid)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = (TWWAInterop.TWWA_GetFirstConnectoid(Connectoid));
            }
            return retCode;
        }

        /// <summary>
        /// ConnectoidType is overwritten with INVALID before the call, so on failure the caller
        /// sees INVALID even if it passed in something else. Data is left untouched on failure.
        /// </summary>
        public static TwwaReasonCodeEnum GetFirstConnectoidEx(ref TwwaConnectoidTypeEnum ConnectoidType, ref object Data)
        {
            TwwaAccessConnectoidStruct Access;
            IntPtr AccessBuffer;
            TwwaReasonCodeEnum retCode;
            TwwaDialConnectoidStruct Dial;
            lock (twwaApiCallLock)
            {
                ConnectoidType = TwwaConnectoidTypeEnum.TWWA_CONNECTOID_TYPE_INVALID;
                Access = new TwwaAccessConnectoidStruct();
                // Same buffer setup as GetConnectoidEx: cbSize first, then an unmanaged block of
                // the marshaled size, then a copy with fDeleteOld false.
                Access.cbSize = (UInt32)Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct));
                AccessBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct)));
                Marshal.StructureToPtr(Access, AccessBuffer, false);
                // This reaches the same native first-entry call as GetFirstConnectoid, with a
                // buffer this method owns.
                retCode = TWWAInterop.TWWA_GetFirstConnectoid(AccessBuffer);
                if (retCode == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    Access = (TwwaAccessConnectoidStruct)Marshal.PtrToStructure(AccessBuffer, typeof(TwwaAccessConnectoidStruct));
                    Data = Access;
                    ConnectoidType = Access.type;
                    // The dial test reads Access.type directly. This gives the same result as
                    // testing ConnectoidType, which was just assigned from it.
                    if (Access.type == TwwaConnectoidTypeEnum.TWWA_CONNECTOID_TYPE_DIAL)
                    {
                        Dial = (TwwaDialConnectoidStruct)Marshal.PtrToStructure(AccessBuffer, typeof(TwwaDialConnectoidStruct));
                        Data = Dial;
                    }
                }
                // Cleanup runs on both success and failure, so the buffer never outlives the
                // method on a normal return.
                Marshal.DestroyStructure(AccessBuffer, typeof(TwwaAccessConnectoidStruct));
                Marshal.FreeHGlobal(AccessBuffer);
                AccessBuffer = IntPtr.Zero;
            }
            return retCode;
        }

        /// <summary>
        /// This and GetNextConnectoidEx call the same native entry, so this layer does not separate
        /// a raw walk from an Ex walk.
        /// </summary>
        public static TwwaReasonCodeEnum GetNextConnectoid(IntPtr Connectoid)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = (TWWAInterop.TWWA_GetNextConnectoid(Connectoid));
            }
            return retCode;
        }

        /// <summary>
        /// A full walk pairs GetFirstConnectoidEx with repeated calls here. The lock is released
        /// between calls, so the walk is not atomic against other threads.
        /// </summary>
        public static TwwaReasonCodeEnum GetNextConnectoidEx(ref TwwaConnectoidTypeEnum ConnectoidType, ref object Data)
        {
            TwwaAccessConnectoidStruct Access;
            IntPtr AccessBuffer;
            TwwaReasonCodeEnum retCode;
            TwwaDialConnectoidStruct Dial;
            lock (twwaApiCallLock)
            {
                // As in the First variant, ConnectoidType reads INVALID after any failing call,
                // while Data keeps its previous value. That previous value may be the entry
                // returned by the last successful call.
                ConnectoidType = TwwaConnectoidTypeEnum.TWWA_CONNECTOID_TYPE_INVALID;
                Access = new TwwaAccessConnectoidStruct();
                Access.cbSize = (UInt32)Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct));
                AccessBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct)));
                Marshal.StructureToPtr(Access, AccessBuffer, false);
                retCode = TWWAInterop.TWWA_GetNextConnectoid(AccessBuffer);
                if (retCode == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    Access = (TwwaAccessConnectoidStruct)Marshal.PtrToStructure(AccessBuffer, typeof(TwwaAccessConnectoidStruct));
                    Data = Access;
                    ConnectoidType = Access.type;
                    // Dial entries are re-read from the same buffer as TwwaDialConnectoidStruct.
                    // Other types stay as the access struct.
                    if (ConnectoidType == TwwaConnectoidTypeEnum.TWWA_CONNECTOID_TYPE_DIAL)
                    {
                        Dial = (TwwaDialConnectoidStruct)Marshal.PtrToStructure(AccessBuffer, typeof(TwwaDialConnectoidStruct));
                        Data = Dial;
                    }
                }
                // The buffer is released the same way as in GetConnectoidEx, on both success and
                // failure.
                Marshal.DestroyStructure(AccessBuffer, typeof(TwwaAccessConnectoidStruct));
                Marshal.FreeHGlobal(AccessBuffer);
                AccessBuffer = IntPtr.Zero;
            }
            return retCode;

        }

        /// <summary>
        /// Connectoid is a raw pointer owned by the caller, as in AddConnectoid. Only the name and
        /// pointer are forwarded.
        /// </summary>
        public static TwwaReasonCodeEnum ModifyConnectoid(string szConnectoid, IntPtr Connectoid)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_ModifyConnectoid(szConnectoid, Connectoid);
            }
            return retCode;
        }

        /// <summary>
        /// The phone book file path is forwarded as given under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum SetRasPhoneBook([In] string szFile)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetRasPhoneBook(szFile);
            }
            return retCode;
        }

        /// <summary>
        /// The name string is forwarded as given. The native side decides what it applies to.
        /// </summary>
        public static TwwaReasonCodeEnum SetConnectionName([In] string szName)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetConnectionName(szName);
            }
            return retCode;
        }

        /// <summary>
        /// Takes no lock and returns nothing. It can be issued while another thread is inside a
        /// locked call such as DetectDevices or ScanPortForDevice.
        /// </summary>
        public static void CancelDeviceQuery()
        {
            TWWAInterop.TWWA_CancelDeviceQuery();
        }

        /// <summary>
        /// Takes no lock. Status is passed by ref, so the native side reads the caller's struct and
        /// its changes come back on return.
        /// </summary>
        public static TwwaReasonCodeEnum OnWMDeviceChange(ref TwwaDeviceChangeStatusStruct Status)
        {
            return TWWAInterop.TWWA_OnWMDeviceChange(ref Status);
        }

        /// <summary>
        /// The window handle goes through as a raw IntPtr with no validation here.
        /// UnRegisterDeviceNotification takes the same kind of handle.
        /// </summary>
        public static TwwaReasonCodeEnum RegisterDeviceNotification([In] IntPtr hWnd)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_RegisterDeviceNotification(hWnd);
            }
            return retCode;
        }

        /// <summary>
        /// Forwarded under the lock. Nothing in this class records which handle was registered.
        /// </summary>
        public static TwwaReasonCodeEnum UnRegisterDeviceNotification([In] IntPtr hWnd)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_UnRegisterDeviceNotification(hWnd);
            }
            return retCode;
        }

        /// <summary>
        /// The command text is sent as is, and the reply is written into strResponse. There is no
        /// capacity check, so nBufferSize must fit the builder.
        /// </summary>
        public static TwwaReasonCodeEnum ATCommand(string szCommand, StringBuilder strResponse, [In] UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_ATCommand(szCommand, strResponse, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Takes no arguments. The results are read through GetFirstAvailableNetwork and
        /// GetNextAvailableNetwork, each a separate locked call.
        /// </summary>
        public static TwwaReasonCodeEnum QueryAvailableNetworks()
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryAvailableNetworks();
            }
            return retCode;
        }

        /// <summary>
        /// NetworkInfo is filled by ref. QueryNetworkInfo uses the same struct type.
        /// </summary>
        public static TwwaReasonCodeEnum GetFirstAvailableNetwork(ref TwwaNetworkInfoStruct NetworkInfo)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetFirstAvailableNetwork(ref NetworkInfo);
            }
            return retCode;
        }

        /// <summary>
        /// Continues the network list. As with the other First/Next pairs, the lock does not span
        /// the walk.
        /// </summary>
        public static TwwaReasonCodeEnum GetNextAvailableNetwork(ref TwwaNetworkInfoStruct NetworkInfo)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetNextAvailableNetwork(ref NetworkInfo);
            }
            return retCode;
        }

        /// <summary>
        /// The mode is a raw byte and the network number a string. Both are forwarded unchecked.
        /// </summary>
        public static TwwaReasonCodeEnum SetNetwork([In]byte nNetworkMode, string szNetworkNumber)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetNetwork(nNetworkMode, szNetworkNumber);
            }
            return retCode;
        }

        /// <summary>
        /// BandList is filled by ref. Choosing a band from it is done separately through SetBand.
        /// </summary>
        public static TwwaReasonCodeEnum GetBandList(ref TwwaNetworkBandListStruct BandList)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetBandList(ref BandList);
            }
            return retCode;
        }

        /// <summary>
        /// The band is a raw byte forwarded without a range check here.
        /// </summary>
        public static TwwaReasonCodeEnum SetBand([In] Byte nBand)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetBand(nBand);
            }
            return retCode;
        }

        /// <summary>
        /// BearerList is passed by ref and filled by the native side.
        /// </summary>
        public static TwwaReasonCodeEnum GetBearerList(ref TwwaNetworkBearerListStruct BearerList)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetBearerList(ref BearerList);
            }
            return retCode;
        }

        /// <summary>
        /// The channel number comes back through a UInt32 by ref.
        /// </summary>
        public static TwwaReasonCodeEnum CDMAGetChannelNumber(ref UInt32 nChannelNumber)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_CDMAGetChannelNumber(ref nChannelNumber);
            }
            return retCode;
        }

        /// <summary>
        /// The revision comes back through a UInt16, so this layer can carry values from 0 to
        /// 65535.
        /// </summary>
        public static TwwaReasonCodeEnum CDMAGetPRLRevision(ref UInt16 nPrlRevision)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_CDMAGetPRLRevision(ref nPrlRevision);
            }
            return retCode;
        }

        /// <summary>
        /// Reads capabilities for the device the native side currently holds. GetDeviceCapabilities
        /// takes an explicit id instead.
        /// </summary>
        public static TwwaReasonCodeEnum GetCurrentDeviceCapabilities(ref TwwaDeviceCapabilityStruct DevCapabilities)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetCurrentDeviceCapabilities(ref DevCapabilities);
            }
            return retCode;
        }

        /// <summary>
        /// The device is chosen by id plus an optional model string, which defaults to null and is
        /// then forwarded as null.
        /// </summary>
        public static TwwaReasonCodeEnum GetDeviceCapabilities([In]UInt16 nDeviceID, ref TwwaDeviceCapabilityStruct DevCapabilities, string szModel = null)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetDeviceCapabilities(nDeviceID, ref DevCapabilities, szModel);
            }
            return retCode;
        }
        
        /// <summary>
        /// The bool is forwarded as given under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum SetRadioEnabledState([In]bool bEnableRadio)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetRadioEnabledState(bEnableRadio);
            }
            return retCode;
        }

        /// <summary>
        /// Returns one flag. GetRadioEnabledStateEx returns separate software and hardware flags
        /// from one call.
        /// </summary>
        public static TwwaReasonCodeEnum GetRadioEnabledState(ref bool bRadioEnabled)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetRadioEnabledState(ref bRadioEnabled);
            }
            return retCode;
        }

        /// <summary>
        /// Both flags come from a single locked native call, so they are read together.
        /// </summary>
        public static TwwaReasonCodeEnum GetRadioEnabledStateEx(ref bool bSWRadioEnabled, ref bool bHWRadioEnabled)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetRadioEnabledStateEx(ref bSWRadioEnabled, ref bHWRadioEnabled);
            }
            return retCode;
        }

        /// <summary>
        /// The preference is a raw byte with no range check at this layer.
        /// </summary>
        public static TwwaReasonCodeEnum SetNetworkPreference([In]byte nNetType)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetNetworkPreference(nNetType);
            }
            return retCode;
        }

        /// <summary>
        /// Checks one port for one device id. ScanPortForSupportedDevice instead reports which
        /// device it found.
        /// </summary>
        public static TwwaReasonCodeEnum ScanPortForDevice([In]UInt16 nDeviceID, string szPortName)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_ScanPortForDevice(nDeviceID, szPortName);
            }
            return retCode;
        }

        /// <summary>
        /// Unlike GetFirstSupportedDevice, there is no capacity check here. nBufferSize goes
        /// through as given, and nDeviceID is written back by ref.
        /// </summary>
        public static TwwaReasonCodeEnum ScanPortForSupportedDevice(string szPortName, ref UInt16 nDeviceID,
            [In][Out]StringBuilder strManufacturer, [In][Out]StringBuilder strModel, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_ScanPortForSupportedDevice(szPortName, ref nDeviceID, strManufacturer, strModel, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Level and source come back as Char values by ref. The wrapper does not convert them.
        /// </summary>
        public static TwwaReasonCodeEnum QueryDevicePower(ref Char chLevel, ref Char chSource)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryDevicePower(ref chLevel, ref chSource);
            }
            return retCode;
        }

        /// <summary>
        /// The serial number is written into strBuffer, with nBufferSize passed through unchecked.
        /// </summary>
        public static TwwaReasonCodeEnum QueryHwSerialNumber([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryHwSerialNumber(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Works like QueryHwSerialNumber. QueryIMEIByDeviceID does the same for a chosen device
        /// id.
        /// </summary>
        public static TwwaReasonCodeEnum QueryIMEI([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryIMEI(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// isEmbedded is written by ref. szModel defaults to null and is forwarded as is.
        /// </summary>
        public static TwwaReasonCodeEnum IsDeviceEmbedded([In]UInt16 nDeviceID, ref bool isEmbedded, string szModel = null)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_IsDeviceEmbedded(nDeviceID, ref isEmbedded, szModel);
            }
            return retCode;
        }

        /// <summary>
        /// The flag is written by ref under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum IsProfileConfigEnabled(ref bool IsbProfileConfigEnabled)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_IsProfileConfigEnabled(ref IsbProfileConfigEnabled);
            }
            return retCode;
        }

        /// <summary>
        /// The caller supplies only the log file. Flags and sub-level are fixed at 1 each, so this
        /// method cannot pick other values.
        /// </summary>
        public static TwwaReasonCodeEnum EnableMBLiteLogging(string szLogFile)
        {
            int subLevel;
            int flags;
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                subLevel = 1;
                flags = 1;
                // Argument order is file, flags, then sub-level. Swapping the two locals would go
                // unnoticed while both hold 1.
                retCode = (TWWAInterop.TWWA_EnableExtendedLog(szLogFile, flags, subLevel));
            }
            return retCode;
        }

        /// <summary>
        /// Writes the manufacturer text into strBuffer, with no capacity check at this layer.
        /// </summary>
        public static TwwaReasonCodeEnum QueryManufacturer([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryManufacturer(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// bSupported is written by ref under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum QueryMobileIP(ref bool bSupported)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryMobileIP(ref bSupported);
            }
            return retCode;
        }

        /// <summary>
        /// Writes the model text into strBuffer, with no capacity check at this layer.
        /// </summary>
        public static TwwaReasonCodeEnum QueryModel([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryModel(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// The attach state comes back as a raw byte, unconverted.
        /// </summary>
        public static TwwaReasonCodeEnum QueryNetworkAttached(ref Byte nAttached)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryNetworkAttached(ref nAttached);
            }
            return retCode;
        }

        /// <summary>
        /// Fills the same TwwaNetworkInfoStruct type used by the available-network walk.
        /// </summary>
        public static TwwaReasonCodeEnum QueryNetworkInfo(ref TwwaNetworkInfoStruct TWWANetInfo)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryNetworkInfo(ref TWWANetInfo);
            }
            return retCode;
        }

        /// <summary>
        /// The type comes back as a raw byte, unconverted.
        /// </summary>
        public static TwwaReasonCodeEnum QueryNetworkType(ref Byte nNetworkType)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryNetworkType(ref nNetworkType);
            }
            return retCode;
        }

        /// <summary>
        /// The roaming flag is written by ref under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum QueryRoamingStatus(ref bool bRoaming)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryRoamingStatus(ref bRoaming);
            }
            return retCode;
        }

        /// <summary>
        /// Two values come back from one call: a level and a percent, both UInt16.
        /// </summary>
        public static TwwaReasonCodeEnum QuerySignalLevel(ref UInt16 nLevel, ref UInt16 nPercent)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QuerySignalLevel(ref nLevel, ref nPercent);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_QueryRSCPnRSSI. The second value is named nEcio even though the method
        /// name mentions only RSCP and RSSI. All four values are signed Int16, so they can come
        /// back negative.
        /// </summary>
        public static TwwaReasonCodeEnum QueryRSCPandRSSILevel(ref Int16 nRSCP, ref Int16 nEcio, ref Int16 nRSSI, ref Int16 nBER)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryRSCPnRSSI(ref nRSCP, ref nEcio, ref nRSSI, ref nBER);
            }
            return retCode;
        }

        /// <summary>
        /// Same shape as QueryRSCPandRSSILevel, forwarding to TWWA_QueryRSRPnRSSI. All four values
        /// are signed Int16.
        /// </summary>
        public static TwwaReasonCodeEnum QueryRSRPandRSSILevel(ref Int16 nRSRP, ref Int16 nRSRQ, ref Int16 nRSSI, ref Int16 nBER)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryRSRPnRSSI(ref nRSRP, ref nRSRQ, ref nRSSI, ref nBER);
            }
            return retCode;
        }

        /// <summary>
        /// The ratio comes back through a UInt16 by ref.
        /// </summary>
        public static TwwaReasonCodeEnum QuerySignalToNoiseRatio(ref UInt16 nSNR)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QuerySignalToNoiseRatio(ref nSNR);
            }
            return retCode;
        }

        /// <summary>
        /// Writes into strBuffer, with nBufferSize passed through unchecked.
        /// </summary>
        public static TwwaReasonCodeEnum QuerySubscriberIdentity([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QuerySubscriberIdentity(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Works like QuerySubscriberIdentity, with the same buffer contract.
        /// </summary>
        public static TwwaReasonCodeEnum QuerySubscriberNumber([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QuerySubscriberNumber(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Queries by device id rather than the current device. The model string defaults to null
        /// and is forwarded as null.
        /// </summary>
        public static TwwaReasonCodeEnum QuerySwVersionByDeviceID([In]UInt16 nDeviceID, [In][Out]StringBuilder strBuffer,
                                            [In]UInt16 nBufferSize, [In]string strModel=null)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QuerySwVersionByDeviceID(nDeviceID, strBuffer, nBufferSize,strModel);
            }
            return retCode;
        }

        /// <summary>
        /// Reads the version of the current device. QuerySwVersionByDeviceID takes an explicit id.
        /// </summary>
        public static TwwaReasonCodeEnum QuerySwVersion([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QuerySwVersion(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_QueryHardwareVersion, whose name differs from this method's.
        /// </summary>
        public static TwwaReasonCodeEnum QueryHwVersion([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryHardwareVersion(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Device-id form of QueryHwVersion, forwarding to TWWA_QueryHardwareVersionByDeviceID.
        /// </summary>
        public static TwwaReasonCodeEnum QueryHwVersionByDeviceID([In]UInt16 nDeviceID, [In][Out]StringBuilder strBuffer,
                                            [In]UInt16 nBufferSize, [In]string strModel=null)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryHardwareVersionByDeviceID(nDeviceID, strBuffer, nBufferSize, strModel);
            }
            return retCode;
        }

        /// <summary>
        /// drivers is filled by ref for the current device.
        /// </summary>
        public static TwwaReasonCodeEnum QueryDriverVersions(ref TWWADEVICEDRIVERS drivers)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryDriverVersions(ref drivers);
            }
            return retCode;
        }

        /// <summary>
        /// Device-id form of QueryDriverVersions. The model defaults to null.
        /// </summary>
        public static TwwaReasonCodeEnum QueryDriverVersionsByDeviceID([In]UInt16 nDeviceID, ref TWWADEVICEDRIVERS drivers, [In]string strModel=null)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryDriverVersionsByDeviceID(nDeviceID, ref drivers, strModel);
            }
            return retCode;
        }

        /// <summary>
        /// ip is filled by ref. The wrapper does not format or check the address.
        /// </summary>
        public static TwwaReasonCodeEnum QueryIPAddress(ref TWWAIPADDR ip)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryIPAddress(ref ip);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_SIMGetNetworkID, with nBufferSize passed through unchecked.
        /// </summary>
        public static TwwaReasonCodeEnum GetSIMNetworkID([In][Out]StringBuilder strBuffer, [In]UInt16 nBufferSize)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMGetNetworkID(strBuffer, nBufferSize);
            }
            return retCode;
        }

        /// <summary>
        /// Both native calls below run inside one lock hold, so no other locked call can run
        /// between the first query and the retry.
        /// </summary>
        public static TwwaReasonCodeEnum GetSIMStatus(ref Byte nStatus)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMGetStatus(ref nStatus);
                // nStatus is tested whatever the first return code was. If it equals 8, the query
                // runs exactly once more, and the second call's code and status replace the first.
                // For example, if the first call leaves 8 and the second leaves 3, the caller gets
                // 3 and the second code. A second 8 is returned as is.
                if (nStatus == 8)
                {
                    retCode = TWWAInterop.TWWA_SIMGetStatus(ref nStatus);
                }
            }
            return retCode;
        }

        /// <summary>
        /// Current code first, then new code, forwarded in that order as plain strings.
        /// </summary>
        public static TwwaReasonCodeEnum ChangeSIMLockPassword([In] string szCurrentLockCode, [In] string szNewLockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMLockChangePassword(szCurrentLockCode, szNewLockCode);
            }
            return retCode;
        }

        /// <summary>
        /// The lock code is forwarded as given under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum DisableSIMLock([In] string szLockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMLockDisable(szLockCode);
            }
            return retCode;
        }

        /// <summary>
        /// Same string pass-through as DisableSIMLock, calling the enable entry instead.
        /// </summary>
        public static TwwaReasonCodeEnum EnableSIMLock([In] string szLockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMLockEnable(szLockCode);
            }
            return retCode;
        }

        /// <summary>
        /// The builder comes with no size argument, so its capacity, set by the caller, is the only
        /// size information this call carries.
        /// </summary>
        public static TwwaReasonCodeEnum GetSIMLockStatus([In][Out]StringBuilder szLockCode, ref Byte nStatus)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMLockStatus(szLockCode, ref nStatus);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_SIMLock with the code string as given.
        /// </summary>
        public static TwwaReasonCodeEnum LockSIM([In] string szLockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMLock(szLockCode);
            }
            return retCode;
        }

        /// <summary>
        /// SimAuth is passed by ref, so native changes to it are copied back to the caller.
        /// </summary>
        public static TwwaReasonCodeEnum SetSIMAuthentication(ref TwwaSIMAuthenicationStruct SimAuth)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMSetAuthentication(ref SimAuth);
            }
            return retCode;
        }

        /// <summary>
        /// The unlock code is forwarded as given.
        /// </summary>
        public static TwwaReasonCodeEnum UnlockSIM([In] string szUnlockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMUnlock(szUnlockCode);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_MEPUnlock with the code string unchanged.
        /// </summary>
        public static TwwaReasonCodeEnum UnlockMEP([In] string szUnlockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_MEPUnlock(szUnlockCode);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_MEPUnlockPUK with the code string unchanged.
        /// </summary>
        public static TwwaReasonCodeEnum UnlockMEPPUK([In] string szUnlockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_MEPUnlockPUK(szUnlockCode);
            }
            return retCode;
        }

        /// <summary>
        /// PUK code first, then the unlock code, in the same order as the parameters.
        /// </summary>
        public static TwwaReasonCodeEnum UnlockSIMPUK([In] string szPukCode, [In] string szUnlockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SIMUnlockPUK(szPukCode, szUnlockCode);
            }
            return retCode;
        }

        /// <summary>
        /// The message count comes back as a Byte, so this layer can represent at most 255
        /// messages.
        /// </summary>
        public static TwwaReasonCodeEnum RefreshSMS(UInt32 nRetrieveflag, ref Byte nMessageCount)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SmsRefresh(nRetrieveflag, ref nMessageCount);
            }
            return retCode;
        }

        /// <summary>
        /// Starts the message walk. SMSMsg is filled by ref.
        /// </summary>
        public static TwwaReasonCodeEnum GetFirstSMS(ref TwwaSMSMsgStruct SMSMsg)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SMSGetFirst(ref SMSMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Continues from GetFirstSMS. The lock is released between calls, so another thread can
        /// interleave.
        /// </summary>
        public static TwwaReasonCodeEnum GetNextSMS(ref TwwaSMSMsgStruct SMSMsg)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SMSGetNext(ref SMSMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Address and text are forwarded as given. No length check is done here.
        /// </summary>
        public static TwwaReasonCodeEnum SendSMS([In] string szAddress, [In] string szData)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SMSSend(szAddress, szData);
            }
            return retCode;
        }

        /// <summary>
        /// Two flags come back from one locked call.
        /// </summary>
        public static TwwaReasonCodeEnum IsSMSCapable(ref Boolean pbMTCapable, ref Boolean pbMOCapable)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SMSCapable(ref pbMTCapable, ref pbMOCapable);
            }
            return retCode;
        }

        /// <summary>
        /// The message is chosen by a UInt16 index forwarded unchecked.
        /// </summary>
        public static TwwaReasonCodeEnum DeleteSMS([In] UInt16 nIndex)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SMSDelete(nIndex);
            }
            return retCode;
        }

        /// <summary>
        /// bStopAtFirst and the port type go in, and the count comes back as a Byte, so at most 255
        /// can be reported. The devices themselves are read through GetFirstDetectedDevice and
        /// GetNextDetectedDevice.
        /// </summary>
        public static TwwaReasonCodeEnum DetectDevices([In]UInt32 nPortType, [In] bool bStopAtFirst, ref Byte nDetectedCount)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_DetectDevices(nPortType, bStopAtFirst, ref nDetectedCount);
            }
            return retCode;
        }

        /// <summary>
        /// Reads the first entry of the detection results. DetectedDevice is filled by ref.
        /// </summary>
        public static TwwaReasonCodeEnum GetFirstDetectedDevice(ref TwwaDetectedDeviceStruct DetectedDevice)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetFirstDetectedDevice(ref DetectedDevice);
            }
            return retCode;
        }

        /// <summary>
        /// Continues the detected-device walk. It is not atomic with the First call.
        /// </summary>
        public static TwwaReasonCodeEnum GetNextDetectedDevice(ref TwwaDetectedDeviceStruct DetectedDevice)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetNextDetectedDevice(ref DetectedDevice);
            }
            return retCode;
        }

        /// <summary>
        /// Takes no lock, so it can run during another thread's locked call.
        /// </summary>
        public static TwwaReasonCodeEnum SetPapChapSettings([In] bool bEnablePap, [In] bool bEnableChap)
        {
            return TWWAInterop.TWWA_SetPapChapSettings(bEnablePap, bEnableChap);
        }

        /// <summary>
        /// The mode comes back as a raw Int32, unconverted.
        /// </summary>
        public static TwwaReasonCodeEnum GetRatMode(ref Int32 nRatMode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_GetRatMode(ref nRatMode);
            }
            return retCode;
        }

        /// <summary>
        /// The mode is forwarded as a raw Int32 with no range check here.
        /// </summary>
        public static TwwaReasonCodeEnum SetRatMode([In] Int32 nRatMode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_SetRatMode(nRatMode);
            }
            return retCode;
        }

        public static TwwaReasonCodeEnum IsValidMobileBroadbandDevice(string deviceInfo, ref bool validDevice, bool adapterNamePassed = false)
        {
            // The FAIL default is overwritten on both paths, by the native result or by the catch.
            TwwaReasonCodeEnum retCode = TwwaReasonCodeEnum.TWWAERR_FAIL;
            try
            {
                // Takes no lock. Any exception from the interop call, including
                // DllNotFoundException or EntryPointNotFoundException, is turned into TWWAERR_FAIL
                // instead of propagating. validDevice then holds whatever it held when the
                // exception was thrown.
                retCode = TWWAInterop.TWWA_IsValidMobileBroadbandDevice(deviceInfo, ref validDevice, adapterNamePassed);
            }
            catch (Exception)
            {
                retCode = TwwaReasonCodeEnum.TWWAERR_FAIL;
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_QueryLocationAreaCode. The value comes back as an int by ref.
        /// </summary>
        public static TwwaReasonCodeEnum GetLocationAreaCode(ref int nLaC)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryLocationAreaCode(ref nLaC);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_QueryPrimaryScramblingCode. The value comes back as a uint by ref.
        /// </summary>
        public static TwwaReasonCodeEnum GetPrimaryScaramblingCode(ref uint nPSC)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryPrimaryScramblingCode(ref nPSC);
            }
            return retCode;
        }

        /// <summary>
        /// plmnlist is filled by ref under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum QueryPreferredPLMNList(ref TWWAPREFPLMNLIST plmnlist)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryPreferredPLMNList(ref plmnlist);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_QueryCellId with an int by ref.
        /// </summary>
        public static TwwaReasonCodeEnum GetCellId(ref int nCellId)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryCellId(ref nCellId);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards to TWWA_QueryServiceType. The int is returned unconverted.
        /// </summary>
        public static TwwaReasonCodeEnum GetServiceType(ref int ServiceType)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryServiceType(ref ServiceType);
            }
            return retCode;
        }

        /// <summary>
        /// The code is a UInt32 forwarded unchecked.
        /// </summary>
        public static TwwaReasonCodeEnum CDMAMslUnlock([In] UInt32 nUnlockCode)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_CDMAMslUnlock(nUnlockCode);
            }
            return retCode;
        }

        /// <summary>
        /// Takes no arguments and forwards under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum CDMAMslLock()
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_CDMAMslLock();
            }
            return retCode;
        }

        /// <summary>
        /// ActivateDevice is passed by ref, so native changes are copied back.
        /// </summary>
        public static TwwaReasonCodeEnum CDMAActivate(ref TwwaActivateDeviceStruct ActivateDevice)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_CDMAActivate(ref ActivateDevice);
            }
            return retCode;
        }

        /// <summary>
        /// The flag is written by ref under the lock.
        /// </summary>
        public static TwwaReasonCodeEnum CDMAIsActivated(ref bool bActivated)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_CDMAIsActivated(ref bActivated);
            }
            return retCode;
        }

        /// <summary>
        /// Forwards under the lock, so the reset waits for any locked call in progress.
        /// </summary>
        public static TwwaReasonCodeEnum ResetDevice()
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_ResetDevice();
            }
            return retCode;
        }
        
        /// <summary>
        /// The enum is cast to int for the native call. Nothing here stores fpCallback, so the
        /// delegate must stay reachable elsewhere while native code may still invoke it.
        /// </summary>
        public static TwwaReasonCodeEnum RegisterCallback(ENUM_CB_DATA_TYPE eRegisterType, MBSSNotificationDelegate fpCallback)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_RegisterCallback((int)eRegisterType, fpCallback);
            }
            return retCode;
        }
        
        #endregion

        #region Firmware_Library TWWA library API(ignore case)
        /// <summary>
        /// Takes no lock, unlike the debug-log setters above.
        /// </summary>
        public static TwwaReasonCodeEnum SetDiagnosticLog(string szLogFileName, UInt32 nLevel)
        {
            return TWWAInterop.TWWA_SetDiagnosticLog(szLogFileName, nLevel);
        }

        /// <summary>
        /// Device-id form of QueryIMEI. szModel defaults to null, and nBufferSize passes through
        /// unchecked.
        /// </summary>
        public static TwwaReasonCodeEnum QueryIMEIByDeviceID([In]UInt16 nDeviceID, [In][Out]StringBuilder strBuffer,
                                   [In]UInt16 nBufferSize, [In]string szModel = null)
        {
            TwwaReasonCodeEnum retCode;
            lock (twwaApiCallLock)
            {
                retCode = TWWAInterop.TWWA_QueryIMEIByDeviceID(nDeviceID, strBuffer, nBufferSize, szModel);
            }
            return retCode;
        }
        #endregion
    }
}
