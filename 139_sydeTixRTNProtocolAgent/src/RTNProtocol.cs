using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.RTNProtocolAgent
{
    /// <summary>
    /// Real-time network reports: each connection step and each connection failure goes to the RTN
    /// server as a short record (what happened, the media, network name, access point and adapter),
    /// sent on a worker thread. The record is encrypted with the key shared with the server
    /// (elliptic-curve key exchange over TCP with the server's KeyExchange URL, then kept in the
    /// user preferences) and carried as DNS name queries under the configured HostnameSuffix, which
    /// also pass a hotspot before its login. The configuration is the active profile's
    /// RTNConfig.xml (its Custom copy first); without one, or with DisableRTN set, nothing is sent.
    /// </summary>
    public sealed class RTNProtocol
    {
        private const string ConfigFile = "RTNConfig.xml";
        /// <summary>
        /// Plain text bytes per query: 48 bytes encrypt to 64 and with the IV make 160 hex
        /// characters, which leaves room in a 253 character name for the suffix.
        /// </summary>
        private const int PartSize = 48;
        private const int LabelSize = 63;

        public static readonly RTNProtocol RTNProtocolInstance = new RTNProtocol();

        private readonly IAppLog _log = new AppLog("RTNProtocolAgent: ", true);
        private readonly Queue<string> _pending = new Queue<string>();
        private readonly AutoResetEvent _queued = new AutoResetEvent(false);
        private RTNConfig _config;
        private string _sharedKey;
        private string _clientId;
        private int _sequence;
        private volatile bool _running;
        private Thread _worker;

        private RTNProtocol()
        {
        }

        public void Initialize()
        {
            if (_running)
            {
                return;
            }
            if (ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientRegistryPath, Consts.RegistryKeyDisableRTN) == 1)
            {
                _log.Info("RTN disabled by the registry");
                return;
            }
            _config = LoadConfig();
            if (_config == null || _config.CDNSConfig == null || string.IsNullOrEmpty(_config.CDNSConfig.HostnameSuffix))
            {
                _log.Info("no RTN configuration in the profile, RTN is off");
                return;
            }
            _clientId = new string(Environment.MachineName.ToLowerInvariant().Where(char.IsLetterOrDigit).Take(LabelSize).ToArray());
            if (!ConfigManager.ConfigManagerInstance.GetRTNSymmetricKey(out _sharedKey))
            {
                _sharedKey = null;
            }
            _running = true;
            _worker = ManagedThread.CreateThread("RTNProtocol", Run);
            _worker.IsBackground = true;
            _worker.Start();
        }

        public void UnInitialize()
        {
            _running = false;
            _queued.Set();
            if (_worker != null)
            {
                _worker.Join(5000);
                _worker = null;
            }
            lock (_pending)
            {
                _pending.Clear();
            }
        }

        public void SendAsyncRTNRequest(OpenMobileNetwork network, GenericAdapter adapter, ConnectionState state, AuthenticationInfo authInfo)
        {
            Queue(new RTNParams { Network = network, Adapter = adapter, AuthInfo = authInfo }, "S", state.ToString());
        }

        public void SendConnectionFailureRTNRequests(OpenMobileNetwork network, GenericAdapter adapter, ConnectionFailure failure)
        {
            Queue(new RTNParams { Network = network, Adapter = adapter }, "F", failure.ToString());
        }

        private void Queue(RTNParams rtnParams, string kind, string what)
        {
            if (!_running)
            {
                return;
            }
            lock (_pending)
            {
                _pending.Enqueue(BuildMessage(rtnParams, kind, what));
            }
            _queued.Set();
        }

        /// <summary>
        /// "kind|what|media|network name|access point|adapter|account", '|' taken out of the values.
        /// </summary>
        internal static string BuildMessage(RTNParams rtnParams, string kind, string what)
        {
            var network = rtnParams.Network;
            var device = rtnParams.Adapter != null ? rtnParams.Adapter.DeviceInfo : null;
            var fields = new[]
            {
                kind, what,
                network != null ? network.MediaType.ToString() : device != null ? device.Media.ToString() : string.Empty,
                network != null ? network.NetworkName : string.Empty,
                network != null ? network.MacAdress : string.Empty,
                device != null ? device.MacAddress : string.Empty,
                rtnParams.AuthInfo != null ? rtnParams.AuthInfo.AuthAccountName : string.Empty
            };
            return string.Join("|", fields.Select(f => (f ?? string.Empty).Replace("|", string.Empty)));
        }

        /// <summary>
        /// One name per part of the encrypted record: its hex split into labels, then
        /// "sequence-part-parts", the client and the suffix.
        /// </summary>
        internal static List<string> BuildQueryNames(IList<string> cipherParts, int sequence, string clientId, string suffix)
        {
            var names = new List<string>();
            for (int i = 0; i < cipherParts.Count; i++)
            {
                var labels = new List<string>();
                for (int at = 0; at < cipherParts[i].Length; at += LabelSize)
                {
                    labels.Add(cipherParts[i].Substring(at, Math.Min(LabelSize, cipherParts[i].Length - at)));
                }
                labels.Add(sequence + "-" + i + "-" + cipherParts.Count);
                labels.Add(clientId);
                labels.Add(suffix.Trim('.'));
                names.Add(string.Join(".", labels));
            }
            return names;
        }

        private RTNConfig LoadConfig()
        {
            string profile = ActivePath.GetActiveProfilePath() ?? string.Empty;
            foreach (string path in new[] { Path.Combine(profile, "Custom", ConfigFile), Path.Combine(profile, ConfigFile) })
            {
                if (File.Exists(path))
                {
                    try
                    {
                        using (var reader = File.OpenText(path))
                        {
                            return (RTNConfig)new XmlSerializer(typeof(RTNConfig)).Deserialize(reader);
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error("RTN configuration {0} not read: {1}", path, e.Message);
                    }
                }
            }
            return null;
        }

        private void Run()
        {
            while (_running)
            {
                _queued.WaitOne();
                while (_running)
                {
                    string message;
                    lock (_pending)
                    {
                        if (_pending.Count == 0)
                        {
                            break;
                        }
                        message = _pending.Dequeue();
                    }
                    try
                    {
                        Send(message);
                    }
                    catch (Exception e)
                    {
                        _log.Error("RTN report not sent: {0}", e.Message);
                    }
                }
            }
        }

        private void Send(string message)
        {
            var crypto = new RTNCryptoBouncyCastleCSP();
            int sequence = Interlocked.Increment(ref _sequence);
            if (string.IsNullOrEmpty(_sharedKey) && !ExchangeKeys(crypto, sequence))
            {
                return;
            }
            var parts = new List<string>();
            var part = new StringBuilder();
            byte[] iv;
            foreach (char c in message)
            {
                if (Encoding.UTF8.GetByteCount(part.ToString() + c) > PartSize)
                {
                    parts.Add(crypto.AESEncryption(part.ToString(), _sharedKey, out iv));
                    part.Clear();
                }
                part.Append(c);
            }
            parts.Add(crypto.AESEncryption(part.ToString(), _sharedKey, out iv));
            foreach (string name in BuildQueryNames(parts, sequence, _clientId, _config.CDNSConfig.HostnameSuffix))
            {
                IPAddress answer = Resolve(name, _config.CDNSConfig.DNSResponseTimeout());
                _log.Info("RTN query {0} answered {1}", name, answer == null ? "nothing" : answer.ToString());
            }
        }

        private bool ExchangeKeys(RTNCryptoBouncyCastleCSP crypto, int sequence)
        {
            if (_config.CTCPConfig == null || string.IsNullOrEmpty(_config.CTCPConfig.KeyExchangeURL))
            {
                _log.Info("no RTN key exchange URL");
                return false;
            }
            string clientX, clientY, serverX, serverY, key;
            crypto.GetClientPublicXandY(out clientX, out clientY);
            crypto.XchangeKeys(_config.CTCPConfig.KeyExchangeURL, _clientId, sequence.ToString(), clientX, clientY, out serverX, out serverY);
            if (string.IsNullOrEmpty(serverX) || string.IsNullOrEmpty(serverY))
            {
                return false;
            }
            crypto.GenerateECCDHSharedKey(serverX, serverY, out key);
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            _sharedKey = key;
            ConfigManager.ConfigManagerInstance.SaveRTNSymmetricKey(key);
            return true;
        }

        /// <summary>
        /// Through the configured DNSServer ("host[:port]", by UDP) when there is one, else through
        /// the system's resolver; null when no address comes back within the timeout (ms).
        /// </summary>
        private IPAddress Resolve(string name, int msTimeout)
        {
            string server = _config.CDNSConfig.DNSServer;
            if (string.IsNullOrEmpty(server))
            {
                var lookup = Dns.BeginGetHostAddresses(name, null, null);
                return lookup.AsyncWaitHandle.WaitOne(msTimeout) ? Dns.EndGetHostAddresses(lookup).FirstOrDefault() : null;
            }
            string[] hostPort = server.Split(':');
            using (var udp = new UdpClient(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 53))
            {
                udp.Client.ReceiveTimeout = msTimeout;
                var query = new List<byte> { (byte)(_sequence >> 8), (byte)_sequence, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
                foreach (string label in name.Split('.'))
                {
                    query.Add((byte)label.Length);
                    query.AddRange(Encoding.ASCII.GetBytes(label));
                }
                query.AddRange(new byte[] { 0, 0, 1, 0, 1 });
                udp.Send(query.ToArray(), query.Count);
                IPEndPoint from = null;
                byte[] reply = udp.Receive(ref from);
                // the answer's address is the last four bytes of a reply holding one A record
                return (reply[3] & 0x0F) == 0 && reply[7] > 0 ? new IPAddress(reply.Skip(reply.Length - 4).ToArray()) : null;
            }
        }
    }
}
