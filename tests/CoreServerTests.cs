/*
 * Drives the core server through the shared ServerFixture, mostly by command name with
 * _server.Call, which returns the command's response or, for a failed command, throws a
 * CoreException carrying its error code. The tests cover configuration objects and teachpoints,
 * system info and the event-server subscription, restart and shutdown, and the raw TCP framing of
 * one command. Event tests open a loopback listener on a free port and subscribe it. They then
 * provoke an event with a path motion that fails, so the server connects back and sends an
 * OnPathStatusXML frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Xunit;

namespace Mirovex.Tests
{
    /// <summary>
    /// xUnit builds one ServerFixture for all tests of this class, so state one test leaves behind,
    /// such as the axis velocity, is seen by later ones; the test that shuts a server down makes
    /// its own.
    /// </summary>
    public class CoreServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public CoreServerTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void Configuration_ObjectsServedSetAndReadBack()
        {
            foreach (string name in (List<string>)_server.Call("GetListOfConfigurationDataObjectNames"))
            {
                Assert.StartsWith("<?xml", (string)_server.Call("GetSerializedDataObject", name));
            }
            // The axis parameters are read as XML, the first axis changed and the whole object
            // written back; reading again must show 12.5.
            var axes = CoreHelper.FromXMLString<Core.Interface.HardwareData.AxisParameters>((string)_server.Call("GetSerializedDataObject", "AxisParameters"));
            axes.Axes[0].DefaultVelocity = 12.5;
            Assert.True((bool)_server.Call("SetSerializedAxisParameters", axes.ToXMLString()));
            Assert.Contains("12.5", (string)_server.Call("GetSerializedDataObject", "AxisParameters"));

            var tp = new Teachpoint() { Name = "Extra" };
            Assert.True((bool)_server.Call("SetTeachpointFromXml", tp.ToXMLString()));
            Assert.Contains("Extra", (List<string>)_server.Call("GetTeachpointNames"));
            Assert.True((bool)_server.Call("RemoveTeachpoint", "Extra"));
            Assert.DoesNotContain("Extra", (List<string>)_server.Call("GetTeachpointNames"));
            var error = Assert.Throws<CoreException>(() => _server.Call("RemoveTeachpoint", "NoSuchPoint"));
            Assert.Equal((int)ErrorCode.Teachpoint_not_found, error.Code);
        }

        [Fact]
        public void System_InfoConnectionAndEvents()
        {
            Assert.Contains("<ServerType>System</ServerType>", (string)_server.Call("GetSystemInfo"));
            Assert.True((bool)_server.Call("VerifyConnection"));
            Assert.False((bool)_server.Call("Login", "user", "password", "key"));

            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint and
            // handed to the server as the event server's address.
            TcpListener events = new TcpListener(IPAddress.Loopback, 0);
            events.Start();
            int port = ((IPEndPoint)events.LocalEndpoint).Port;
            Assert.True((bool)_server.Call("SubscribeToEventServer", "127.0.0.1", port));
            using (TcpClient client = events.AcceptTcpClient())
            {
                // A path of "<x/>" fails, and the failure is also reported as an OnPathStatusXML
                // event on the subscribed connection.
                Assert.Throws<CoreException>(() => _server.Call("ExecuteAxisMotionFromPath", "<x/>", "X", false, false));
                byte[] buffer = new byte[4096];
                // The 5-second timeout makes a missing event an IOException instead of a hang;
                // only the first read is searched, as text with NUL characters dropped.
                client.GetStream().ReadTimeout = 5000;
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                Assert.Contains("OnPathStatusXML", Encoding.UTF8.GetString(buffer, 0, read).Replace("\0", ""));
            }
            Assert.True((bool)_server.Call("UnsubscribeToEventServer", "127.0.0.1", port));
            Assert.False((bool)_server.Call("UnsubscribeToEventServer", "127.0.0.1", port));
            events.Stop();
        }

        [Fact]
        public void System_RestartKeepsEventsAndShutdownClosesThem()
        {
            // A private server, because Shutdown stops it and would leave the shared fixture
            // unusable for the other tests.
            using (ServerFixture server = new ServerFixture())
            {
                TcpListener events = new TcpListener(IPAddress.Loopback, 0);
                events.Start();
                Assert.True((bool)server.Call("SubscribeToEventServer", "127.0.0.1", ((IPEndPoint)events.LocalEndpoint).Port));
                using (TcpClient client = events.AcceptTcpClient())
                {
                    // After Restart the same event connection still delivers the failed path's
                    // event, so the subscription outlives the restart.
                    Assert.True((bool)server.Call("Restart"));
                    Assert.Throws<CoreException>(() => server.Call("ExecuteAxisMotionFromPath", "<x/>", "X", false, false));
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    byte[] buffer = new byte[4096];
                    Assert.Contains("OnPathStatusXML", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)).Replace("\0", ""));
                    Assert.True((bool)server.Call("Shutdown"));
                    Assert.True(server.Server.Stopped.WaitOne(0));
                    // The server closes the connection: reading ends instead of timing out.
                    while (stream.Read(buffer, 0, buffer.Length) > 0) { }
                }
                events.Stop();
            }
        }

        [Fact]
        public void Dispatch_OverTcp_AndItsErrors()
        {
            using (TcpClient client = new TcpClient("127.0.0.1", _server.Port))
            {
                NetworkStream stream = client.GetStream();
                foreach (MessageBufferSegment seg in new CmdObject("VerifyConnection").PackageData().Segments)
                {
                    stream.Write(seg.Buffer, 0, seg.Length);
                }
                byte[] buffer = new byte[1024];
                int read = 0;
                // Reads until the 12-byte header is in and then until the body length held in its
                // first int32 is in too, e.g. a length of 20 means 32 bytes; read < 12 is tested
                // first, so the length is never taken from an unfilled header.
                while (read < 12 || read < 12 + BitConverter.ToInt32(buffer, 0))
                {
                    read += stream.Read(buffer, read, buffer.Length - read);
                }
                MessageBuffer reply = new MessageBuffer();
                reply.Add(buffer, read);
                CmdResult result = new CmdResult();
                Assert.True(result.UnpackageData(reply));
                Assert.Equal("VerifyConnection", result.Command);
                Assert.Equal(true, result.CommandResponse);
            }

            Assert.Contains("Home", (string)_server.Call("WhereAreWe", "X,Y,Z"));
            // Commands.Execute runs the dispatch in process and reports failures in the result, as
            // IsError with an Alert response, instead of throwing; an unknown name and a known
            // command given an extra argument both fail this way.
            CmdResult unknown = _server.Server.Commands.Execute(new CmdObject("NoSuchCommand"));
            Assert.True(unknown.IsError);
            Assert.IsType<Alert>(unknown.CommandResponse);
            Assert.True(_server.Server.Commands.Execute(new CmdObject("VerifyConnection", 1)).IsError);
        }
    }
}
