// Stand-in for the ACA activation server, its token server and the profile server's activation
// confirmation (sign-in services, not rebuilt). It listens on this machine only and refuses every
// activation: a credentials migration, reissue or e-mail request is answered ServiceNotEnabled, a
// token activation gets its status serviceNotEnabled (encrypted to the key the client sent, as the
// client reads it), a device registration check answers that the device is unregistered, and an
// activation confirmation record is taken.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace sydeTix.Stubs.AcaServer
{
    public sealed class AcaServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();

        public AcaServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Root);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The server's address with a trailing slash, as the client's server settings hold it.
        /// </summary>
        public string Root { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Requests)
                {
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body);
                }
                byte[] answer = Encoding.UTF8.GetBytes(Answer(context.Request, body));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static string Answer(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod == "GET")
            {
                return "UN_REGISTERED";
            }
            if (body.StartsWith("<"))
            {
                return "OK";
            }
            Match key = Regex.Match(body, "\"key\":\"([^\"]*)\"");
            return key.Success ? TokenRefusal(key.Groups[1].Value.Replace("\\/", "/")) : "{\"result\":\"ServiceNotEnabled\"}";
        }

        /// <summary>
        /// The activation data (its status) encrypted with a new AES key, and that key encrypted
        /// with the client's RSA public key.
        /// </summary>
        private static string TokenRefusal(string publicKey)
        {
            var random = new SecureRandom();
            byte[] aesKey = new byte[16];
            random.NextBytes(aesKey);

            IAsymmetricBlockCipher rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(true, new ParametersWithRandom(PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)), random));
            byte[] decryptKey = rsa.ProcessBlock(aesKey, 0, aesKey.Length);

            var aes = new PaddedBufferedBlockCipher(new AesEngine());
            aes.Init(true, new KeyParameter(aesKey));
            byte[] data = aes.DoFinal(Encoding.UTF8.GetBytes("<ActivationTokenResponse><status>serviceNotEnabled</status></ActivationTokenResponse>"));

            return "<TokenActivationData><EncryptedActivationData>" + Convert.ToBase64String(data) +
                   "</EncryptedActivationData><DecryptKey>" + Convert.ToBase64String(decryptKey) + "</DecryptKey></TokenActivationData>";
        }
    }
}
