/*
 * Picks and records the preferred adapter for one media type within the adapter collection given
 * to its constructor. AutoSelectDevice ranks the candidates with FindPreferredAdapter and passes
 * the winner to SetPreferredDevice. SetPreferredDevice moves the IsPreferred flag, writes the
 * choice to the configuration store and dispatches a PreferredAdapterSelectedEvent.
 * GetPreferredDevice reads the stored choice back from the same store, keyed by the media type
 * name in upper case.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using sydeTix.ConfigMgr;
using sydeTix.AdapterCommon.Events;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.GenericMediaHandler
{
    public class AbstractDeviceSelector : IAbstractDeviceSelector
    {
        protected sydeTix.Logger.IAppLog _log;     
        protected EnumMediaType _mediaType = EnumMediaType.Undefined;  
        /// <summary>
        /// The collection whose adapters SetPreferredDevice marks. FindPreferredAdapter and
        /// AutoSelectDevice instead work on the list they are passed.
        /// </summary>
        protected AdapterCollection _adapterList = null;

        public EnumMediaType MediaType
        {
            get { return _mediaType; }
        }

        public AbstractDeviceSelector(EnumMediaType mediaType, AdapterCollection adapterList)
        {
            _mediaType = mediaType;
            _adapterList = adapterList;
            _log = new AppLog("", true); 
        }

        /// <summary>
        /// Starts with the first adapter and walks the rest. An adapter already flagged preferred
        /// wins at once. Otherwise later or near-simultaneous arrivals replace the candidate. A
        /// null or empty list gives null.
        /// </summary>
        protected virtual GenericAdapter FindPreferredAdapter(List<GenericAdapter> listAdapters)
        {
            GenericAdapter retVal = null;
            if (null != listAdapters && listAdapters.Count > 0)
            {
                List<GenericAdapter>.Enumerator deviceEnum = listAdapters.GetEnumerator();
                deviceEnum.MoveNext();
                retVal = deviceEnum.Current;
                while (deviceEnum.MoveNext())
                {
                    if (retVal.IsPreferred)
                        break;

                    if (deviceEnum.Current.IsPreferred)
                    {
                        retVal = deviceEnum.Current;
                        break;
                    }

                    // The challenger replaces the candidate if it arrived later, or less than 2
                    // seconds earlier. Example: candidate at t=5 s and challenger at t=4 s gives 5
                    // < 6, so the challenger wins. A challenger at t=3 s gives 5 < 5, which is
                    // false, so it loses.
                    if (retVal.DeviceInfo.ArrivalDateTime < deviceEnum.Current.DeviceInfo.ArrivalDateTime.AddSeconds(2))
                    {
                        // An external candidate is never replaced by an internal challenger. Any
                        // other pairing lets the challenger in.
                        if ((!retVal.DeviceInfo.IsExternal) || (deviceEnum.Current.DeviceInfo.IsExternal))
                        {
                            retVal = deviceEnum.Current;
                        }
                    }
                }
            }

            if (null == retVal)
            {
                _log.Info("Returning null preferred adapter");
            }
            else
            {
                _log.Info("Returning preferred adapter with id {0}", retVal.DeviceInfo.Id);
            }
            return retVal;
        }

        protected virtual void SelectDevice(GenericAdapter adapter)
        {
            SetPreferredDevice(adapter.DeviceInfo.Id);
        }

        /// <summary>
        /// Returns the adapter FindPreferredAdapter chose, whatever SetPreferredDevice reported. A
        /// null or empty list returns null and changes nothing.
        /// </summary>
        public virtual GenericAdapter AutoSelectDevice(List<GenericAdapter> listAdapters)
        {
            if (null != listAdapters && listAdapters.Count > 0)
            {
                _log.Info("Calling FindPreferredAdapter() and SelectDevice()");
                GenericAdapter adapter = FindPreferredAdapter(listAdapters);

                SelectDevice(adapter);

                return adapter;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Flags the adapter with this id and media type as preferred and clears the flag on every
        /// other adapter. It returns true when a match exists, even if the match was already
        /// preferred.
        /// </summary>
        public virtual bool SetPreferredDevice(AdapterId adapterId)
        {
            if (null == adapterId)
            {
                _log.Error("Cannot set preferred adapter for {0} - Null AdapterId received.", _mediaType);
                return false;
            }

            Boolean bRetVal = false;
            GenericAdapter oldPreferredAdapter = null;

            // Mark Preferred Devices in the latest list
            if (null != _adapterList)
            {
                foreach (GenericAdapter adapter in _adapterList.AdapterList)
                {
                    if (adapter.DeviceInfo.Id == adapterId && adapter.DeviceInfo.Media == _mediaType)
                    {
                        // Only a change of preference writes the configuration and fires the
                        // event, so repeating the call for the current choice has no side effects.
                        // A failed configuration write is only logged; the flag is still set and
                        // true is returned.
                        if (false == adapter.IsPreferred)
                        {                           
                            bool result = ConfigManager.ConfigManagerInstance.SetActiveAdapter(adapterId,
                                                _mediaType.ToString().ToUpper(),
                                                adapter.DeviceInfo.Description);
                            if (false == result)
                            {
                                _log.Error("Failed to set preferred adapter {0} in the user preferences", adapterId);
                            }

                            adapter.IsPreferred = true;

                            FirePreferredAdapterSelectedEvent(_mediaType, adapterId, adapter.DeviceInfo.FriendlyName);
                        }

                        bRetVal = true;
                    }
                    else if (true == adapter.IsPreferred)
                    {
                        // Remembers the adapter whose flag was just cleared, so the previous
                        // choice can be restored if the requested id is not found. If several
                        // adapters were flagged, only the last one is remembered.
                        oldPreferredAdapter = adapter;
                        adapter.IsPreferred = false;
                    }
                }
                // No adapter matched, so the earlier preference is put back rather than leaving
                // the list without a preferred adapter.
                if ((false == bRetVal) && (null != oldPreferredAdapter))
                {
                    // Use the already set preferred device
                    oldPreferredAdapter.IsPreferred = true;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Reads the stored preference for this media type. Any exception is logged and null is
        /// returned.
        /// </summary>
        public virtual AdapterId GetPreferredDevice()
        {
            AdapterId adapterId = null;
            try
            {
                adapterId = ConfigManager.ConfigManagerInstance.GetAvailableNetworksAdapter(_mediaType.ToString().ToUpper());
                _log.Info("Preferred Adapter for media {0} - {1}", _mediaType, adapterId);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return adapterId;
        }

        protected virtual void FirePreferredAdapterSelectedEvent(EnumMediaType mediaType, AdapterId adapterId, string adapterName)
        {
            string eventName = "SetPreferredAdapter";
            MobilityEngineEventDispatcher.DispatchEvent(new PreferredAdapterSelectedEvent(eventName, adapterId, adapterName, mediaType));
        }
    }
}
