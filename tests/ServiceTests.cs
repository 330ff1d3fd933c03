/*
 * Runs a real server and real clients in one process to check connecting, notify, request,
 * broadcast, the JSON string overloads and queue filtering end to end. ServerFixture starts a
 * server under a fresh name for each test and records every notification it receives as
 * "source:content". Clients it creates record theirs the same way, and Dispose stops them before
 * the server. Tests read deliveries through Next, which waits a bounded time, so a lost message
 * fails the test instead of hanging it.
 */
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// ServerService keeps its host in a static field and Observers.Server is static: one server per process at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLLEVO.WCF.Tests
{
    /// <summary>
    /// A server with a notifier, and the clients a test starts, all stopped at its end.
    /// </summary>
    public abstract class ServerFixture : IDisposable
    {
        /// <summary>
        /// The name is "srv" plus eight hex digits of a new GUID, which keeps each test's server
        /// address apart from the others.
        /// </summary>
        protected readonly string Name = "srv" + Guid.NewGuid().ToString("N").Substring(0, 8);
        protected ServerService Server;
        protected BlockingCollection<string> ServerGot = new BlockingCollection<string>();
        private readonly List<ClientService> _clients = new List<ClientService>();

        protected ServerFixture()
        {
            Server = StartServer(ServerGot);
        }

        protected ServerService StartServer(BlockingCollection<string> got, BlockingCollection<string> connected = null)
        {
            var server = new ServerService(Name);
            // Every assertion compares against this "source:content" format.
            server.RegisterNotifier((source, content) => got.Add(source + ":" + content));
            // When connected is null, connections go unrecorded.
            server.RegisterConnector(id => connected?.Add(id));
            server.Start();
            return server;
        }

        protected ClientService Client(string id, BlockingCollection<string> got = null)
        {
            var client = new ClientService(id);
            client.RegisterNotifier((source, content) => got?.Add(source + ":" + content));
            // The client is added before Start, so Dispose still stops it if Start throws.
            _clients.Add(client);
            client.Start(Name);
            return client;
        }

        protected static RequestMessage Message(string target, string content, int timeout = 5000)
        {
            // The target is either a client ID or the server's Name.
            return new RequestMessage(new RequestMessageHeader(target, timeout), content);
        }

        protected static string Next(BlockingCollection<string> got)
        {
            // The ten-second bound turns a message that never arrives into a failed assertion.
            Assert.True(got.TryTake(out var item, 10000), "nothing arrived");
            return item;
        }

        public void Dispose()
        {
            // Clients are stopped first, while the server is still running to receive their
            // disconnects.
            _clients.ForEach(c => { c.Stop(); c.Dispose(); });
            Server.Stop();
            Server.Dispose();
        }
    }

    public class ServiceTests : ServerFixture
    {
        [Fact]
        public void ConnectAndDisconnect()
        {
            var connected = new BlockingCollection<string>();
            var disconnected = new BlockingCollection<string>();
            Server.RegisterConnector(connected.Add);
            // Both connectors run for one connect, in the order they were registered.
            Server.RegisterConnector(id => connected.Add(id + " again"));
            Server.RegisterDisconnector(disconnected.Add);

            var client = Client("a");
            Assert.Equal("a", Next(connected));
            Assert.Equal("a again", Next(connected));
            Assert.Equal(new[] { "a" }, Server.ClientIDs);
            Assert.Equal(ServiceState.Opened, client.State);

            // A second client using an ID that is already connected is expected to fail with
            // CommunicationException.
            Assert.Throws<CommunicationException>(() => new ClientService("a").Start(Name));

            client.Stop();
            Assert.Equal("a", Next(disconnected));
            Assert.Equal(ServiceState.Closed, client.State);
            Assert.Empty(Server.ClientIDs);

            // Starting against a name no server uses is expected to throw
            // EndpointNotFoundException.
            Assert.Throws<EndpointNotFoundException>(() => new ClientService("b").Start("nosuchserver"));
        }

        [Fact]
        public void Notify()
        {
            var gotA = new BlockingCollection<string>();
            var gotB = new BlockingCollection<string>();
            var a = Client("a", gotA);
            Client("b", gotB);

            // Addressing the server's Name reaches the server's notifier, with the sender's ID as
            // the source.
            a.Notify(Message(Name, "to server"));
            Assert.Equal("a:to server", Next(ServerGot));

            Server.Notify(Message("a", "to a"));
            Assert.Equal(Name + ":to a", Next(gotA));

            // A notify from one client to another keeps the original sender, a, as the source seen
            // at b.
            a.Notify(Message("b", "to b"));
            Assert.Equal("a:to b", Next(gotB));
        }

        [Fact]
        public async Task Request()
        {
            // The responder covers three outcomes: it throws on "throw", sleeps 1500 ms on "slow",
            // and otherwise replies with the source and the upper-cased content.
            Server.RegisterResponder((source, content) =>
            {
                if (content == "throw")
                {
                    throw new InvalidOperationException("boom");
                }
                Thread.Sleep(content == "slow" ? 1500 : 0);
                return source + ":" + content.ToUpperInvariant();
            });
            var a = Client("a");
            a.RegisterResponder((source, content) => "a answers " + source);
            Client("b");

            var response = a.Request(Message(Name, "hello"));
            Assert.Equal(200, response.Header.Status);
            Assert.Equal("a:HELLO", response.Content);
            Assert.Equal("a:ASYNC", (await a.RequestAsync(Message(Name, "async"))).Content);

            // When the server makes the request, the client's responder sees the server's Name as
            // the source.
            Assert.Equal("a answers " + Name, Server.Request(Message("a", "x")).Content);

            // A throwing responder comes back as status 500 instead of an exception at the caller.
            Assert.Equal(500, a.Request(Message(Name, "throw")).Header.Status);
            // A timeout of 300 against a 1500 ms sleep is expected to report 408.
            Assert.Equal(408, a.Request(Message(Name, "slow", 300)).Header.Status);
            // Client b registered no responder; a request to it from a client is expected to give
            // 403, and one from the server 599.
            Assert.Equal(403, a.Request(Message("b", "x")).Header.Status);
            Assert.Equal(599, Server.Request(Message("b", "x")).Header.Status);
        }

        [Fact]
        public void Broadcast()
        {
            var gotA = new BlockingCollection<string>();
            var gotB = new BlockingCollection<string>();
            var gotC = new BlockingCollection<string>();
            var a = Client("a", gotA);
            Client("b", gotB);
            Client("c", gotC);

            // A client broadcast reaches the server and every other client, each with the sender
            // as source.
            a.Broadcast(Message(Name, "from a"));
            Assert.Equal("a:from a", Next(ServerGot));
            Assert.Equal("a:from a", Next(gotB));
            Assert.Equal("a:from a", Next(gotC));
            // This gives any echo to the sender time to arrive before the test asserts that none
            // came.
            Thread.Sleep(300);
            Assert.Empty(gotA);

            // A server broadcast reaches every client, including a.
            Server.Broadcast(Message(Name, "from server"));
            foreach (var got in new[] { gotA, gotB, gotC })
            {
                Assert.Equal(Name + ":from server", Next(got));
            }
        }

        [Fact]
        public void JsonOverloads()
        {
            Server.RegisterResponder((source, content) => content + "!");
            var gotB = new BlockingCollection<string>();
            var a = Client("a");
            Client("b", gotB);

            // ToString produces the message's JSON text, which is the form the string overloads
            // accept.
            a.Notify(Message(Name, "json notify").ToString());
            Assert.Equal("a:json notify", Next(ServerGot));

            string response = a.Request(Message(Name, "json request").ToString());
            // The JSON reply is checked by fragments, so field order and any extra fields do not
            // matter.
            Assert.Contains("\"content\":\"json request!\"", response);
            Assert.Contains("\"status\":200", response);

            a.Broadcast(Message(Name, "json broadcast").ToString());
            Assert.Equal("a:json broadcast", Next(gotB));
        }

        [Fact]
        public void PreviewAndQueueFilter()
        {
            var previewed = new BlockingCollection<string>();
            Server.PreviewMessageProcess += (sender, message) => previewed.Add(message.Content);
            var got = new BlockingCollection<string>();
            var release = new ManualResetEvent(false);
            // This notifier blocks on "hold" until release is set, which stalls whichever queue is
            // running it.
            Server.RegisterNotifier((source, content) =>
            {
                if (content == "hold")
                {
                    release.WaitOne();
                }
                got.Add(content);
            });
            string queue = null;
            // The filter reads queue, which is set from this call's return, so "hold" and "queued"
            // go to the created queue and every other message returns null. The returned name also
            // works as a lookup key.
            queue = Server.AddQueueFilterWithCreateQueue("slow", m => m.Content == "hold" || m.Content == "queued" ? queue : null);
            var a = Client("a");

            a.Notify(Message(Name, "hold"));
            a.Notify(Message(Name, "queued"));
            // This waits until "hold" is blocked in the notifier and "queued" is the one request
            // cached behind it.
            SpinWait.SpinUntil(() => Server.GetCacheRequestCountOfQueueByName("slow") == 1, 5000);
            Assert.Equal(1, Server.GetCacheRequestCountOfQueueByName(queue));
            // A queue name that was never created is expected to report -2.
            Assert.Equal(-2, Server.GetCacheRequestCountOfQueueByName("none"));

            // the default queue goes on while "slow" is held
            a.Notify(Message(Name, "free"));
            Assert.Equal("free", Next(got));
            // Once released, "hold" and then "queued" arrive in the order they were sent.
            release.Set();
            Assert.Equal("hold", Next(got));
            Assert.Equal("queued", Next(got));
            Assert.Contains("free", previewed);
        }
    }
}
