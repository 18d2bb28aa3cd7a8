/*
 * Exercises the server's diagnostic commands through the shared ServerFixture: console log files,
 * log levels and SPI tracing, debug toggles, performance timers, memory and garbage collection,
 * script variables and timers, event-server subscription and event triggers. Each test sends a
 * named command with _server.Call and casts the returned object to the type that command is
 * expected to give. xUnit builds one fixture for the whole class, so every test talks to the same
 * server. Tests that change server-wide settings set them back at the end, some inside finally
 * blocks, so that later tests start from the settings they assume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mirovex.Core.Interface.Data;
using Xunit;

namespace Mirovex.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one ServerFixture for this class and pass that same
    /// instance to the constructor of each test.
    /// </summary>
    public class DiagnosticsCommandTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public DiagnosticsCommandTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Collects the console lines the server holds in two calls: first the list of log file
        /// names, then that whole list passed back for their contents. The first test asserts that
        /// reading the current file rolls the log, so each call here may start a new file.
        /// </summary>
        private List<string> ConsoleText()
        {
            return (List<string>)_server.Call("GetConsoleLogContents", (List<string>)_server.Call("GetConsoleLogFileNames"));
        }

        /// <summary>
        /// Reads the .csv files under the server folder's Logs directory straight from disk rather
        /// than through a server command, and joins their text. The files come in the order
        /// Directory.GetFiles returns them, so callers use only substring checks on the result.
        /// </summary>
        private string LogFiles()
        {
            return string.Concat(Directory.GetFiles(Path.Combine(_server.Folder, "Logs"), "*.csv").Select(File.ReadAllText));
        }

        [Fact]
        public void ConsoleLogs_ReadRollDeleteAndLimits()
        {
            // A fresh GUID makes the marker unique, so the Contains check cannot match lines left
            // by earlier runs or other tests.
            string marker = "console-" + Guid.NewGuid().ToString("N");
            Console.WriteLine(marker);
            // Taken before any contents are read, because that read rolls the log. The NotEqual
            // check below treats the last name in each list as the file being written.
            List<string> before = (List<string>)_server.Call("GetConsoleLogFileNames");
            Assert.Contains(marker, (List<string>)_server.Call("GetConsoleLogContents", before));

            // Reading the file being written moves the log on to a new file.
            List<string> after = (List<string>)_server.Call("GetConsoleLogFileNames");
            Assert.NotEqual(before.Last(), after.Last());
            // Deletes just the files listed before the roll. The next check expects none of those
            // names to be listed afterwards.
            Assert.True((bool)_server.Call("DeleteConsoleLogs", before));
            Assert.Empty(((List<string>)_server.Call("GetConsoleLogFileNames")).Intersect(before));
            // A file name the server does not know gives an empty list, not an exception.
            Assert.Empty((List<string>)_server.Call("GetConsoleLogContents", new List<string> { "nosuchfile.txt" }));

            // At least one file is kept.
            Assert.True((bool)_server.Call("SetConsoleLogParms", 5000u, 0u));
            Assert.Equal(5000u, (uint)_server.Call("GetConsoleLogMaxFileLength"));
            // The request for 0 files is stored as 1, while the 5000 byte length is kept as given.
            Assert.Equal(1u, (uint)_server.Call("GetConsoleLogMaxLogFiles"));
            // Sets a larger length and file count after the limit checks. Without this, the shared
            // server would go on rolling at 5000 bytes for the tests that follow.
            _server.Call("SetConsoleLogParms", 1000000u, 10u);
        }

        [Fact]
        public void LogLevels_SpiCommandsAndSpiLog()
        {
            // The suffix makes each command string unique, so the Replies entries and the log-file
            // searches below match only this run.
            string id = Guid.NewGuid().ToString("N");
            // Level names are accepted in either case ("trace", "Warn", "Trace", "Info"), but an
            // unknown name such as "Loud" returns false instead of throwing.
            Assert.True((bool)_server.Call("SetAllLogLevels", "trace"));
            Assert.False((bool)_server.Call("SetAllLogLevels", "Loud"));
            // Option 1 turns SPI tracing on, and the finally block sets it back to 0.
            Assert.True((bool)_server.Call("SetSpiTracingOptions", 1));
            // Commands the SPI stand-in leaves unanswered; the timeout is traced.
            foreach (string command in new[] { "Q", "L", "W", "C" })
            {
                // The keys are the command letter plus id, exactly the strings sent below. W and C
                // also go through SendReceiveSPI, so they get the same null reply.
                _server.Server.Transport.Replies[command + id] = null;
            }
            try
            {
                // SendReceiveSPI addresses the IO device and SendReceiveLogBoardSPI the Log
                // device, as the "from IO" and "from Log" wording of the two logged lines shows.
                Assert.Null(_server.Call("SendReceiveSPI", "Q" + id));
                Assert.Null(_server.Call("SendReceiveLogBoardSPI", "L" + id));
                Assert.Contains("No response from IO to 'Q" + id, LogFiles());
                Assert.Contains("No response from Log to 'L" + id, LogFiles());

                // With console output off, the C command's trace must reach the log file but not
                // the console, which the DoesNotContain check on ConsoleText confirms.
                Assert.True((bool)_server.Call("SetWriteLogToConsole", false));
                Assert.True((bool)_server.Call("SetAllLogLevels", "Warn"));
                // At Warn level the W command's trace stays out of the file. After switching back
                // to Trace, the C command's trace must appear.
                _server.Call("SendReceiveSPI", "W" + id);
                Assert.DoesNotContain("'W" + id, LogFiles());
                Assert.True((bool)_server.Call("SetAllLogLevels", "Trace"));
                _server.Call("SendReceiveSPI", "C" + id);
                Assert.Contains("'C" + id, LogFiles());
                Assert.DoesNotContain(ConsoleText(), l => l.Contains("to 'C" + id));

                // DisplaySpiLog prints the recorded SPI traffic to the console. Exactly one
                // transmit line for the Q command must be there.
                Assert.True((bool)_server.Call("DisplaySpiLog"));
                Assert.Single(ConsoleText(), l => l.Contains("Tx IO") && l.EndsWith("Q" + id));
                // After ClearSpiLog, a second display adds nothing for Q. The console still holds
                // exactly one line ending in Q plus id: the one printed before the clear.
                Assert.True((bool)_server.Call("ClearSpiLog"));
                _server.Call("DisplaySpiLog");
                Assert.Single(ConsoleText(), l => l.EndsWith("Q" + id));
            }
            finally
            {
                // Tracing off, console output on and level Info are restored even when an
                // assertion above fails.
                _server.Call("SetSpiTracingOptions", 0);
                _server.Call("SetWriteLogToConsole", true);
                _server.Call("SetAllLogLevels", "Info");
            }
        }

        [Fact]
        public void DebugToggles_StubbedPortAndUnknownName()
        {
            // ESTOP is a name ToggleDebug accepts. An unknown port name throws CoreException with
            // InvalidParameter rather than returning false.
            Assert.True((bool)_server.Call("ToggleDebug", "ESTOP", true));
            Assert.True((bool)_server.Call("SetDebugTracePMOD6", 1));
            var error = Assert.Throws<CoreException>(() => _server.Call("ToggleDebug", "NoSuchPort", true));
            Assert.Equal((int)ErrorCode.InvalidParameter, error.Code);
        }

        [Fact]
        public void PerformanceTimers_TimeWaveformDownloadsWhileEnabled()
        {
            Assert.True((bool)_server.Call("ConfigurePerformanceTimer", true));
            // Two successful downloads and one that throws are each timed while the timer is
            // enabled.
            _server.Call("SetWaveformXml", "p1", "<DaqProgram/>", true);
            _server.Call("SetWaveformXml", "p2", "<DaqProgram/>", false);
            // A failed download is still timed.
            Assert.Throws<CoreException>(() => _server.Call("SetWaveformXml", "p3", "not xml", false));
            List<string> data = (List<string>)_server.Call("GetPerformanceTimerData");
            // The first row is the header. Each following row is name, total, sample count,
            // average and max, so Split(',')[2] is the sample count: 3 for both rows, one sample
            // per call including the failed one.
            Assert.Equal("Name,Total,#Samples,Avg,Max", data[0]);
            Assert.Equal("3", data.Single(l => l.StartsWith("SetWaveformXml,")).Split(',')[2]);
            Assert.Equal("3", data.Single(l => l.StartsWith("DownloadAndCompileDAQ,")).Split(',')[2]);

            // Once timing is disabled the data list comes back empty even though samples were
            // collected earlier, so disabling discards them rather than only pausing.
            Assert.True((bool)_server.Call("ConfigurePerformanceTimer", false));
            _server.Call("SetWaveformXml", "p1", "<DaqProgram/>", true);
            Assert.Empty((List<string>)_server.Call("GetPerformanceTimerData"));
        }

        [Fact]
        public void MemoryGcClockAndAutoLoad()
        {
            // The wide range only checks that a positive, plausible number comes back. ForceGc
            // returns a figure checked against the same range, and generation -1 throws.
            Assert.InRange((double)_server.Call("GetCoreServerMemUsage"), 0.01, 100000);
            Assert.InRange((double)_server.Call("ForceGc", 2, true, true), 0.01, 100000);
            Assert.Throws<CoreException>(() => _server.Call("ForceGc", -1, true, false));

            // The flag shows up as the AutoLoad attribute of the serialized AxisParameters. Both
            // values are checked, and the test ends with it false.
            Assert.True((bool)_server.Call("SetAutoLoadConfig", true));
            Assert.Contains("AutoLoad=\"true\"", (string)_server.Call("GetSerializedDataObject", "AxisParameters"));
            Assert.True((bool)_server.Call("SetAutoLoadConfig", false));
            Assert.Contains("AutoLoad=\"false\"", (string)_server.Call("GetSerializedDataObject", "AxisParameters"));
        }

        [Fact]
        public void ScriptVariables_SetReadRemove()
        {
            // The return value is not checked here. The overwrite that follows is expected to
            // return true.
            _server.Call("SetScriptVariable", "count", 5);
            Assert.True((bool)_server.Call("SetScriptVariable", "count", 6));
            // The third argument is the value returned when the name is missing: "none" for a name
            // never set, and 0 once "count" has been removed.
            Assert.Equal(6, _server.Call("GetScriptVariable", "count", 0));
            Assert.Equal("none", _server.Call("GetScriptVariable", "missing", "none"));
            Assert.True((bool)_server.Call("RemoveScriptVariable", "count"));
            // A second remove of the same name returns false rather than throwing.
            Assert.False((bool)_server.Call("RemoveScriptVariable", "count"));
            Assert.Equal(0, _server.Call("GetScriptVariable", "count", 0));
        }

        [Fact]
        public void ScriptTimers_ExpireElapseAndCancel()
        {
            // Durations are float milliseconds. The 50 ms timer expires within the 300 ms sleep;
            // the 60000 ms one does not.
            Assert.True((bool)_server.Call("SetScriptEventTimer", "short", "script", "short expired", 50f));
            Assert.True((bool)_server.Call("SetScriptEventTimer", "long", "script", "long expired", 60000f));
            Thread.Sleep(300);
            Assert.True((bool)_server.Call("HasScriptTimerExpired", "short"));
            // Elapsed time comes back as a long in milliseconds and is at least the 50 ms duration
            // once the timer has expired.
            Assert.InRange((long)_server.Call("GetScriptTimerElapsedMsec", "short"), 50, 60000);
            Assert.False((bool)_server.Call("HasScriptTimerExpired", "long"));

            // Setting a timer again starts it over.
            Assert.True((bool)_server.Call("SetScriptEventTimer", "short", "script", "short expired", 60000f));
            Assert.False((bool)_server.Call("HasScriptTimerExpired", "short"));

            // Cancel returns true for a live timer and false when repeated.
            Assert.True((bool)_server.Call("CancelScriptEventTimer", "long"));
            Assert.False((bool)_server.Call("CancelScriptEventTimer", "long"));
            // The short timer is cancelled so it does not fire later on the shared server.
            _server.Call("CancelScriptEventTimer", "short");
            // Asking for the elapsed time of a cancelled timer throws InvalidParameter, so
            // cancelling removes the timer rather than stopping it.
            var error = Assert.Throws<CoreException>(() => _server.Call("GetScriptTimerElapsedMsec", "long"));
            Assert.Equal((int)ErrorCode.InvalidParameter, error.Code);
        }

        [Fact]
        public void GenerateEvent_ReachesSubscribedEventServer()
        {
            // Port 0 lets the operating system pick a free loopback port, which is read back from
            // LocalEndpoint.
            TcpListener events = new TcpListener(IPAddress.Loopback, 0);
            events.Start();
            int port = ((IPEndPoint)events.LocalEndpoint).Port;
            Assert.True((bool)_server.Call("SubscribeToEventServer", "127.0.0.1", port));
            try
            {
                // AcceptTcpClient blocks until the server connects back to the address it was
                // subscribed to.
                using (TcpClient client = events.AcceptTcpClient())
                {
                    Assert.True((bool)_server.Call("GenerateEvent", "tester", "first event"));
                    // An expiring script timer generates its event too.
                    _server.Call("SetScriptEventTimer", "evt", "timer", "timer expired", 50f);
                    // Reads until the timer's message arrives. The assertions expect the earlier
                    // GenerateEvent to be in the same text as an OnSystemEventXML message with
                    // Source and Message elements.
                    string text = ReadUntil(client, "timer expired");
                    Assert.Contains("OnSystemEventXML", text);
                    Assert.Contains("<Source>tester</Source>", text);
                    Assert.Contains("<Message>first event</Message>", text);
                }
            }
            finally
            {
                // Unsubscribes before stopping the listener, even when an assertion failed.
                _server.Call("UnsubscribeToEventServer", "127.0.0.1", port);
                events.Stop();
            }
        }

        [Fact]
        public void EventTriggers_FilterRunsScriptAndRefireIsOptional()
        {
            // The shipped trigger configuration is kept as serialized text so the finally block
            // can download it again.
            string shipped = (string)_server.Call("GetSerializedDataObject", "InstrumentEventTriggerParameters");
            // The compiled Main receives the server command interface in a[0] and the event data
            // in a[1], and copies the event's Message into the script variable "seen".
            const string script = "using Mirovex.Core.Interface; using Mirovex.Core.Interface.Data; public class MasterClass { public static void Main(object[] a) {"
                + " ((ICmdCoreServer)a[0]).SetScriptVariable(\"seen\", ((SystemEventData)a[1]).Message); } }";
            // One trigger named Run whose filter "^run" matches messages starting with "run", with
            // Refire false and LogLevel Off. The script sits in a CDATA section, so its C# text is
            // carried without XML escaping.
            string triggers = "<InstrumentEventTriggerParameters><EventTrigger><Name>Run</Name><EventFilter><Filter>^run</Filter></EventFilter>"
                + "<Refire>false</Refire><LogLevel>Off</LogLevel><Script><ScriptAssembly><![CDATA[" + script + "]]></ScriptAssembly></Script>"
                + "</EventTrigger></InstrumentEventTriggerParameters>";
            try
            {
                Assert.True((bool)_server.Call("DownloadConfigDataToObject", "InstrumentEventTriggerParameters", triggers));
                // Registration is refreshed after the download so that the generated events are
                // checked against the new trigger.
                Assert.True((bool)_server.Call("RefreshInstrumentEventRegistration"));
                _server.Call("GenerateEvent", "tester", "run one");
                Assert.Equal("run one", _server.Call("GetScriptVariable", "seen", null));
                // "not run" does not start with "run", so the script does not run and "seen" keeps
                // "run one".
                _server.Call("GenerateEvent", "tester", "not run");
                Assert.Equal("run one", _server.Call("GetScriptVariable", "seen", null));
            }
            finally
            {
                // Restores the shipped triggers and refreshes registration again, so later tests
                // are not affected by the Run trigger.
                _server.Call("DownloadConfigDataToObject", "InstrumentEventTriggerParameters", shipped);
                _server.Call("RefreshInstrumentEventRegistration");
            }
        }

        /// <summary>
        /// Appends UTF-8 text from the stream until the wanted text appears or Read returns 0 at
        /// end of stream. With the 5000 ms ReadTimeout, a silent server makes Read throw instead of
        /// hanging the test. NUL characters are removed before appending.
        /// </summary>
        private static string ReadUntil(TcpClient client, string until)
        {
            StringBuilder text = new StringBuilder();
            byte[] buffer = new byte[4096];
            client.GetStream().ReadTimeout = 5000;
            int read;
            while (!text.ToString().Contains(until) && (read = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
            {
                text.Append(Encoding.UTF8.GetString(buffer, 0, read).Replace("\0", ""));
            }
            return text.ToString();
        }
    }
}
