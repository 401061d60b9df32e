/*
 * Tests three pieces of the client's service code on their own. IoTCommand handles wakeup by its
 * method and params. WakeWebService.GetAsync sends each request's headers without carrying them
 * into the next request. UdpMultiServer receives a discovery request and sends replies in two
 * framings. The network tests use loopback sockets on ports the OS picks, with an HttpListener or
 * UdpClient acting as the other side.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace WakeOnLanClient.Tests
{
    public class ProgramServiceTests
    {
        [Fact]
        public void CommandIgnoresOtherMethodsAndReportsUnreadableParams()
        {
            string error = null;
            var other = new IoTCommand { CommandInfo = new CommandInfo { Method = "reboot", Params = "not json" } };
            other.CommandError += (s, e) => error = e;
            // The method is not wakeup, so the params are never parsed and the unreadable JSON
            // raises no error.
            other.Wakeup();
            Assert.Null(error);

            var unreadable = new IoTCommand { CommandInfo = new CommandInfo { Method = "wakeup", Params = "not json" } };
            unreadable.CommandError += (s, e) => error = e;
            // The same params with method wakeup fail to parse, and the failure comes out through
            // CommandError, since an exception would fail the test.
            unreadable.Wakeup();
            Assert.NotNull(error);
        }

        [Fact]
        public async Task EachGetSendsOnlyItsOwnHeaders()
        {
            int port;
            // HttpListener cannot take port 0, so binding a TcpListener to port 0 and closing it
            // gets a free port number to use instead.
            using (var probe = new TcpListener(IPAddress.Loopback, 0))
            {
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
            }
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var service = new WakeWebService { Host = "http://127.0.0.1:" + port + "/" };

            var seen = new List<string>();
            foreach (var method in new[] { "getArea", "getUpdateData" })
            {
                // The get starts first so the listener has a request to accept. Its task is
                // awaited only after the response is closed, because the get waits for that reply.
                var get = service.GetAsync<HttpJsonResponse>(new HttpRequest { HttpHeaders = new Dictionary<string, string> { { "method", method } } });
                var context = await listener.GetContextAsync();
                seen.Add(context.Request.Headers["method"]);
                context.Response.Close();
                await get;
            }

            Assert.Equal(new[] { "getArea", "getUpdateData" }, seen);
        }

        private static int FreeUdpPort()
        {
            using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        }

        [Fact]
        public async Task DiscoveryRequestIsReceivedAndRepliesAreFramed()
        {
            var server = new UdpMultiServer();
            var received = new TaskCompletionSource<string>();
            server.ReceiveStringInfo += (s, e) => received.TrySetResult(e);
            var serverPort = FreeUdpPort();
            server.StartReceive(null, serverPort);

            using var board = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var boardPort = ((IPEndPoint)board.Client.LocalEndPoint).Port;
            var request = Encoding.ASCII.GetBytes("RequestWakeServerId");
            // The listener binds on its own task; send until it has taken the request.
            while (!received.Task.IsCompleted)
            {
                await board.SendAsync(request, request.Length, new IPEndPoint(IPAddress.Loopback, serverPort));
                await Task.WhenAny(received.Task, Task.Delay(200));
            }
            server.Stop();

            // With true, the JSON goes inside a NOTIFY message with the target in its HOST line
            // and the data on a DMS-DATA line; with false, the JSON is sent as is.
            server.Send("{\"Id\":1}", "127.0.0.1", boardPort, true);
            // Each reply is read before the next one is sent, so the two datagrams cannot be
            // confused.
            var multi = Encoding.ASCII.GetString((await board.ReceiveAsync()).Buffer);
            server.Send("{\"Id\":1}", "127.0.0.1", boardPort, false);
            var bare = Encoding.ASCII.GetString((await board.ReceiveAsync()).Buffer);

            Assert.Equal("RequestWakeServerId", received.Task.Result);
            Assert.StartsWith("NOTIFY * HTTP/1.1\r\n", multi);
            Assert.Contains("HOST: 127.0.0.1:" + boardPort + "\r\n", multi);
            Assert.EndsWith("DMS-DATA: {\"Id\":1}\r\n", multi);
            Assert.Equal("{\"Id\":1}", bare);
        }
    }
}
