// Local stand-in for the licence server (003 LicenseClient, 005 licence-manager GETs) and the analytics server (001): refuses every licence call, keeps analytics posts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LicenseServerStandIn
{
    /// <summary>
    /// One analytics record as received: the collection from the query and the JSON body.
    /// </summary>
    public class AnalyticsPost
    {
        public string Collection;
        public string Body;
    }

    /// <summary>
    /// Answers on http://127.0.0.1:port/. Licence routes never hand out a signed licence, lease
    /// or licence list; a challenge hands out a nonce, which grants nothing.
    /// </summary>
    public class StandInServer
    {
        public const string REFUSED = "Refused by local stand-in";

        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        public List<AnalyticsPost> AnalyticsPosts { get; } = new List<AnalyticsPost>();

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public StandInServer(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add(Url + "/");
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) { body = reader.ReadToEnd(); }

            int status = 200;
            string reply = "";
            string contentType = "application/json";

            if (path == "/api/v1/auth/challenge")
            {
                reply = "{\"success\":true,\"challenge\":{\"nonce\":\"" + Guid.NewGuid().ToString("N") + "\"}}";
            }
            else if (path.StartsWith("/api/v1/"))
            {
                reply = "{\"success\":false,\"message\":\"" + REFUSED + "\"}";
            }
            else if (request.QueryString["slm_action"] != null)
            {
                reply = "{\"result\":\"error\",\"message\":\"" + REFUSED + "\",\"error_code\":60}";
            }
            else if (path == "/new" && request.HttpMethod == "POST")
            {
                lock (AnalyticsPosts) { AnalyticsPosts.Add(new AnalyticsPost { Collection = request.QueryString["collection"], Body = body }); }
            }
            else if (path == "/ip")
            {
                // Public-address echo: answers with the caller's own address.
                contentType = "text/plain";
                reply = request.RemoteEndPoint.Address.ToString();
            }
            else
            {
                status = 404;
            }

            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, status);

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }
    }
}
