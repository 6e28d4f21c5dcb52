/*
 * Keeps per-media enable settings for one owner in the registry, mirrors them into an IOpSys, and
 * passes network changes on to a single registered callback. The constructor starts a
 * NetworkUpdater, reads the Ethernet, WiFi and MobileData values under the owner's key and pushes
 * them to the OS layer, so the two start in agreement. EnableMedia and CheckRegistryChanges keep
 * the cached dictionary, the registry and the OS layer in step. Connect, Disconnect, EnableMedia
 * and RegisterNetworksUpdate ask the updater for a refresh so that a notification follows. The
 * updater's thread calls OnNetworksUpdate, which forwards to whatever callback was stored last.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.BasicStructs;

namespace ConflictDetection.Shared
{
	public class AppFramework : IAppFramework
	{
                private readonly IAppLog _log;
                private readonly IOpSys _opsys;
                private readonly NetworkUpdater _networkUpdater;

                private readonly string RegistryMediaKey;
                /// <summary>
                /// Last known enabled flag for each of the three media, filled at construction and
                /// updated by EnableMedia and CheckRegistryChanges; CheckRegistryChanges compares
                /// fresh registry reads against it.
                /// </summary>
                private Dictionary<EnumMediaType, bool> _mediaRegistry = new Dictionary<EnumMediaType, bool>();
                /// <summary>
                /// Set by EnableMedia so the next CheckRegistryChanges reports true once; volatile
                /// so a poller on another thread sees the write.
                /// </summary>
                private volatile bool _registryChanged = false;
                /// <summary>
                /// Single subscriber: null until RegisterNetworksUpdate runs, and each later call
                /// replaces it rather than adding to it.
                /// </summary>
                private OnNetworksUpdateDelegate _onNetworksUpdate;

                public AppFramework(IAppLog log, string owner, IOpSys opsys)
		{
                        _log = log;
                        _opsys = opsys;

                        // Start networkUpdater
                        _networkUpdater = new NetworkUpdater(log, OnNetworksUpdate, opsys);

                        // The key must be set before GetMediaRegistry below, because
                        // IsMediaEnabled reads it. The updater thread is already running at this
                        // point, but it only talks to the OS layer and the null-checked callback.
                        RegistryMediaKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ConflictDetection\" + owner + @"\Media\";

                        _mediaRegistry = GetMediaRegistry();
                        // Pushes the registry state into the OS layer so both match from the
                        // start.
                        UseMedia(_mediaRegistry);
                }

                public bool IsMediaEnabled(EnumMediaType media)
                {
                        string name = media.ToString();
                        // A fresh object acts as a sentinel. Registry.GetValue returns it by
                        // reference when the key exists but the value name does not, and returns
                        // null when the key itself is missing; both cases mean disabled.
                        object defaultValue = new object();
                        try
                        {
                                object val = Registry.GetValue(RegistryMediaKey, name, defaultValue);
                                if ((val == null) || (val == defaultValue))
                                {
                                        return false;
                                }
                                // A value stored as another type, such as a DWORD, makes this cast
                                // throw, and the catch turns that into false. Any string other
                                // than "0" counts as enabled, so "1" or "yes" both return true.
                                string sval = (string)val;
                                return sval != "0";
                        }
                        catch (Exception ex)
                        {
                                _log.Error("IsMediaEnabled: GetRegistry({0}:{1}={2})", RegistryMediaKey, name);
                                _log.Error(ex);
                                return false;
                        }
                }

                public void EnableMedia(EnumMediaType media, bool enable)
                {
                        // The steps run in a fixed order: registry, cache, OS layer, flag,
                        // refresh. An exception in any step is logged and skips the remaining
                        // steps, but the earlier ones stay done.
                        try
                        {
                                // Write registry
                                string name = media.ToString();
                                // Written as a string so that IsMediaEnabled's string cast
                                // succeeds when the value is read back.
                                string val = enable ? "1" : "0";
                                _log.Info("EnableMedia: SetRegistry({0}:{1})", RegistryMediaKey, name, val);
                                Registry.SetValue(RegistryMediaKey, name, val);

                                // Set Registry
                                _mediaRegistry[media] = enable;
                                
                                // Update OS
                                _opsys.UseMedia(media, enable);

                                // Next time we want to check if Registry has changed
                                _registryChanged = true;

                                // Refresh Networks
                                _networkUpdater.Refresh();
                        }
                        catch (Exception ex)
                        {
                                _log.Error(ex);
                        }
                }

                public bool CheckRegistryChanges()
                {
                        // A change made through EnableMedia is reported here once, without
                        // rereading the registry. Clearing the flag makes the following call fall
                        // through to the real comparison.
                        if (_registryChanged)
                        {
                                _registryChanged = false;
                                return true;
                        }

                        bool hasChanged = false;
                        // Otherwise all three values are reread and only the ones that differ from
                        // the cache are applied. For example, if WiFi is cached as true and the
                        // registry now holds "0", the cache becomes false, UseMedia(WiFi, false)
                        // is called and the method returns true.
                        Dictionary<EnumMediaType, bool> newMediaRegistry = GetMediaRegistry();
                        foreach (EnumMediaType media in new EnumMediaType[] { EnumMediaType.Ethernet, EnumMediaType.WiFi, EnumMediaType.MobileData })
                        {
                                bool? newEnabled = newMediaRegistry[media];
                                if ((newEnabled != _mediaRegistry[media]) && newEnabled.HasValue)
                                {
                                        hasChanged = true;
                                        _mediaRegistry[media] = newEnabled.Value;
                                        _opsys.UseMedia(media, newEnabled.Value);
                                }
                        }

                        return hasChanged;
                }


                public string Connect(NetworkInfo network)
                {
                        // The reason text from the OS layer is passed back unchanged, and the
                        // refresh runs even when the connect was refused.
                        var reason = _opsys.Connect(network);
                        _networkUpdater.Refresh();
                        return reason;
                }

                public void Disconnect(NetworkInfo network)
                {
                        _opsys.Disconnect(network);
                        _networkUpdater.Refresh();
                }

                public void RegisterNetworksUpdate(OnNetworksUpdateDelegate onNetworksUpdate)
                {
                        _onNetworksUpdate = onNetworksUpdate;
                        // Forces the updater to notify on its next pass, so a new subscriber gets
                        // an initial update even if nothing changed.
                        _networkUpdater.Refresh();
                }

                private Dictionary<EnumMediaType, bool> GetMediaRegistry()
                {
                        var mediaRegistry = new Dictionary<EnumMediaType, bool>();
                        mediaRegistry[EnumMediaType.Ethernet] = IsMediaEnabled(EnumMediaType.Ethernet);
                        mediaRegistry[EnumMediaType.WiFi] = IsMediaEnabled(EnumMediaType.WiFi);
                        mediaRegistry[EnumMediaType.MobileData] = IsMediaEnabled(EnumMediaType.MobileData);
                        return mediaRegistry;
                }

                private void UseMedia(Dictionary<EnumMediaType,bool> mediaRegistry)
                {
                        foreach (var item in mediaRegistry)
                        {
                                _opsys.UseMedia(item.Key, item.Value);
                        }
                }

                private void OnNetworksUpdate()
                {
                        // The updater thread can fire before any callback is registered, because
                        // it starts inside the constructor.
                        if (_onNetworksUpdate != null)
                        {
                                _onNetworksUpdate.Invoke();
                        }
                }

                public void RefreshNetworks()
                {
                        _opsys.RefreshNetworks();
                }

                public NetworkInfo[] GetNetworks()
                {
                        // Asks the OS layer directly rather than reading the updater's cached
                        // list.
                        return _opsys.GetNetworks();
                }
	}
}
