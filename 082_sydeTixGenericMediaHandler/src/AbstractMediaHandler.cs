/*
 * Presents one media type to the rest of the program by forwarding adapter queries, preference
 * changes, logon updates and link callback registration to an adapter manager. The base
 * constructor and Dispose leave _adapterManager null, and no forwarding method checks it, so a
 * derived handler must assign it first. State starts as UnInitialized and status as
 * ServiceShutdown; only derived classes can change either.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using sydeTix.AdapterCommon;
using sydeTix.EventDispatchAndSink;
using AdapterDeviceEventArg = sydeTix.AdapterCommon.DeviceEventArg; 

namespace sydeTix.GenericMediaHandler
{
    public abstract class AbstractMediaHandler : IAbstractMediaHandler, IDisposable
    {
        protected sydeTix.Logger.IAppLog _log;
        protected EnumMediaType _mediaType;
        /// <summary>
        /// Target of every forwarding method below. It is null until a derived class sets it.
        /// </summary>
        protected IAbstractAdapterManager _adapterManager = null;

		#region Abstract Methods
		
		public abstract bool Initialize();
		
		public abstract void UnInitialize(bool isStoppingService);
		
		public abstract bool StartUp();
		
		public abstract void Shutdown();
		
		public abstract void RefreshAdapterList();
        #endregion

        #region Properties
        public EnumMediaType MediaType
        {
            get { return _mediaType; }
        }

        public IAbstractAdapterManager AdapterManager
        {
            get { return _adapterManager; }
        }

        public EnumMediaHandlerState HandlerState { get; protected set; }

        public MediaHandlerStatus HandlerStatus { get; protected set; }
        #endregion

        public AbstractMediaHandler(EnumMediaType mediaType)
        {
            _mediaType = mediaType;
            _log = new AppLog("", true);
            _adapterManager = null;
            HandlerState = EnumMediaHandlerState.UnInitialized;
            HandlerStatus = MediaHandlerStatus.ServiceShutdown;
        }

        /// <summary>
        /// Only drops the reference to the adapter manager; nothing is shut down here.
        /// </summary>
        public void Dispose()
        {
            _adapterManager = null;
        }

        #region Public Methods

        public virtual EnumMediaHandlerState GetMediaHandlerState()
        {
            return HandlerState;
        }

        public virtual MediaHandlerStatus GetMediaHandlerStatus()
        {
            return HandlerStatus;
        }

        /// <summary>
        /// Always returns true. The list is whatever the adapter manager returns.
        /// </summary>
        public virtual bool GetAllAdapters(out List<GenericAdapter> msAdapterList)
        {
            msAdapterList = _adapterManager.GetAllAdapters();
            return true;
        }

        public virtual bool GetAdapterByID(AdapterId adapterId, out GenericAdapter msAdapter)
        {
            return _adapterManager.GetAdapterByID(adapterId, out msAdapter);
        }

        public virtual bool SetPreferredAdapter(AdapterId adapterId)
        {
            return _adapterManager.SetPreferredAdapter(adapterId);
        }

        public virtual bool GetPreferredAdapter(out GenericAdapter msAdapter)
        {
            return _adapterManager.GetPreferredAdapter(out msAdapter);

        }

        public virtual void RegisterLinkchangeNotification(LinkChangeNotificationDelegate linkChangeEvent)
        {
            _adapterManager.RegisterLinkchangeNotification(linkChangeEvent);
        }


        public virtual void UnRegisterLinkChangeNotification(LinkChangeNotificationDelegate linkChangeEvent)
        {
            _adapterManager.UnRegisterLinkChangeNotification(linkChangeEvent);
        }

        protected virtual void SendEvent(MediaHandlerEvent evt)
        {
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        public virtual bool IsAnyMediaLinked
        {
            set { _adapterManager.IsAnyMediaLinked = value; }
        }

        public virtual void DoPostLogonUpdate()
        {
            _adapterManager.DoPostLogonUpdate();
        }

        /// <summary>
        /// Wraps round to the first adapter after the last one; see
        /// AbstractAdapterManager.SetNextAdapter.
        /// </summary>
        public virtual bool SetNextAdapter()
        {
            return _adapterManager.SetNextAdapter();
        }
        #endregion
    }
}
