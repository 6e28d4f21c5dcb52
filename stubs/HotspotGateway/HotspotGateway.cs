// Stand-in for a hotspot's sign-in gateway (a sign-in service, not rebuilt): the smart-client
// login the GIS tasks speak (a WISPAccessGatewayParam Redirect on the portal page, the credential
// POST answered by an AuthenticationReply, the logoff answered by a LogoffReply). It listens on
// this machine only: plain HTTP on one port, HTTPS (the given certificate) on another. Until a
// login succeeds every page is the portal page; after it, ProbePath answers ProbeResponse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace sydeTix.Stubs.HotspotGateway
{
    public sealed class HotspotGateway : IDisposable
    {
        public const string ProbePath = "/probe";
        public const string ProbeResponse = "You are on the Internet";
        private readonly TcpListener _http = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpListener _https = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 _certificate;
        private readonly string _userName;
        private readonly string _password;
        public volatile bool LoggedIn;
        public readonly List<string> Requests = new List<string>();

        public HotspotGateway(string userName, string password, X509Certificate2 certificate)
        {
            _userName = userName;
            _password = password;
            _certificate = certificate;
            _http.Start();
            _https.Start();
            Serve(_http, false);
            Serve(_https, true);
        }

        public string HttpRoot { get { return "http://127.0.0.1:" + ((IPEndPoint)_http.LocalEndpoint).Port; } }
        public string HttpsRoot { get { return "https://localhost:" + ((IPEndPoint)_https.LocalEndpoint).Port; } }
        public string ProbeUrl { get { return HttpRoot + ProbePath; } }

        private void Serve(TcpListener listener, bool secure)
        {
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(client, secure));
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(TcpClient client, bool secure)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (secure)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(_certificate);
                        stream = ssl;
                    }
                    string method, path, body;
                    ReadRequest(stream, out method, out path, out body);
                    lock (Requests) Requests.Add(method + " " + path);
                    int status;
                    string page = Page(method, path, body, out status);
                    byte[] bytes = Encoding.UTF8.GetBytes(page);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " OK\r\nContent-Type: text/html\r\nContent-Length: "
                        + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        private static void ReadRequest(Stream stream, out string method, out string path, out string body)
        {
            var line = new StringBuilder();
            var lines = new List<string>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                if (b == '\n')
                {
                    string text = line.ToString().TrimEnd('\r');
                    line.Clear();
                    if (text.Length == 0) break;
                    lines.Add(text);
                }
                else line.Append((char)b);
            }
            string[] first = lines[0].Split(' ');
            method = first[0];
            path = first[1];
            int length = 0;
            foreach (string header in lines)
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(header.Substring(15).Trim());
            }
            var data = new byte[length];
            for (int read = 0; read < length;)
                read += stream.Read(data, read, length - read);
            body = Encoding.UTF8.GetString(data);
        }

        private string Page(string method, string path, string body, out int status)
        {
            status = 200;
            if (method == "POST" && path.StartsWith("/login"))
            {
                var form = Form(body);
                string user, password;
                LoggedIn = form.TryGetValue("UserName", out user) && user == _userName
                    && form.TryGetValue("Password", out password) && password == _password;
                return Envelope("AuthenticationReply", 120, LoggedIn ? 50 : 100,
                    "<LogoffURL>" + HttpsRoot + "/logoff</LogoffURL>");
            }
            if (path.StartsWith("/logoff"))
            {
                LoggedIn = false;
                return Envelope("LogoffReply", 130, 150, "");
            }
            if (LoggedIn && path.StartsWith(ProbePath))
            {
                return "<html><body>" + ProbeResponse + "</body></html>";
            }
            return "<html><body>"
                + Envelope("Redirect", 100, 0, "<AccessProcedure>1.0</AccessProcedure><AccessLocation>stand-in</AccessLocation>"
                    + "<LocationName>Stand-in gateway</LocationName><LoginURL>" + HttpsRoot + "/login</LoginURL>"
                    + "<AbortLoginURL>" + HttpsRoot + "/abort</AbortLoginURL>")
                + "</body></html>";
        }

        private static string Envelope(string message, int type, int code, string fields)
        {
            return "<!--<?xml version=\"1.0\" encoding=\"UTF-8\"?><WISPAccessGatewayParam><" + message + ">"
                + "<MessageType>" + type + "</MessageType><ResponseCode>" + code + "</ResponseCode>" + fields
                + "</" + message + "></WISPAccessGatewayParam>-->";
        }

        private static Dictionary<string, string> Form(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        public void Dispose()
        {
            _http.Stop();
            _https.Stop();
        }
    }
}
