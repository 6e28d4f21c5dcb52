// Stand-in for the RTN server (the real-time network report server, not in the tree), on this
// machine only: the TCP key exchange (an HTTP POST of json={"Meta","Sequence","X","Y"} with the
// client's P-521 public point, answered with the server's point, both ends deriving the shared
// AES key as SHA-256 of the agreed secret) and the DNS side (UDP queries whose labels carry the
// encrypted report parts; each is answered with 127.0.0.1, and a report whose parts have all come
// is decrypted into Reports).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace sydeTix.Stubs.RTNServer
{
    public sealed class RTNServer : IDisposable
    {
        private readonly HttpListener _http = new HttpListener();
        private readonly UdpClient _dns = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly Dictionary<string, byte[]> _keys = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string[]> _parts = new Dictionary<string, string[]>();
        public readonly List<string> Reports = new List<string>();
        public readonly string KeyExchangeUrl;

        public RTNServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            KeyExchangeUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/eccdh/";
            probe.Stop();
            _http.Prefixes.Add(KeyExchangeUrl);
            _http.Start();
            new Thread(ServeKeys) { IsBackground = true }.Start();
            new Thread(ServeDns) { IsBackground = true }.Start();
        }

        public string DnsServer { get { return "127.0.0.1:" + ((IPEndPoint)_dns.Client.LocalEndPoint).Port; } }

        private static string Hex66(BigInteger value)
        {
            var bytes = value.ToByteArray();
            var padded = new byte[Math.Max(66, bytes.Length)];
            bytes.CopyTo(padded, padded.Length - bytes.Length);
            return string.Concat(padded.Select(b => b.ToString("x2")));
        }

        private void ServeKeys()
        {
            while (_http.IsListening)
            {
                try
                {
                    var ctx = _http.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    string meta = Regex.Match(body, "\"Meta\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value;
                    string x = Regex.Match(body, "\"X\"\\s*:\\s*\"([0-9a-fA-F]+)\"").Groups[1].Value;
                    string y = Regex.Match(body, "\"Y\"\\s*:\\s*\"([0-9a-fA-F]+)\"").Groups[1].Value;

                    var curve = NistNamedCurves.GetByName("P-521");
                    var domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H, curve.GetSeed());
                    var generator = new ECKeyPairGenerator();
                    generator.Init(new ECKeyGenerationParameters(domain, new SecureRandom()));
                    var pair = generator.GenerateKeyPair();
                    var agreement = new ECDHBasicAgreement();
                    agreement.Init(pair.Private);
                    var client = curve.Curve.CreatePoint(new BigInteger(x, 16), new BigInteger(y, 16));
                    var secret = agreement.CalculateAgreement(new ECPublicKeyParameters(client, domain)).ToByteArray();
                    var padded = new byte[Math.Max(66, secret.Length)];
                    secret.CopyTo(padded, padded.Length - secret.Length);
                    using (var sha = SHA256.Create())
                    {
                        lock (_keys) _keys[meta] = sha.ComputeHash(padded);
                    }

                    var q = ((ECPublicKeyParameters)pair.Public).Q.Normalize();
                    var reply = Encoding.UTF8.GetBytes("{\"X\":\"" + Hex66(q.AffineXCoord.ToBigInteger()) + "\", \"Y\":\"" + Hex66(q.AffineYCoord.ToBigInteger()) + "\"}");
                    ctx.Response.ContentLength64 = reply.Length;
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private void ServeDns()
        {
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] query = _dns.Receive(ref from);
                    var labels = new List<string>();
                    int at = 12;
                    while (query[at] != 0)
                    {
                        labels.Add(Encoding.ASCII.GetString(query, at + 1, query[at]));
                        at += query[at] + 1;
                    }
                    Take(labels);
                    var answer = new List<byte>(query.Take(at + 5));
                    answer[2] = 0x81; answer[3] = 0x80; answer[7] = 1;
                    answer.AddRange(new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 0, 0, 4, 127, 0, 0, 1 });
                    _dns.Send(answer.ToArray(), answer.Count, from);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Labels: the part's hex, "sequence-part-parts", the client, then the suffix.
        /// </summary>
        private void Take(List<string> labels)
        {
            int mark = labels.FindIndex(l => Regex.IsMatch(l, "^\\d+-\\d+-\\d+$"));
            string[] numbers = labels[mark].Split('-');
            string client = labels[mark + 1];
            byte[] data = Enumerable.Range(0, string.Concat(labels.Take(mark)).Length / 2)
                .Select(i => Convert.ToByte(string.Concat(labels.Take(mark)).Substring(i * 2, 2), 16)).ToArray();
            byte[] key;
            lock (_keys)
            {
                if (!_keys.TryGetValue(client, out key)) return;
            }
            string text;
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key, data.Take(16).ToArray()))
            {
                text = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
            string id = client + "/" + numbers[0];
            lock (Reports)
            {
                string[] parts;
                if (!_parts.TryGetValue(id, out parts))
                    _parts[id] = parts = new string[int.Parse(numbers[2])];
                parts[int.Parse(numbers[1])] = text;
                if (parts.All(p => p != null))
                    Reports.Add(string.Concat(parts));
            }
        }

        public void Dispose()
        {
            _http.Stop();
            _dns.Close();
        }
    }
}
