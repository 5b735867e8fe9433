/*
 * Runs the service's startup pass under each ProxyMode setting, with a local proxy that demands
 * Basic credentials, and checks where the diagnostic POST went. In Custom mode, whatever its case,
 * the POST should go through the proxy, carrying credentials only when the password is not blank.
 * An unknown mode should fall back to a direct POST and log a parse error. The proxy keeps every
 * request head and the in-process server records direct posts, so each case can assert on both
 * sides.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace CyviNix.Tests
{
    public class ProxyTests
    {
        [Theory]
        [InlineData("custom", "proxyuser", "secret")]
        [InlineData("Custom", "proxyuser", " ")]
        [InlineData("Bogus", "proxyuser", "secret")]
        public void PostFollowsProxyMode(string mode, string user, string password)
        {
            // Disposing both at the end stops the proxy listener and the server.
            using (var m = new Machine())
            using (var proxy = new AuthenticatingProxy())
            {
                m.Setting("ProxyMode", mode);
                m.Setting("ProxyAddress", "http://127.0.0.1");
                m.Setting("ProxyPort", proxy.Port.ToString());
                m.Setting("ProxyUserName", user);
                m.Setting("ProxyUserPassword", password);
                // Mono never sends 127.0.0.1 through a proxy, so the proxied cases name a host only
                // the proxy sees.
                var host = mode == "Bogus" ? "127.0.0.1:" + m.Port : "reporting.invalid";
                m.Setting("ApiUrl", "http://" + host + "/api");

                var log = m.RunStartupPass();

                // For the unknown mode, the test expects nothing at the proxy, exactly one direct
                // post and the fallback message.
                if (mode == "Bogus")
                {
                    Assert.Empty(proxy.Requests);
                    Assert.Single(m.Requests("POST_diagnostic"));
                    Assert.Contains("ProxyMode parse error, Http requests will work with NoProxy mode.(Valid options: NoProxy,Auto,Custom)", log);
                    return;
                }

                Assert.Empty(m.Requests("POST_diagnostic"));
                Assert.NotEmpty(proxy.Requests);
                // The request line carries the absolute URL, which is the form a client uses
                // toward an HTTP proxy.
                Assert.All(proxy.Requests, r => Assert.StartsWith("POST http://reporting.invalid/api/diagnostic HTTP/1.1", r));
                // A blank password sends no credentials, so the proxy's 407 shows up in the log.
                if (password == "secret")
                {
                    // The expected header is Base64 of "proxyuser:secret" encoded as ASCII.
                    Assert.Contains(proxy.Requests, r => r.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("proxyuser:secret"))));
                    Assert.Contains("Diagnostic data has been posted to server", log);
                }
                else
                {
                    Assert.DoesNotContain(proxy.Requests, r => r.Contains("Proxy-Authorization"));
                    Assert.Contains("ProxyAuthenticationRequired", log);
                }
            }
        }

        /// <summary>
        /// An HTTP proxy on 127.0.0.1 that asks for Basic credentials and answers 200 itself once
        /// they come; keeps each request's head.
        /// </summary>
        private sealed class AuthenticatingProxy : IDisposable
        {
            /// <summary>
            /// Port 0 picks a free loopback port, which Port reads back.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

            public AuthenticatingProxy()
            {
                _listener.Start();
                // Runs as a background thread, so an accept still pending does not keep the test
                // process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            private void Serve()
            {
                // Stopping the listener makes AcceptTcpClient throw. That ends the loop and the
                // thread without an error, and so does any failing connection.
                try
                {
                    while (true)
                    {
                        using (var client = _listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            var head = new StringBuilder();
                            // Reads one byte at a time until the blank line that ends the head,
                            // and never reads the body. A closed connection stops the loop with
                            // whatever had arrived.
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                var b = stream.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }

                            var text = head.ToString();
                            Requests.Enqueue(text);
                            // Any Basic credentials are accepted, and the proxy answers {} itself
                            // without forwarding the request. Without credentials it returns 407
                            // with a Basic challenge, so a client that holds credentials retries
                            // with Proxy-Authorization.
                            var answer = text.Contains("Proxy-Authorization: Basic ")
                                ? "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{}"
                                : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { }
            }

            public void Dispose() => _listener.Stop();
        }
    }
}
