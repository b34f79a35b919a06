/*
 * Runs a small HttpListener on a free loopback port that echoes the method and body on /echo and
 * returns 404 elsewhere. Against it, the tests check that RESTClient's GetAsync and PostSync
 * report success with the body as Message. They also check that a 404, and a port nobody listens
 * on, report failure with an explanatory message.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lib.Network;

namespace Lib.Network.Tests
{
    public class RESTClientTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port; the listener is stopped at once so
        /// HttpListener can bind that number.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Answers /echo with the request's method and body, anything else with 404.
        private static HttpListener StartServer(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once the listener is stopped or disposed at the end
                    // of a test, and the catch then ends the loop.
                    try { context = await listener.GetContextAsync(); }
                    catch { return; }
                    // The body is read before routing, so a POST body is echoed and a GET gives an
                    // empty one, hence "GET:".
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    if (context.Request.Url.AbsolutePath == "/echo")
                    {
                        var bytes = Encoding.UTF8.GetBytes($"{context.Request.HttpMethod}:{body}");
                        context.Response.OutputStream.Write(bytes);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    // Closing the response sends it; a 404 goes out with an empty body.
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public async Task GetAndPostReturnTheBody()
        {
            var port = FreePort();
            using var server = StartServer(port);
            using var client = new RESTClient(false);
            // With BaseAddress set, the relative path "echo" resolves against the test server.
            client.Init(http => http.BaseAddress = new Uri($"http://127.0.0.1:{port}/"));

            var get = await client.GetAsync("echo");
            Assert.True(get.Success, get.Message);
            Assert.Equal("GET:", get.Message);

            // The JSON text comes back unchanged after "POST:", showing PostSync sends the string
            // as given.
            var post = client.PostSync("echo", "{\"a\":1}");
            Assert.True(post.Success, post.Message);
            Assert.Equal("POST:{\"a\":1}", post.Message);
        }

        [Fact]
        public async Task NotFoundAndClosedPortReturnTheError()
        {
            var port = FreePort();
            using (var server = StartServer(port))
            using (var client = new RESTClient(false))
            {
                // This client was never given a BaseAddress, so an absolute URL is used.
                var missing = await client.GetAsync($"http://127.0.0.1:{port}/missing");
                Assert.False(missing.Success);
                Assert.Contains("404", missing.Message);
            }

            // The server was disposed when the block above ended, so nothing listens on the port
            // and the connection fails.
            using var closed = new RESTClient(false);
            var refused = closed.PostSync($"http://127.0.0.1:{port}/echo", "{}");
            Assert.False(refused.Success);
            Assert.StartsWith("PostSync error.", refused.Message);
        }
    }
}
