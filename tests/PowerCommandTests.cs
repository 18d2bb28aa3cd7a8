/*
 * Exercises the instrument's power-switch, system-board, LED-scene, Tahoe IO and hardware-version
 * commands in two ways. The first tests go through the shared server fixture by command name. They
 * feed simulated hardware values in through SetSimIODataXml and read the results back, with port
 * lists decoded from XML and enums compared by name. The OverSpi tests instead build an
 * InstrumentController over an SpiTransport. Its Replies map gives the board's answer to each
 * exact command string, and its Sent list records what went out. The fixture is shared by every
 * test in the class, so state that one fixture test leaves behind can be seen by later ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Daq.Spi.Device;
using Mirovex.Core.Instrument;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using Xunit;

namespace Mirovex.Tests
{
    /// <summary>
    /// xUnit creates one ServerFixture for the whole class and passes that same instance to the
    /// constructor of every test.
    /// </summary>
    public class PowerCommandTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public PowerCommandTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Results come back boxed as object, and Assert.Equal on an object is type-sensitive, so
        /// expected literals must match the returned type: 40.0 for a double reading, 0 for an int
        /// fan speed.
        /// </summary>
        private object Call(string command, params object[] args) => _server.Call(command, args);

        // Lists of ints go over the wire as XML.
        private List<int> Ports(string command) => CoreHelper.FromXMLString<List<int>>((string)Call(command));

        /// <summary>
        /// Board-level readings such as EnclosureTemp pass null for both subType and name, while
        /// switches and inputs are addressed by subType and name.
        /// </summary>
        private void Simulate(SimIOData.SimIOObjectType type, string subType, string name, string property, object value)
        {
            Assert.True((bool)Call("SetSimIODataXml", SimIOData.ToXml(new SimIOData(type, subType, name, property, value))));
        }

        /// <summary>
        /// Red blinks with a 500 ms cycle up to 80 percent and blue stays on at 30 percent, while
        /// green keeps its default. Over SPI this yields exactly five LED commands, one of them for
        /// green.
        /// </summary>
        private static PowerLedScene Scene(string name)
        {
            var scene = new PowerLedScene { Name = name };
            scene.config.Red.Mode = PowerLedColorConfig.PowerLedColorMode.Blink;
            scene.config.Red.CycleTimeMs = 500;
            scene.config.Red.MaxPercent = 80;
            scene.config.Blue.Mode = PowerLedColorConfig.PowerLedColorMode.On;
            scene.config.Blue.MaxPercent = 30;
            return scene;
        }

        [Fact]
        public void PowerSwitches_EnableDisableAndPortLists()
        {
            // Two ports are enabled so the lists can be checked for ascending order, and then for
            // the removal of just one port.
            Assert.True((bool)Call("EnablePowerSwitch", 2));
            Assert.True((bool)Call("EnablePowerSwitch", 4));
            Assert.Equal("On", Call("GetPowerStatus", 2));   // enums come back by name
            Assert.Equal(new List<int> { 2, 4 }, Ports("GetPoweredOnPorts"));
            // Through the fixture the active-load list mirrors the powered-on list, whereas the
            // SPI test expects the same query to throw InstrumentPcPowerControl.
            Assert.Equal(new List<int> { 2, 4 }, Ports("GetActiveLoadPorts"));
            Assert.True((bool)Call("DisablePowerSwitch", 2));
            Assert.Equal("Off", Call("GetPowerStatus", 2));
            Assert.Equal(new List<int> { 4 }, Ports("GetPoweredOnPorts"));

            // Error and Open states are reached only through simulation, and each port shows up in
            // its own list and not in the other.
            Simulate(SimIOData.SimIOObjectType.SystemBoard, "PowerSwitch", "7", "State", PowerStatus.Error);
            Simulate(SimIOData.SimIOObjectType.SystemBoard, "PowerSwitch", "8", "State", PowerStatus.Open);
            Assert.Equal(new List<int> { 7 }, Ports("GetPowerErrorPorts"));
            Assert.Equal(new List<int> { 8 }, Ports("GetOpenPowerPorts"));
            Assert.Equal("Error", Call("GetPowerStatus", 7));
        }

        [Fact]
        public void PowerSwitchByName_UnknownNameHasNoSwitch()
        {
            // An unknown name yields -1 from the ID lookup, and the by-name enable and disable
            // calls return false instead of throwing.
            Assert.Equal(-1, Call("GetPowerSwitchID", NodeType.Axis, "NoSuchAxis"));
            Assert.False((bool)Call("EnablePowerSwitchByName", NodeType.IO, "NoSuchPort"));
            Assert.False((bool)Call("DisablePowerSwitchByName", NodeType.Axis, "NoSuchAxis"));
        }

        [Fact]
        public void LedScenes_FromXmlAndByConfiguredName()
        {
            // A scene sent as XML is applied even though it is not in the configuration, but
            // selecting it by name fails with InvalidParameter until it is saved. XML that is not
            // a scene throws.
            Assert.True((bool)Call("SetPowerLedSceneFromXml", Scene("Battery").ToXMLString()));
            Assert.Throws<CoreException>(() => Call("SetPowerLedSceneFromXml", "<nope/>"));
            var error = Assert.Throws<CoreException>(() => Call("SetPowerLedScene", "Battery"));
            Assert.Equal((int)ErrorCode.InvalidParameter, error.Code);

            // Reads the current board parameters, appends two scenes and writes them back, after
            // which the lookup by name succeeds.
            var board = CoreHelper.FromXMLString<SystemBoardParameters>((string)Call("GetSerializedDataObject", typeof(SystemBoardParameters).FullName));
            board.SystemBoard.PowerLedScenes.Add(Scene("Battery"));
            board.SystemBoard.PowerLedScenes.Add(Scene("Normal"));
            Assert.True((bool)Call("SetSerializedSystemBoardParameters", board.ToXMLString()));
            Assert.True((bool)Call("SetPowerLedScene", "Normal"));
        }

        [Fact]
        public void SystemBoard_ReadingsFollowSimulatedValues()
        {
            // With nothing simulated yet, the board reports 40.0 degrees, full battery voltage, a
            // fan speed of 0 and PC power on.
            Assert.Equal(40.0, Call("GetSystemBoardTemp"));
            Assert.Equal(SystemBoard.BATTERY_FULL_VOLTAGE, Call("GetBatteryVoltage"));
            Assert.Equal(0, Call("GetSystemBoardFanSpeedRPM"));
            Assert.True((bool)Call("GetPcPowerOn"));
            Assert.True((bool)Call("SetEnclosureFailureTempLimit", 45));

            Simulate(SimIOData.SimIOObjectType.SystemBoard, null, null, "EnclosureTemp", 35.5);
            Simulate(SimIOData.SimIOObjectType.SystemBoard, null, null, "FanSpeedRPM", 2400);
            Assert.Equal(35.5, Call("GetEnclosureTemp"));
            Assert.Equal(2400, Call("GetSystemBoardFanSpeedRPM"));

            // With an ESTOP input configured, the e-stop follows that input.
            Assert.False((bool)Call("GetIsEstopActuated"));
            // ESTOP is an IO-controller input: a value of 1 actuates the e-stop and 0 releases it.
            Simulate(SimIOData.SimIOObjectType.IO, "IOController", "ESTOP", "Value", 1);
            Assert.True((bool)Call("GetIsEstopActuated"));
            Simulate(SimIOData.SimIOObjectType.IO, "IOController", "ESTOP", "Value", 0);
            Assert.False((bool)Call("GetIsEstopActuated"));   // clears the process-wide EmoIsActive again
        }

        [Fact]
        public void TahoeIO_StubbedNodeAnswers()
        {
            // The Tahoe IO node is stubbed here, so these fixed strings and numbers come back
            // without any hardware.
            Assert.Equal("TahoeIO 0.00.000", Call("GetTahoeIOFirmwareVersion"));
            Assert.Equal("01-01-1999", Call("GetTahoeIOFirmwareBuildDate"));
            Assert.Equal(22.0, Call("GetTahoeIOBoardTempC"));
            Assert.True((bool)Call("IsTahoe24VPowerEnabled"));
            Assert.True((bool)Call("ProgramTahoeIoNode", true));
            Assert.True((bool)Call("WriteTahoeIOParametersToBoard"));

            Assert.False((bool)Call("ReadTahoeDigitalInput", 4));
            // In this configuration, digital input 4 follows the DryerDown DIO and analog input 3
            // follows HumiditySensor.
            Simulate(SimIOData.SimIOObjectType.IONode, "DIO", "DryerDown", "State", true);
            Assert.True((bool)Call("ReadTahoeDigitalInput", 4));
            Simulate(SimIOData.SimIOObjectType.IONode, "HumiditySensor", "HumiditySensor", "Value", 45.5);
            Assert.Equal(45.5, Call("ReadTahoeAnalogInput", 3));
            // An ID with no configured DIO throws, and the message contains "Invalid DIO ID".
            var error = Assert.Throws<CoreException>(() => Call("ReadTahoeDigitalInput", 42));
            Assert.Contains("Invalid DIO ID", error.Message);
        }

        [Fact]
        public void HardwareVersion_ListsConfiguredNodesOnlyWhenAsked()
        {
            // Passing true fills Nodes, starting with IOProcessor, LogProcessor and X in that
            // order. Passing false leaves the Nodes element out of the XML entirely.
            var version = CoreHelper.FromXMLString<HardwareVersion>((string)Call("GetHardwareVersion", true));
            var names = version.Nodes.ConvertAll(n => n.Name);
            Assert.Equal(new[] { "IOProcessor", "LogProcessor", "X" }, names.GetRange(0, 3));
            Assert.Contains("ESTOP", names);
            Assert.DoesNotContain("TahoeIOController", names);   // stubbed nodes are left out
            Assert.Equal("0.0", version.HardwareRevision);
            Assert.DoesNotContain("<Nodes>", (string)Call("GetHardwareVersion", false));
        }

        [Fact]
        public void OverSpi_PowerPortsDecodeTheBoardsMasks()
        {
            // Each SPI test builds its own transport and controller, so reply tables and Sent
            // never carry over between tests.
            var transport = new SpiTransport();
            var instrument = OverSpi(transport);
            // Enabling switch 3 sends "sys n2" and disabling it sends "sys f2", because one-based
            // 3 becomes zero-based 2. A bare "ok" acknowledges the command.
            transport.Replies["sys n2"] = "ok";
            transport.Replies["sys f2"] = "ok";
            // The status mask 0005 is binary 101, so bits 0 and 2 are set, which are ports 1 and
            // 3. The open mask 0x8 sets bit 3, which is port 4. Error mask 0 flags nothing, so
            // port 2 reads Off.
            transport.Replies["sys ?s"] = "ok 0005";
            transport.Replies["sys ?e"] = "ok 0";
            transport.Replies["sys ?o"] = "ok 0x8";
            // The unparseable zz payload sits under "sys ?c", and the active-load query below is
            // expected to fail with InstrumentPcPowerControl.
            transport.Replies["sys ?c"] = "ok zz";

            Assert.True(instrument.EnablePowerSwitch(3));      // switches are one-based, the board's zero-based
            Assert.True(instrument.DisablePowerSwitch(3));
            Assert.Equal(new List<int> { 1, 3 }, instrument.GetPoweredOnPorts());
            Assert.Equal(PowerStatus.On, instrument.GetPowerStatus(3));
            Assert.Equal(PowerStatus.Open, instrument.GetPowerStatus(4));
            Assert.Equal(PowerStatus.Off, instrument.GetPowerStatus(2));
            // Error mask 4 sets bit 2, which is port 3, so that port reports Error even though the
            // status mask still has it on.
            transport.Replies["sys ?e"] = "ok 4";
            Assert.Equal(PowerStatus.Error, instrument.GetPowerStatus(3));   // error outranks on

            var error = Assert.Throws<CoreException>(() => instrument.GetActiveLoadPorts());
            Assert.Equal((int)ErrorCode.InstrumentPcPowerControl, error.Code);
            // A null reply stands for no answer from the board, and it surfaces as InstrumentSpi
            // rather than as a parse failure.
            transport.Replies["sys ?Bv"] = null;
            error = Assert.Throws<CoreException>(() => instrument.GetBatteryVoltage());   // no answer
            Assert.Equal((int)ErrorCode.InstrumentSpi, error.Code);
        }

        [Fact]
        public void OverSpi_SystemBoardReadingsAndLedScene()
        {
            var transport = new SpiTransport();
            var instrument = OverSpi(transport);
            // Each reply is "ok" followed by a number: ?PC 0 means PC power is off and ?E 1 means
            // the e-stop is actuated.
            transport.Replies["sys ?Tb"] = "ok 41.5";
            transport.Replies["sys ?f"] = "ok 2400";
            transport.Replies["sys ?PC"] = "ok 0";
            transport.Replies["sys ?E"] = "ok 1";
            Assert.Equal(41.5, instrument.GetSystemBoardTemp());
            Assert.Equal(2400, instrument.GetSystemBoardFanSpeedRPM());
            Assert.False(instrument.GetPcPowerOn());
            Assert.True(instrument.GetIsEstopActuated());
            // An "err" reply makes the query throw instead of returning a value.
            transport.Replies["sys ?E"] = "err e1";
            Assert.Throws<CoreException>(() => instrument.GetIsEstopActuated());
            transport.Replies["sys ?E"] = "ok 0";
            Assert.False(instrument.GetIsEstopActuated());   // clears the process-wide EmoIsActive again

            // Only these five LED commands get replies. Sent entries carry a prefix before the
            // command, so the filter matches " sys L" or " sys M" and strips everything up to the
            // first space. The order must match exactly.
            foreach (string cmd in new[] { "sys LRb500", "sys MR80", "sys LGf", "sys LBo", "sys MB30" })
            {
                transport.Replies[cmd] = "ok";
            }
            Assert.True(instrument.SetPowerLedSceneFromXml(Scene("Battery").ToXMLString()));
            Assert.Equal(new[] { "sys LRb500", "sys MR80", "sys LGf", "sys LBo", "sys MB30" },
                transport.Sent.FindAll(s => s.Contains(" sys L") || s.Contains(" sys M")).ConvertAll(s => s.Substring(s.IndexOf(' ') + 1)));
        }

        [Fact]
        public void OverSpi_TahoeIOAndHardwareVersion()
        {
            var transport = new SpiTransport();
            var instrument = OverSpi(transport);
            // The Tahoe IO commands are addressed "nio 0 15". The build-date reply 021524 has no
            // "ok" prefix, yet it is read as 02-15-2024, month, day and two-digit year.
            transport.Replies["nio 0 15 ?D"] = "021524";
            transport.Replies["nio 0 15 ?F"] = "ok 1.02.003";
            transport.Replies["nio 0 15 ?T"] = "ok 31.5";
            transport.Replies["nio 0 15 ?W"] = "ok 1";
            transport.Replies["nio 0 15 ?D4"] = "ok 0";
            // The parameter write gets "err e1", which surfaces as HardwareErrorResponse.
            transport.Replies["nio 0 15 EIw0"] = "err e1";
            Assert.Equal("02-15-2024", instrument.GetTahoeIOFirmwareBuildDate());
            Assert.Equal("1.02.003", instrument.GetTahoeIOFirmwareVersion());
            Assert.Equal(31.5, instrument.GetTahoeIOBoardTempC());
            Assert.True(instrument.IsTahoe24VPowerEnabled());
            Assert.False(instrument.ReadTahoeDigitalInput(4));
            // A four-digit date payload such as 0215 is rejected with CoreException.
            transport.Replies["nio 0 15 ?D"] = "ok 0215";
            Assert.Throws<CoreException>(() => instrument.GetTahoeIOFirmwareBuildDate());
            var error = Assert.Throws<CoreException>(() => instrument.WriteTahoeIOParametersToBoard());
            Assert.Equal((int)ErrorCode.HardwareErrorResponse, error.Code);

            // The hardware revision is built from node "0"'s board major and minor numbers, so 3
            // and 2 become "3.2".
            transport.Nodes["0"] = new SpiTransport.Node { BoardMajor = 3, BoardMinor = 2 };
            Assert.Equal("3.2", instrument.GetHardwareVersion(false).HardwareRevision);
        }

        // The program's classes over the SPI stand-in, Simulation off, system board and Tahoe IO marked not stubbed.
        private InstrumentController OverSpi(SpiTransport transport)
        {
            var config = new ConfigController(new CoreLogger(), Path.Combine(_server.Folder, "Config"), false);
            config.InitializeConfigurations(false);
            // Both Stubbed flags are cleared after InitializeConfigurations, so these parts answer
            // through SPI commands instead of from the fixed values the fixture tests see.
            config.SystemBoardParameters.SystemBoard.Stubbed = false;
            config.TahoeIOParameters.TahoeIOController.Stubbed = false;
            return new InstrumentController(new CoreLogger(), config, new SPI(new CoreLogger(), transport));
        }
    }
}
