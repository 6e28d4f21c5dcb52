/*
 * Simulates the operating-system network layer with files, so that several applications, each with
 * its own owner name, can share state. A marker file per media and owner in the Media folder means
 * that media is in use. ConnectedNetwork.txt holds the name of the connected network, and
 * Networks.txt lists the available networks, one colon-separated line each. GetNetworks parses
 * that list, keeps only networks on media this owner has in use, marks the one named in the
 * connection file as connected, and caches the result for GetConnectedNetwork to search. Public
 * methods share one lock, and because .NET monitors are reentrant, Connect can call
 * GetConnectedNetwork and Disconnect while holding it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace ConflictDetection.Shared
{
	public class OpSys : IOpSys
	{
                private readonly string _connectedNetworkFilename;
                private readonly IAppLog _log;
                private readonly string _owner;
                /// <summary>
                /// Full path of this owner's marker file for each of the three media, built once in
                /// the constructor.
                /// </summary>
                private readonly Dictionary<EnumMediaType, string> _mediaEnabledFilenames;

                /// <summary>
                /// In-process lock that serializes this instance's file access and cache updates.
                /// </summary>
                private object _syncRoot = new object();
                /// <summary>
                /// The last list built by GetNetworks; it stays null until the first call, and
                /// GetConnectedNetwork resolves names against it.
                /// </summary>
                NetworkInfo[] _networks;

                public OpSys(IAppLog log, string owner)
                {
                        _log = log;
                        _owner = owner;
                        _log.Info("starting OpsSys");

                        // A failure to create the folder is only logged, so later file operations
                        // in that folder can fail.
                        if (!Directory.Exists(ConflictDetectionConsts.MediaDir))
                        {
                                _log.Info("Creating Dir {0}", ConflictDetectionConsts.MediaDir);
                                try
                                {
                                        Directory.CreateDirectory(ConflictDetectionConsts.MediaDir);
                                }
                                catch (Exception exp)
                                {
                                        _log.Error(exp);
                                }
                        }

                        _connectedNetworkFilename = Path.Combine(ConflictDetectionConsts.MediaDir, @"ConnectedNetwork.txt");

                        _mediaEnabledFilenames = new Dictionary<EnumMediaType, string>();
                        // Only these three media have entries, so UseMedia and IsMediaInUse throw
                        // KeyNotFoundException for any other value.
                        _mediaEnabledFilenames[EnumMediaType.Ethernet] = MediaFileName("eth");
                        _mediaEnabledFilenames[EnumMediaType.WiFi] = MediaFileName("wifi");
                        _mediaEnabledFilenames[EnumMediaType.MobileData] = MediaFileName("mb");
                }

                ~OpSys()
                {
                }

                public void UseMedia(EnumMediaType media, bool enable)
                {
                        lock (_syncRoot)
                        {
                                string filename = _mediaEnabledFilenames[media];
                                if (enable)
                                {
                                        // Only the file's existence matters to IsMediaInUse and
                                        // IsOtherManagersRunning; its content is arbitrary.
                                        File.WriteAllText(filename, "x");
                                }
                                else
                                {
                                        // File.Delete ignores a file that does not exist, so
                                        // disabling twice is harmless.
                                        File.Delete(filename);
                                }
                        }
                }

                public bool IsMediaInUse(EnumMediaType media)
                {
                        bool exists;

                        lock (_syncRoot)
                        {
                                exists = File.Exists(_mediaEnabledFilenames[media]);
                        }
                        return exists;
                }

                public string Connect(NetworkInfo network)
                {
                        string reason = null;

                        lock (_syncRoot)
                        {
                                // Any current connection is dropped before the new one is checked.
                                var oldNetwork = GetConnectedNetwork();
                                if (oldNetwork != null)
                                {
                                        Disconnect(oldNetwork);
                                }

                                // TEMPORARY: simulate Owner stuff. Note that in actual implementation it may not be possible to disconnect without getting admin rights
                                if (!string.IsNullOrEmpty(network.Owner))
                                {
                                        // A network with an owner can only be joined by an OpSys
                                        // created with that same owner name, while networks
                                        // without an owner skip both checks. The returned string
                                        // is the refusal reason, and null means success.
                                        if (network.Owner != _owner)
                                        {
                                                reason = string.Format("Only {0} can connect to {1}!", network.Owner, network.Name);
                                                return reason;
                                        }

                                        if (network.IsExclusive)
                                        {   // Check if other managers running
                                                // An exclusive network is refused whenever the media
                                                // folder holds another owner's marker for the same
                                                // media.
                                                if (IsOtherManagersRunning(network.Media))
                                                {
                                                        reason = string.Format("Other connection managers are running!", network.Owner, network.Name);
                                                        return reason;
                                                }
                                        }
                                }


                                // Recording the name is what makes the network connected; the next
                                // GetNetworks marks it Connected.
                                File.WriteAllText(_connectedNetworkFilename, network.Name);
                        }

                        return reason;
                }

                public void Disconnect(NetworkInfo network)
                {
                        lock (_syncRoot)
                        {
                                // Deleting the single connection file drops whatever is connected,
                                // and File.Delete ignores a missing file.
                                File.Delete(_connectedNetworkFilename);
                        }
                }

                public NetworkInfo GetConnectedNetwork()
                {
                        lock (_syncRoot)
                        {
                                string filename = _connectedNetworkFilename;
                                try
                                {
                                        if (!File.Exists(_connectedNetworkFilename))
                                        {
                                                return null;
                                        }

                                        // The name is matched against the list cached by the last
                                        // GetNetworks, so a name missing from that list yields
                                        // null. Before any list exists, the null array makes the
                                        // foreach throw, and the catch below returns null.
                                        string name = File.ReadAllText(filename);
                                        foreach (NetworkInfo network in _networks)
                                        {
                                                if (network.Name == name)
                                                {
                                                        return network;
                                                }
                                        }

                                        return null;
                                }
                                catch
                                {
                                        return null;
                                }
                        }
                }

                /// <summary>
                /// Nothing to do here, because GetNetworks rereads the list file on every call.
                /// </summary>
                public void RefreshNetworks()
                {
                }

                public NetworkInfo[] GetNetworks()
                {
                        lock (_syncRoot)
                        {
                                // Resolved against the previous list before it is replaced below,
                                // so on the very first call no network is marked connected.
                                var connected = GetConnectedNetwork();
                                string connectedName = (connected == null) ? null : connected.Name;
                                TextReader reader = null;
                                // Up to ten back-to-back attempts to open the list file. If all of
                                // them fail, an empty array is returned and the cache keeps its
                                // old value.
                                for (int i = 0; i < 10; i++)
                                {
                                        try
                                        {
                                                reader = new StreamReader(ConflictDetectionConsts.NetworksFilename);
                                                break;
                                        }
                                        catch { }
                                }
                                if (reader == null)
                                {
                                        return new NetworkInfo[] { };
                                }

                                var networks = new List<NetworkInfo>();
                                while (true)
                                {
                                        string line = reader.ReadLine();
                                        if (line == null)
                                        {
                                                break;
                                        }

                                        // Turn colon-delimited string into list of strings
                                        line = line.Trim();
                                        if (line != string.Empty)
                                        {
                                                char[] colon = new char[] { ':' };
                                                // Format is name[:media[:flag...]]. For example,
                                                // "CorpNet : Ethernet : owner=AppA : Exclusive :
                                                // 8021x" yields CorpNet on Ethernet, owned by AppA,
                                                // exclusive and 802.1X; whitespace around each field
                                                // is trimmed.
                                                string[] parts = line.Split(colon);
                                                for (int i = 0; i < parts.Length; i++)
                                                {
                                                        parts[i] = parts[i].Trim();
                                                }
                                                string name = parts[0];
                                                // A missing or unrecognized media field falls back
                                                // to WiFi.
                                                EnumMediaType media = EnumMediaType.WiFi;
                                                if (parts.Length > 1)
                                                {
                                                        string mediaName = parts[1].Trim();
                                                        if (mediaName == "Ethernet")
                                                        {
                                                                media = EnumMediaType.Ethernet;
                                                        }
                                                        else if (mediaName == "MobileData")
                                                        {
                                                                media = EnumMediaType.MobileData;
                                                        }
                                                }
                                                string owner = string.Empty;
                                                string cndName = null;
                                                bool isExclusive = false;
                                                bool is8021x = false;
                                                bool isNonBroadcast = false;
                                                // Flags are read only from the third field on.
                                                // Unknown flags are ignored, and a repeated owner=
                                                // or cnd= keeps the last value.
                                                for (int i = 2; i < parts.Length; i++)
                                                {
                                                        var part = parts[i];
                                                        if (part.StartsWith("owner="))
                                                        {
                                                                owner = part.Substring("owner=".Length);
                                                        }
                                                        else if (part.StartsWith("cnd="))
                                                        {
                                                                cndName = part.Substring("cnd=".Length);
                                                        }
                                                        else if (part == "Exclusive")
                                                        {
                                                                isExclusive = true;
                                                        }
                                                        else if (part == "8021x")
                                                        {
                                                                is8021x = true;
                                                        }
                                                        else if (part == "NB")
                                                        {
                                                                isNonBroadcast = true;
                                                        }
                                                }


                                                // Networks on media this owner has not enabled are
                                                // left out of both the result and the cache.
                                                if (IsMediaInUse(media))
                                                {
                                                        // The name alone decides the state, so two lines
                                                        // with the connected name would both be marked
                                                        // Connected.
                                                        ConnectionState state = (name == connectedName) ? ConnectionState.Connected : ConnectionState.Disconnected;
                                                        var network = new NetworkInfo(name, media, state, owner, isExclusive, cndName, is8021x, isNonBroadcast);
                                                        networks.Add(network);
                                                }
                                        }
                                }
                                reader.Close();

                                // GetConnectedNetwork searches this cache on its next call.
                                _networks = networks.ToArray();
                                return _networks;
                        }
                }

                private bool IsOtherManagersRunning(EnumMediaType media)
                {
                        lock (_syncRoot)
                        {
                                // The prefix of this owner's marker file ("eth", "wifi" or "mb").
                                string mediaName = Path.GetFileName(_mediaEnabledFilenames[media]).Split('_')[0];
                                // Matches every owner's marker for this media, including this
                                // owner's own, so more than one file means at least one other
                                // owner. For example, wifi_AppA_Enabled and wifi_AppB_Enabled give
                                // 2, so the method returns true.
                                string query = string.Format("{0}_*_Enabled", mediaName);
                                string[] files = Directory.GetFiles(ConflictDetectionConsts.MediaDir, query);
                                return files.Length > 1;
                        }
                }

                private string MediaFileName(string prefix)
                {
                        // For example, owner AppA with prefix wifi gives wifi_AppA_Enabled inside
                        // the Media folder.
                        string mediaName = string.Format("{0}_{1}_Enabled", prefix, _owner);
                        return Path.Combine(ConflictDetectionConsts.MediaDir, mediaName);
                }
	}
}
