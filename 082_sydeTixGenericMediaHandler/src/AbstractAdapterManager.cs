/*
 * Keeps the adapters of one media type and decides which of them is the active device.
 * ApplyDevicePolicy makes that choice through the selector from GetDeviceSelector. Before any user
 * is logged in it uses automatic selection. After logon it uses the stored preference and falls
 * back to automatic selection. The public methods read the shared adapter collection and move the
 * preference, either directly or round robin through SetNextAdapter, keeping _activeDeviceId in
 * step. Device changes go out through the event dispatcher, and link changes go to callbacks that
 * callers register.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using sydeTix.EventDispatchAndSink;
using sydeTix.ConfigMgr;
using sydeTix.AdapterCommon.Events;
using AdapterCommonEvents = sydeTix.AdapterCommon.Events;
using sydeTix.galroLor;

using AdapterDeviceEvent = sydeTix.AdapterCommon.DeviceEventArg;



namespace sydeTix.GenericMediaHandler
{
    public abstract class AbstractAdapterManager : IAbstractAdapterManager
    {
        public abstract IAbstractDeviceEnumerator GetDeviceEnumerator();
        public abstract IAbstractDeviceSelector GetDeviceSelector();

        protected sydeTix.Logger.IAppLog _log;       
        /// <summary>
        /// Multicast delegate that RegisterLinkchangeNotification and
        /// UnRegisterLinkChangeNotification build up and OnLinkChangeNotification invokes.
        /// </summary>
        private LinkChangeNotificationDelegate _linkChangeEvent;   
        private RadioChangeDelegate _radioChangeEvent;

        protected bool _isAnyMediaLinked = false;
        protected EnumMediaType _mediaType = EnumMediaType.Undefined;
        /// <summary>
        /// Created empty by the constructor. This class never adds or removes adapters in it; it
        /// only reads them and changes their flags.
        /// </summary>
        protected AdapterCollection _availableAdapterCollection = null;       
        /// <summary>
        /// Id of the adapter in use. It stays null until ApplyDevicePolicy or SetPreferredAdapter
        /// assigns it.
        /// </summary>
        protected AdapterId _activeDeviceId = null;

		#region Abstract Functions

		
		public abstract bool Initialize();
		
		public abstract void UnInitialize(bool isStoppingService);
		
		public abstract bool StartUp();
		
		public abstract void Shutdown();

        protected abstract void CreateAdapters();

        #endregion
        #region properties
        public EnumMediaType MediaType
        {
            get { return _mediaType; }
        }

        public AdapterCollection AvailableAdapters
        {
            get { return _availableAdapterCollection; }
        }

        public AdapterId ActiveDeviceId
        {
            get { return _activeDeviceId; }
        }
        #endregion

        public AbstractAdapterManager(EnumMediaType mediaType)
        {
            _mediaType = mediaType;
            _log = new AppLog("", true);
            _availableAdapterCollection = new AdapterCollection();
        }


        /// <summary>
        /// Chooses the active device. It returns early, leaving _activeDeviceId unchanged, when
        /// there are no adapters, when no selector is available, or when automatic selection yields
        /// nothing.
        /// </summary>
        protected virtual void ApplyDevicePolicy()
        {
            if (AvailableAdapters.AdapterList.Count == 0)
            {
                _log.Info("No {0} devices to apply device policy", _mediaType);
                return;
            }
            bool isSetActiveAdapter = false;
            IAbstractDeviceSelector devSelector = GetDeviceSelector();
            if (null == devSelector)
            {
                _log.Info("Failed to get instance of DeviceSelector");
                return;
            }          

            // A null or empty username counts as not logged in, so no stored user preference is
            // consulted and the selector decides alone.
            if (string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()))
            {
                _log.Info("User is not logged in yet, calling AutoSelectDevice");
                GenericAdapter adapter = devSelector.AutoSelectDevice(_availableAdapterCollection.AdapterList);
                if (null != adapter)
                {
                    _activeDeviceId = adapter.DeviceInfo.Id;
                }
                else
                {
                    _log.Info("AutoSelectDevice returned null adapter");
                }
            }
            else
            {
                // User is logged in, check for the preferred adapter; if none is set, auto select the device.
                foreach (GenericAdapter adapter in AvailableAdapters.AdapterList)
                {
                    // By default, hard coding this to true.
                    adapter.IsSupported = true;
                    // The stored preference is re-read on every pass. When it names this adapter,
                    // SetPreferredDevice marks it preferred, and that result decides whether
                    // automatic selection is skipped. If no adapter matches, isSetActiveAdapter
                    // stays false.
                    AdapterId adapterId = devSelector.GetPreferredDevice();
                    if (null != adapterId && adapter.DeviceInfo.Id == adapterId)
                    {
                        isSetActiveAdapter = devSelector.SetPreferredDevice(adapter.DeviceInfo.Id);
                    }

                }

                // Either no adapter matched the stored preference or the selector refused it, so
                // the selector picks one from the whole list instead.
                if (false == isSetActiveAdapter)
                {
                    GenericAdapter preferredAdapter = devSelector.AutoSelectDevice(_availableAdapterCollection.AdapterList);
                    if (null == preferredAdapter)
                    {
                        _log.Info("AutoSelectDevice returned null adapter");
                        return;
                    }
                    _activeDeviceId = preferredAdapter.DeviceInfo.Id;
                    _log.Info("No default adapter set for {0}, AutoSelectDevice selected device-id {1}", _mediaType, _activeDeviceId);
                }
                else
                {
                    // The active id is read from the stored preference again rather than taken
                    // from the loop, so it reflects what the selector now reports.
                    _activeDeviceId = devSelector.GetPreferredDevice();
                    _log.Info("Preferred device-id for {0} is {1}", _mediaType, _activeDeviceId);
                }
            }
        }

        #region Public functions
        public virtual List<GenericAdapter> GetAllAdapters()
        {
            return (AvailableAdapters.AdapterList);
        }

        public virtual bool GetAdapterByID(AdapterId adapterId, out GenericAdapter msAdapter)
        {
            return AvailableAdapters.GetAdapterByID(adapterId, out msAdapter);
        }

        /// <summary>
        /// Returns the first adapter, in list order, whose IsPreferred flag is set. If none is
        /// flagged, the out value is null and the result is false.
        /// </summary>
        public virtual bool GetPreferredAdapter(out GenericAdapter msAdapter)
        {
            msAdapter = null;
            bool retVal = false;
            foreach (GenericAdapter adapter in AvailableAdapters.AdapterList)
            {
                if (true == adapter.IsPreferred)
                {
                    msAdapter = adapter;
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// On success the active id is read back through the selector's GetPreferredDevice instead
        /// of being copied from the argument. On failure, or when no selector exists,
        /// _activeDeviceId is left as it was.
        /// </summary>
        public virtual bool SetPreferredAdapter(AdapterId adapterId)
        {
            bool retVal = false;
            IAbstractDeviceSelector devSelector = GetDeviceSelector();
            if (null != devSelector)
            {
                if (true == devSelector.SetPreferredDevice(adapterId))
                {
                    _activeDeviceId = devSelector.GetPreferredDevice();
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends one MediaHandlerDeviceEvent per argument, each tagged with this manager's media
        /// type. A null or empty list sends nothing.
        /// </summary>
        protected virtual void FireDeviceChangeNotification(List<DeviceEventArg> args)
        {
            if (args != null && args.Count > 0)
            {
                foreach (DeviceEventArg arg in args)
                {
                    SendEvent(new MediaHandlerDeviceEvent(_mediaType, arg));
                }
            }
        }

        /// <summary>
        /// The delegate is combined into the multicast list. Removing it later needs an equal
        /// delegate passed to UnRegisterLinkChangeNotification.
        /// </summary>
        public void RegisterLinkchangeNotification(LinkChangeNotificationDelegate linkChangeEvent)
        {
            try
            {
                _linkChangeEvent += linkChangeEvent;
            }
            catch (Exception ex)
            {
                _log.Error("Object {0} raised {1}", ex.Source, ex.Message);
            }
        }


        public void UnRegisterLinkChangeNotification(LinkChangeNotificationDelegate linkChangeEvent)
        {
            try
            {
                _linkChangeEvent -= linkChangeEvent;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Calls every registered link callback synchronously on the caller's thread. If one
        /// callback throws, the ones after it are not reached. With nothing registered, nothing
        /// happens.
        /// </summary>
        protected void OnLinkChangeNotification(DeviceEventArg notify)
        {
            if (null != _linkChangeEvent)
            {
                _linkChangeEvent(notify);
            }
        }

        protected void OnRadioChangeNotification(DeviceEventArg notify)
        {
            if (null != _radioChangeEvent)
            {
                _radioChangeEvent(notify);
            }
        }

        /// <summary>
        /// The base implementation ignores the event; the method is virtual so that a derived
        /// manager can handle it.
        /// </summary>
        public virtual void ProcessDeviceNotifications(DeviceEvent evt)
        {

        }

        protected virtual void SendEvent(MediaHandlerEvent evt)
        {
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        /// <summary>
        /// A null argument gives false even when _activeDeviceId is itself null. Otherwise the
        /// result is the == comparison with the active id.
        /// </summary>
        public bool IsActiveDevice(AdapterId adapterId)
        {
            bool retVal = false;
            if (null != adapterId)
            {
                if (adapterId == _activeDeviceId)
                    retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Write-only property: the value is kept in _isAnyMediaLinked for derived classes to read.
        /// </summary>
        public virtual bool IsAnyMediaLinked
        {
            set { _isAnyMediaLinked = value; }
        }

        /// <summary>
        /// After logon, copies the adapter flagged as preferred into the user's configuration, but
        /// only when it differs from the active device. Without a flagged adapter it logs and does
        /// nothing. A failed write is only logged.
        /// </summary>
        public virtual void DoPostLogonUpdate()
        {
            GenericAdapter adapter = null;
            if (false == GetPreferredAdapter(out adapter))
            {
                _log.Error("DoPostLogonUpdate() failed for media {0}. " +
                    "Unable to get preferred adapter user preference will not be updated", _mediaType);
                return;
            }

            if (ActiveDeviceId != adapter.DeviceInfo.Id)
            {
                // The media key is the enum name in upper case, the same form
                // AbstractDeviceSelector uses when it reads and writes this setting.
                bool result = ConfigManager.ConfigManagerInstance.SetActiveAdapter(adapter.DeviceInfo.Id,
                    _mediaType.ToString().ToUpper(),
                    adapter.DeviceInfo.Description);
                if (false == result)
                {
                    _log.Error("Failed to update user preference settings for adapter {0} ", adapter.DeviceInfo.Id);
                }
            }
        }

        /// <summary>
        /// Moves the preference to the adapter after the current preferred one, wrapping to the
        /// start. It returns false when there are fewer than two adapters, when no adapter is
        /// flagged preferred, or when an exception is thrown.
        /// </summary>
        public virtual bool SetNextAdapter()
        {
            bool bSetNextAdapter = false;
            try
            {
                int count = AvailableAdapters.AdapterList.Count;
                if (count <= 1)
                {
                    _log.Info("Not setting next adapter for {0}, adapter count={1}", _mediaType, count);
                    return false;
                }
                GenericAdapter currAdapter = null;
                if (!GetPreferredAdapter(out currAdapter))
                {
                    _log.Error("Failed to set next adapter for {0}", _mediaType);
                    return false;
                }
                // Example with three adapters: if the preferred adapter is at index 2, the index
                // becomes 3, which is not less than the count of 3, so the choice wraps to index
                // 0.
                int index = AvailableAdapters.AdapterList.IndexOf(currAdapter);
                index = index + 1;
                if (index >= count)
                {
                    index = 0;
                }
                GenericAdapter nextAdapter = AvailableAdapters.AdapterList[index];
                bSetNextAdapter = SetPreferredAdapter(nextAdapter.DeviceInfo.Id);
                if (bSetNextAdapter)
                {
                    _log.Info("SetNextAdapter for {0} succeeded. AdapterId: {1}", _mediaType, nextAdapter.DeviceInfo.Id);
                }
                else
                {
                    _log.Info("SetNextAdapter for {0} failed", _mediaType);
                }
                return bSetNextAdapter;
                
            }
            catch (Exception ex)
            {
                _log.Error("Exception while setting next adapter for {0}", _mediaType);
                _log.Error(ex);
                bSetNextAdapter = false;
            }
            return bSetNextAdapter;
        }
        #endregion
    }
}
