using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LicenseServerStandIn;
using ProductLicensing;
using Xunit;

namespace ProductLicensing.Tests
{
    public class ProductLicenseTests
    {
        private const string ProductReference = "DrawingNotes";

        [Fact]
        public void CheckLicense_StandInRefuses_ReportsInvalidWithServerMessage()
        {
            var server = new StandInServer();
            server.Start();
            try
            {
                var info = new ProductLicense().CheckLicense(server.Url + "/", "activation", ProductReference, "3f2a9c1b7d4e");

                Assert.False(info.LicenseValid);
                Assert.Equal(StandInServer.REFUSED, info.LicenseResponseMessage);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// The product check ignores case: "drawingnotes" passes it and fails later on the empty
        /// domain list. #MACHINE# becomes this computer's name, so the last case passes the machine
        /// check and fails only on its past expiry date.
        /// </summary>
        [Theory]
        [InlineData("", "The server returned an empty response while checking license. Please try again...")]
        [InlineData("{\"result\":\"success\",\"product_ref\":\"OtherProduct\"}", "The provided license is invalid for this product")]
        [InlineData("{\"result\":\"success\",\"product_ref\":\"drawingnotes\",\"registered_domains\":[]}", "The license is not registered to this computer. Please activate the license first.")]
        [InlineData("{\"result\":\"success\",\"product_ref\":\"DrawingNotes\",\"registered_domains\":[{\"registered_domain\":\"OTHER-PC - [user]\"}]}", "The license is not registered to this computer. Please de-activate and then activate on this system")]
        [InlineData("{\"result\":\"success\",\"product_ref\":\"DrawingNotes\",\"registered_domains\":[{\"registered_domain\":\"#MACHINE# - [user]\"}],\"date_expiry\":\"2020-01-31\"}", "The provided license is expired.")]
        public void CheckLicense_RefusesReply(string reply, string expectedMessage)
        {
            // The using block closes the listener after each case.
            using (var server = new ReplyServer(reply.Replace("#MACHINE#", Environment.MachineName)))
            {
                var info = new ProductLicense().CheckLicense(server.Url, "activation", ProductReference, "3f2a9c1b7d4e");

                Assert.False(info.LicenseValid);
                Assert.Equal(expectedMessage, info.LicenseResponseMessage);
            }
        }

        /// <summary>
        /// Answers every request on a free loopback port with one fixed reply.
        /// </summary>
        private sealed class ReplyServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public string Url { get; }

            public ReplyServer(string reply)
            {
                // Port 0 asks the system for a free port. The TcpListener is stopped at once so
                // that HttpListener can bind that port.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();

                // HttpListener prefixes must end in "/", which is why Url carries one.
                Url = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // The loop runs in the background and serves the same body to every request until
                // Dispose closes the listener.
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        var context = await _listener.GetContextAsync();
                        var body = Encoding.UTF8.GetBytes(reply);
                        context.Response.ContentType = "application/json";
                        // The length is set before writing, so even an empty body arrives as a
                        // complete zero-length response.
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
