/*
 * Drives the WCFCPP wrapper against the fixture server, reading error codes through pointers,
 * which is why the class is marked unsafe. Jobs covers start, notify, request, broadcast and stop.
 * ErrorCodes expects distinct codes for an unknown server, an ID already taken and empty content.
 * Reconnect stops the server and expects a wrapper started with reconnection on to connect to a
 * new server under the same name.
 */
using System.Collections.Concurrent;
using System.Threading;
using WcfClient;
using Xunit;

namespace SOLLEVO.WCF.Tests
{
    public unsafe class WcfClientTests : ServerFixture
    {
        [Fact]
        public void Jobs()
        {
            var disconnected = new BlockingCollection<string>();
            Server.RegisterDisconnector(disconnected.Add);
            Server.RegisterResponder((source, content) => source + " asked " + content);
            var gotB = new BlockingCollection<string>();
            Client("b", gotB);
            ErrorCode code;
            var cpp = new WCFCPP("cpp");

            cpp.Start(Name, &code, false);
            // kReserved is the code the test expects after a successful call.
            Assert.Equal(ErrorCode.kReserved, code);
            cpp.Notify("hello", &code);
            Assert.Equal("cpp:hello", Next(ServerGot));
            Assert.Equal("cpp asked time", cpp.Request("time", &code));
            Assert.Equal(ErrorCode.kReserved, code);
            cpp.Broadcast("all", &code);
            Assert.Equal("cpp:all", Next(gotB));
            cpp.Stop();
            Assert.Equal("cpp", Next(disconnected));
        }

        [Fact]
        public void ErrorCodes()
        {
            ErrorCode code;
            new WCFCPP("x").Start("nosuchserver", &code, false);
            Assert.Equal(ErrorCode.kINVALID_ARGUMENT_ERROR, code);

            Client("taken");
            // The ID "taken" is already connected through a ClientService, so this start is
            // expected to give kCOMMUNICATION_ERROR.
            new WCFCPP("taken").Start(Name, &code, false);
            Assert.Equal(ErrorCode.kCOMMUNICATION_ERROR, code);

            var cpp = new WCFCPP("c");
            cpp.Start(Name, &code, false);
            // Empty content is expected to come back as kINTERNAL_ERROR.
            cpp.Notify("", &code);
            Assert.Equal(ErrorCode.kINTERNAL_ERROR, code);
            cpp.Stop();
        }

        [Fact]
        public void Reconnect()
        {
            ErrorCode code;
            var cpp = new WCFCPP("r");
            cpp.Start(Name, &code, true);
            Server.Stop();
            Server.Dispose();

            var got = new BlockingCollection<string>();
            var connected = new BlockingCollection<string>();
            // The new server reuses the fixture's Name, which is the address the wrapper keeps
            // trying.
            Server = StartServer(got, connected);
            Assert.Equal("r", Next(connected));
            cpp.Notify("again", &code);
            Assert.Equal("r:again", Next(got));
            // WCFCPP.Stop aborts a reconnect thread that has not ended (it sleeps 500 ms after connecting)
            Thread.Sleep(1000);
            cpp.Stop();
        }
    }
}
