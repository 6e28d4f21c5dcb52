/*
 * Loads DSL network settings once, at construction, from the device SDK cache into bindable
 * properties: the names of all adapters, the name of the active adapter and the DSL service name.
 * The window binds to these properties. CommitChanges writes only the service name back; this
 * class never writes SelectedDSLDevice back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;

namespace iMobility.ViewModel
{
    class DSLNetworksVM : BaseViewModel
    {
        #region Data members

        private static readonly IAppLog _log = new AppLog("", true);

        private string _selectedServiceName;

        private string _selectedDSLDevice;

        private List<String> _dslDeviceList = new List<string>();

        #endregion

        #region Properties

        public string SelectedDSLDevice
        {
            get { return _selectedDSLDevice; }
            set
            {
                SetValue<string>(ref _selectedDSLDevice, value, () => this.SelectedDSLDevice);
            }
        }

        public string SelectedServiceName
        {
            get { return _selectedServiceName; }
            set
            {
                SetValue<string>(ref _selectedServiceName, value, () => this.SelectedServiceName);
            }
        }

        public List<String> DSLDeviceList
        {
            get { return _dslDeviceList; }
            set
            {
                SetValue<List<String>>(ref _dslDeviceList, value, () => this.DSLDeviceList);
            }
        }

        #endregion

        #region Constructor

        internal DSLNetworksVM()
        {
            InitDSLNetworks();
        }

        #endregion

        /// <summary>
        /// Reads all three values before assigning anything, so if a read throws, no property is
        /// set. The exception is logged and the view model stays at its defaults.
        /// </summary>
        private void InitDSLNetworks()
        {
            try
            {
                List<CDSLDeviceInfo> dslList;
                SdkCache.Device.GetDSLAdapterList(out dslList);
                string strSvcName;
                SdkCache.Device.GetDSLServiceName(out strSvcName);

                CDSLDeviceInfo activeAdapter;
                SdkCache.Device.GetActiveDSLAdapter(out activeAdapter);

                // With no active adapter, SelectedDSLDevice stays null.
                if (null != activeAdapter)
                {
                    SelectedDSLDevice = activeAdapter.DeviceName;
                }
                SelectedServiceName = strSvcName;


                if (null != dslList)
                {
                    foreach (CDeviceInfo info in dslList)
                    {
                        // Names go straight into the backing list, so no change notification is
                        // raised for DSLDeviceList. This is fine because filling finishes inside
                        // the constructor, before any binding reads the list.
                        _dslDeviceList.Add(info.DeviceName);
                    }
                }

            }
            catch (Exception e) { _log.Error(e); }
        }

        /// <summary>
        /// Writes the service name even if the user never changed it.
        /// </summary>
        public void CommitChanges()
        {
            SdkCache.Device.SetDSLServiceName(this.SelectedServiceName);
        }

    }
}
