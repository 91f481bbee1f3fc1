using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Http;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The embedded HTTP server (015) as MockingServer runs it, on 127.0.0.1 only.
    /// </summary>
    public class HttpServerTests
    {
        private const int kTimeoutMs = 5000;

        [Fact]
        public void PostBodyReachesHandlerAndReplyReachesClient()
        {
            RunFramework(4, EchoHandler, port =>
            {
                string reply = Exchange(port, Post("hello mock"));

                Assert.StartsWith("HTTP/1.1 200 OK\r\n", reply);
                Assert.Contains("Content-Type: application/json\r\n", reply);
                Assert.EndsWith("\r\n\r\necho:hello mock", reply);
            });
        }

        [Fact]
        public void MalformedRequestLineClosesConnectionUnansweredAndFreesSession()
        {
            int handled = 0;
            Func<IDictionary<string, object>, Task> handler = e =>
            {
                Interlocked.Increment(ref handled);
                return EchoHandler(e);
            };
            // One session only: the next request is served only if the bad one gave it back. The
            // request ends in a second packet, so the parser fails inside the socket's receive.
            RunFramework(1, handler, port =>
            {
                string reply = Exchange(port, "NOT-HTTP\r\n", "\r\n");

                Assert.Equal(string.Empty, reply);
                Assert.Equal(0, handled);
                Assert.EndsWith("echo:again", Exchange(port, Post("again")));
            });
        }

        [Fact]
        public void BytesLeftByOneClientDoNotReachTheNext()
        {
            // One session: the second request of the first client is left unread when its first
            // asks to close, and the next client must get its own answer.
            RunFramework(1, EchoHandler, port =>
            {
                Assert.EndsWith("echo:one", Exchange(port, Post("one") + Post("two")));
                Assert.EndsWith("echo:three", Exchange(port, Post("three")));
            });
        }

        private static Task EchoHandler(IDictionary<string, object> aEnvironment)
        {
            return Task.Factory.StartNew(() =>
            {
                var req = new HttpRequest(new HttpEnvironment(aEnvironment).Environment());
                string body;
                using (var reader = new StreamReader(req.RequestBody))
                {
                    body = reader.ReadToEnd();
                }
                req.Send(Encoding.UTF8.GetBytes("echo:" + body), "application/json");
            });
        }

        /// <summary>
        /// Starts a framework as MockingServer does, but on 127.0.0.1, runs aBody against its port
        /// and checks that disposing it, which waits for every session, completes.
        /// </summary>
        private static void RunFramework(uint aMaxConnections, Func<IDictionary<string, object>, Task> aHandler, Action<uint> aBody)
        {
            IHttpFramework framework = new HttpFrameworkFactory().Create(aHandler, aMaxConnections);
            framework.Address = "127.0.0.1";
            framework.Port = FreePort();
            framework.Start();
            try
            {
                aBody(framework.Port);
            }
            finally
            {
                Assert.True(Task.Run(() => framework.Dispose()).Wait(kTimeoutMs), "Dispose hung");
            }
        }

        private static uint FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (uint)port;
        }

        private static string Post(string aBody)
        {
            return string.Format("POST /script HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n{1}",
                Encoding.UTF8.GetByteCount(aBody), aBody);
        }

        /// <summary>
        /// Sends the parts of a request, a moment apart, and reads until the server closes. Start
        /// listens asynchronously, so a refused connection is retried for a while.
        /// </summary>
        private static string Exchange(uint aPort, params string[] aParts)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                using (var client = new TcpClient())
                {
                    try
                    {
                        client.Connect(IPAddress.Loopback, (int)aPort);
                    }
                    catch (SocketException) when (watch.ElapsedMilliseconds < kTimeoutMs)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = kTimeoutMs;
                    client.NoDelay = true;
                    for (int i = 0; i < aParts.Length; i++)
                    {
                        if (i > 0)
                        {
                            Thread.Sleep(50);
                        }
                        byte[] part = Encoding.UTF8.GetBytes(aParts[i]);
                        stream.Write(part, 0, part.Length);
                    }
                    var received = new MemoryStream();
                    try
                    {
                        stream.CopyTo(received);
                    }
                    catch (IOException e) when (e.InnerException is SocketException se && se.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        // A reset is a close as well.
                    }
                    return Encoding.UTF8.GetString(received.ToArray());
                }
            }
        }
    }
}
