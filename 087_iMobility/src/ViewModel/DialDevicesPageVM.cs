/*
 * Lists the dial-up/ISDN devices reported by the dial SDK, marks the one the SDK reports as
 * selected, and lets the user make another device preferred. Init sets the status to initializing
 * and queues loading onto the dial dispatcher. If loading fails, init finishes without touching
 * the list; otherwise devices are enumerated there and handed back through the base view-model
 * dispatcher, which fills DeviceList and completes init. Setting a preferred device writes it to
 * the SDK and recomputes each listed device's IsActive flag by name.
 */
using System;
using System.Collections.Generic;
using iMobility.Model;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.DialSDK;
using sydeTix.BasicStructs;

namespace iMobility.ViewModel
{
    internal class DialDevicesPageVM : DevicesViewModel
    {
        private readonly DialMgr _dialSDK = new DialMgr();

        public DialDevicesPageVM() : base(sydeTix.Constants.EnumMediaType.Dial)
        {
        }

        protected override void Init()
        {
            FormStatus = EnumFormStatus.INITIALIZING;
            // BeginInvoke returns at once, so SDK loading and enumeration run later on the dial
            // dispatcher's thread, not on the caller's.
            App.DialDispatcher.BeginInvoke(new Action(DelayedInit));
        }

        private void DelayedInit()
        {
            var success = DialUtil.Instance.LoadDial();
            if (!success)
            {
                // On load failure the parameterless FinishInit runs, so DeviceList keeps whatever
                // it held before.
                BaseViewModel.Dispatcher.BeginInvoke(new Action(FinishInit));
                return;
            }
            InitDevices();
        }

        private void InitDevices()
        {
            var noOfDevices = _dialSDK.GetDeviceCount();
            _log.Info("No of Dial/ISDN devices found : {0}", noOfDevices);
            var deviceList = new List<DialDevice>();
            string name = null;
            string type = null;
            DialDevice activeDevice = null;
            try
            {
                for (var i = 0; i < noOfDevices; i++)
                {
                    // The name and type locals are overwritten on each pass through these out
                    // parameters.
                    _dialSDK.GetRasDevice(i, out name, out type);
                    var device = new DialDevice
                    {
                        DeviceID = new AdapterId(name),
                        DeviceName = name,
                        DeviceType = type,
                        IsAllowed = true,
                        MediaType = sydeTix.Constants.EnumMediaType.Dial
                    };
                    deviceList.Add(device);
                    _log.Info("Device {0} : {1}",i, device.DeviceName);
                }
                if (deviceList.Count > 0)
                {
                    CDialupDeviceInfo selectedCDevice;
                    _dialSDK.GetSelectedDevice(out selectedCDevice);
                    // Matching is exact and case-sensitive, so a name differing only in letter
                    // case counts as no match.
                    activeDevice = deviceList.Find(o => o.DeviceName.Equals(selectedCDevice.DeviceName, StringComparison.Ordinal));
                    if (activeDevice != null)
                    {
                        activeDevice.IsActive = true;
                    }
                    else
                    {
                        // When the SDK's selection is absent from the list, the first enumerated
                        // device is made active and written back to the SDK as selected.
                        activeDevice = deviceList[0];
                        activeDevice.IsActive = true;
                        SetPreferredDevice(activeDevice);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is only logged; devices collected before it are still handed on
                // below.
                _log.Error(e);
            }
            // Invoke blocks this thread until the list has been filled on the other dispatcher.
            BaseViewModel.Dispatcher.Invoke(new Action<List<DialDevice>, DialDevice>(FinishInit), deviceList, activeDevice);
        }

        private void FinishInit(List<DialDevice> deviceList, DialDevice selectedDevice)
        {
            // Clearing first keeps a repeated init from duplicating entries.
            DeviceList.Clear();
            deviceList.ForEach(device => DeviceList.Add(device));
            FinishInit();
        }

        public override void SetPreferred()
        {
            if (SelectedDevice != null)
            {
                // The cast requires the selected item to be a DialDevice.
                SetPreferredDevice((DialDevice) SelectedDevice);
                FormStatus = EnumFormStatus.PREFERRED_DEVICE_SET;
            }
        }

        private void SetPreferredDevice(DialDevice dialDevice)
        {
            if (dialDevice != null)
            {
                CDialupDeviceInfo cDevice = new CDialupDeviceInfo
                {
                    DeviceName = dialDevice.DeviceName,
                    DeviceType = dialDevice.DeviceType
                };
                _dialSDK.SetSelectedDevice(cDevice);
                _log.Info("Preferred Device set to {0}", dialDevice.IsActive);
                UpdateActiveStateInList(dialDevice);
            }
        }

        private void UpdateActiveStateInList(DialDevice dialDevice)
        {
            foreach (var item in DeviceList)
            {
                // Each item is reassigned, so a previously active device is cleared unless its
                // name matches.
                item.IsActive = item.DeviceName.Equals(dialDevice.DeviceName, StringComparison.Ordinal);
            }
        }
    }
}
