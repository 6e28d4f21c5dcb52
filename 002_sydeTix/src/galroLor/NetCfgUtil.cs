/*
 * Reads the characteristics flags of every network-class component through the COM INetCfg API and
 * returns them keyed by bind name, for use in virtual-adapter checks. Ole32Methods supplies
 * CoCreateInstance to create the configuration object. GetAdapterCharacteristicsInfoTable
 * initializes it, queries the network device class and enumerates components one at a time with
 * GetFirstComponent and GetNextComponent, releasing the COM objects as it goes. Failures are
 * caught and logged inside, leaving the table with whatever was collected, possibly nothing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using sydeTix.Logger;

namespace sydeTix.galroLor
{

    /// <summary>
    /// P/Invoke wrapper for CoCreateInstance; the returned HRESULT is 0 on success, and
    /// CLSCTX_INPROC_SERVER requests an in-process server.
    /// </summary>
    internal class Ole32Methods
    {
        public const uint CLSCTX_INPROC_SERVER = 1;

        [DllImport("ole32.Dll", EntryPoint = "CoCreateInstance")]
        public static extern uint CoCreateInstance(ref Guid clsid,
            [MarshalAs(UnmanagedType.IUnknown)] object inner,
            uint context,
            ref Guid uuid,
            [MarshalAs(UnmanagedType.IUnknown)] out object rReturnedComObject);
    }

    //Module to return the INetCfg adapter characteristics

    internal partial class NetCfgUtil
    {
        /// <summary>
        /// Gets the characteristics of each network adapter (keyed by bind name)
        /// from the Network Config Settings as returned by the INetCfg components
        /// </summary>
        public static Dictionary<string, int> GetAdapterCharacteristicsInfoTable()
        {
            IAppLog _log = new AppLog();
            _log.TraceEnter();

            Dictionary<string, int> adapterTable = new System.Collections.Generic.Dictionary<string, int>();

            //Retrieve adapter characteristincs from NetcfgBind APIs, not from Registry

            INetCfg pNetCfg = null;
            object obj = null;

            try
            {
                uint res;
                adapterTable.Clear();
                // A nonzero HRESULT means the object could not be created; the empty table is
                // returned, and the finally block finds nothing to release.
                res = Ole32Methods.CoCreateInstance(ref NetCfgGuid.CLSID_CNetCfg, null, Ole32Methods.CLSCTX_INPROC_SERVER, ref NetCfgGuid.IID_INetCfg, out obj);
                if (res != 0)
                {
                    _log.Error("GetAdapterCharacteristicsInfoTable failed to create instance of INetCfg; retVal={0}", res);
                    return adapterTable;
                }

                // get a pointer to the INetCfg interface
                pNetCfg = obj as INetCfg;

                // Initialize the INetCfg pointer to make it usable
                pNetCfg.Initialize(IntPtr.Zero);


                //used to get INetCfg interface that (later) enables to enumerate components
                object objComp = new object();
                // Restricts enumeration to the network adapter device class, so protocols and
                // services are not included.
                pNetCfg.QueryNetCfgClass(ref NetCfgGuid.GUID_DEVCLASS_NET, ref NetCfgGuid.IID_INetCfgClass, out objComp);

                //retrieves INetCfg interface that is used to enumerate all network bindings,
                //like the Bindings tab in the Advanced Network Configuration Settings
                INetCfgClass pncc = objComp as INetCfgClass;

                //parameter to enumerate only adapters (components used by devices),
                //network services, or network protocols
                object objEnum = new object();
                pncc.EnumComponents(out objEnum);
                IEnumNetCfgComponent pencc = objEnum as IEnumNetCfgComponent;

                if (pencc != null)
                {
                    INetCfgComponent pIComp = null;

                    int hr = NetCfgUtil.GetFirstComponent(pencc, ref pIComp);
                    // The loop ends when Next returns a nonzero code, such as S_FALSE once no
                    // components remain, or when it yields no component.
                    while (hr == 0 && pIComp != null)
                    {
                        string szAdapter;
                        int bindResult = pIComp.GetBindName(out szAdapter);
                        int characteristics = 0;
                        int resultCharacteristic = pIComp.GetCharacteristics(ref characteristics);
                        // A component is recorded only when both its bind name and its
                        // characteristics were read; if a bind name repeats, the first value is
                        // kept.
                        if (bindResult == 0 && resultCharacteristic == 0)
                        {
                            if (!adapterTable.ContainsKey(szAdapter.ToString()))
                            {
                                adapterTable.Add(szAdapter.ToString(), characteristics);
                            }
                        }
                        IntPtr p = default(IntPtr);
                        p = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(szAdapter.ToString());
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(p);
                        
                        // Each component is released before the next is fetched, because
                        // GetNextComponent overwrites the reference.
                        Marshal.FinalReleaseComObject(pIComp);

                        hr = NetCfgUtil.GetNextComponent(pencc, ref pIComp);
                    }

                    if (pencc != null)
                    {
                        Marshal.FinalReleaseComObject(pencc);
                        pencc = null;
                    }

                    if (objEnum != null)
                    {
                        Marshal.FinalReleaseComObject(objEnum);
                        objEnum = null;
                    }
                }
                

                //Free
                if (pncc != null)
                {
                    Marshal.FinalReleaseComObject(pncc);
                    pncc = null;
                }
                if (objComp != null)
                {
                    Marshal.FinalReleaseComObject(objComp);
                    objComp = null;
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                _log.Error("Exception : {0}", strMessage);
            }
            finally
            {
                _log.Verbose("Done - Adapter characteristics table count={0}", adapterTable.Count);

                // Uninitialize pairs with the Initialize call above and runs before the final
                // release of the configuration object.
                if (pNetCfg != null)
                {
                    pNetCfg.Uninitialize();
                    Marshal.FinalReleaseComObject(pNetCfg);
                    pNetCfg = null;
                }
                if (obj != null)
                {
                    Marshal.FinalReleaseComObject(obj);
                    obj = null;
                }
            }
            _log.Info("Adapter table count {0}", adapterTable.Count);
            _log.TraceExit();
            return adapterTable;
       
        }
       
       /// <summary>
       /// Rewinds the enumerator and fetches one component, returning Next's HRESULT; the reference
       /// is set to null when nothing was fetched.
       /// </summary>
       private static int GetFirstComponent(IEnumNetCfgComponent pencc, ref INetCfgComponent ppncc)
       {
           int result;
           int pceltFetched = 0;
           ppncc = null;
           pencc.Reset();
           object temp = new object();
           result = pencc.Next(1, out temp, out pceltFetched);

           ppncc = temp as INetCfgComponent;
           return result;
       }
      
      /// <summary>
      /// Same as GetFirstComponent but without the rewind, so it continues from the enumerator's
      /// current position and must follow a GetFirstComponent call.
      /// </summary>
      private static int GetNextComponent(IEnumNetCfgComponent pencc, ref INetCfgComponent ppncc)
       {
           int result;
           int pceltFetched = 0;
           ppncc = null;
           object temp = new object();
           result = pencc.Next(1, out temp, out pceltFetched);

           ppncc = temp as INetCfgComponent;

           return result;
       }
    }
}
