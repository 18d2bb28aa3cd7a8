/*
 * Drives IO, LCD and status-light commands by name through the server fixture's Call dispatch,
 * then checks the results, the simulated values and the error codes. Unknown or wrong-kind names
 * are expected to fail with a CoreException carrying InvalidParameter, and the Code helper
 * extracts that code. Simulated inputs are changed by reading the simulation list as XML, editing
 * one entry and sending it back. One fixture instance serves all tests in the class, so tests that
 * switch off simulation, unstub peripherals or change node types restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Xunit;

namespace Mirovex.Tests
{
    /// <summary>
    /// IO, LCD and status-light commands through the start's command dispatch, on the shipped
    /// configuration (ports ESTOP, DoorLock, CouplingTemp; IO node IONode1 at Can1/2 with
    /// ValveDrive and VacuumSensor; the Tahoe IO node; FrontLCD and StatusLight).
    /// </summary>
    public class IoCommandTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared across the class through IClassFixture, so IO values set in one test stay visible
        /// to later ones.
        /// </summary>
        private readonly ServerFixture _server;
        private static readonly NodeAddress IONode1 = new NodeAddress(CanBusID.Can1, NodeType.IO, 2);

        public IoCommandTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Returns the error code of the CoreException the call must throw. The assertion fails if
        /// nothing is thrown or if another exception type is thrown.
        /// </summary>
        private int Code(Action call)
        {
            return Assert.Throws<CoreException>(call).Code;
        }

        /// <summary>
        /// Sets the listed simulated value whose path holds name.
        /// </summary>
        private void SetSim(string name, object value)
        {
            // First picks the first listed entry whose path merely contains name, and throws if
            // none does. The edited entry goes back as XML, and the server must report success.
            SimIOData data = SimIOData.FromXmlList((string)_server.Call("GetSimIODataList")).First(d => d.Path.Contains(name));
            data.Value = value;
            Assert.True((bool)_server.Call("SetSimIODataXml", SimIOData.ToXml(data)));
        }

        [Fact]
        public void DigitalSignals_SetAndReadByName()
        {
            Assert.True((bool)_server.Call("SetDIOByName", "DoorLock", true));
            Assert.Equal(1, _server.Call("GetDigitalSignalValueByName", "DoorLock"));
            Assert.True((bool)_server.Call("SetDIOByName", "DoorLock", false));
            Assert.Equal(0, _server.Call("GetDigitalSignalValueByName", "DoorLock"));

            // A name that is no IO port is a digital input of the Tahoe IO node.
            SetSim("UserDoorClosed", true);
            Assert.Equal(1, _server.Call("GetDigitalSignalValueByName", "UserDoorClosed"));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("GetDigitalSignalValueByName", "NoSuchInput")));
            // A Tahoe input can be read by name, but writing to it is expected to be rejected as
            // an invalid parameter.
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("SetDIOByName", "UserDoorClosed", true)));
        }

        [Fact]
        public void AnalogSignals_PortNodeSensorTahoeInputAndOutput()
        {
            Assert.True((bool)_server.Call("AnalogWrite", "ValveDrive", 2.5));
            // The written voltage is expected to appear as the simulated Value of the ValveDrive
            // entry under the IO node's AIO data.
            Assert.Equal(2.5, _server.Call("GetSimIODataValue", SimIOData.SimIOObjectType.IONode, "AIO", "ValveDrive", "Value", 0.0));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("AnalogWrite", "NoSuchOutput", 1.0)));

            // Here the value goes straight into the instrument's simulation data instead of
            // through the XML round trip in SetSim.
            _server.Server.Instrument.SetSimIOData(new SimIOData(SimIOData.SimIOObjectType.IONode, "AnalogSensor", "VacuumSensor", "Value", -55.5));
            Assert.Equal(-55.5, _server.Call("GetAnalogSignalValueByName", "VacuumSensor"));
            // CardCageTemp is neither a listed port nor the node's sensor, and it reads back its
            // simulated 31.5 unchanged.
            SetSim("CardCageTemp", 31.5);
            Assert.Equal(31.5, _server.Call("GetAnalogSignalValueByName", "CardCageTemp"));
            // An IO port reads its raw ADC value, a thermistor's simulated temperature rounded.
            SetSim("CouplingTemp", 36.6);
            Assert.Equal(37.0, _server.Call("GetAnalogSignalValueByName", "CouplingTemp"));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("GetAnalogSignalValueByName", "NoSuchSensor")));
        }

        [Fact]
        public void Thermistors_AndSensorTypes()
        {
            SetSim("CouplingTemp", 37.5);
            // GetThermistorTemp returns the simulated 37.5 as it is, unlike
            // GetAnalogSignalValueByName, which rounds the same port's value.
            Assert.Equal(37.5, _server.Call("GetThermistorTemp", "CouplingTemp"));
            // A digital port's simulated value is an int; it still reads as a temperature.
            Assert.Equal(0.0, _server.Call("GetThermistorTemp", "ESTOP"));
            // An unknown port name gives InvalidParameter for both the temperature read and the
            // sensor-type call.
            Assert.True((bool)_server.Call("SetAdcSensorType", "CouplingTemp"));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("GetThermistorTemp", "NoSuchPort")));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("SetAdcSensorType", "NoSuchPort")));
        }

        [Fact]
        public void AmplifierGain_FromXml()
        {
            // Gain accepts either the enum's XML form or a bare name such as Low. An unknown name
            // throws, and no code is checked for it.
            Assert.True((bool)_server.Call("SetAmplifierGainFromXml", AmplifierGain.High.ToXMLString()));
            Assert.Equal("High", _server.Call("GetAmplifierGain"));
            Assert.True((bool)_server.Call("SetAmplifierGainFromXml", "Low"));
            Assert.Equal("Low", _server.Call("GetAmplifierGain"));
            Assert.Throws<CoreException>(() => _server.Call("SetAmplifierGainFromXml", "Loudest"));
        }

        [Fact]
        public void SimIOData_SetXmlAndReadBack()
        {
            // ESTOP is set back to 0 at the end, because the shared fixture would otherwise carry
            // the raised value into other tests.
            SetSim("ESTOP", 1);
            Assert.Equal(1, _server.Call("GetDigitalSignalValueByName", "ESTOP"));
            SimIOData estop = SimIOData.FromXmlList((string)_server.Call("GetSimIODataList")).First(d => d.Path.Contains("ESTOP"));
            Assert.Equal(1, estop.Value);
            // Enum values come back as the enum, not as their number.
            SetSim("UserDoor", SwitchGroup.State.Open);
            Assert.Equal(SwitchGroup.State.Open, SimIOData.FromXmlList((string)_server.Call("GetSimIODataList")).First(d => d.Path.Contains("UserDoor")).Value);
            SetSim("ESTOP", 0);
        }

        [Fact]
        public void WaitForIO_ReachesAndTimesOut()
        {
            _server.Call("SetDIOByName", "DoorLock", true);
            // With DoorLock already true, the first wait returns true. Waiting for false cannot
            // succeed, so that call returns false only after its 300 ms timeout, which the
            // stopwatch checks. DoorLock is left true afterwards.
            Assert.True((bool)_server.Call("WaitForIO", "DoorLock", true, 300));
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False((bool)_server.Call("WaitForIO", "DoorLock", false, 300));
            Assert.True(watch.ElapsedMilliseconds >= 300);
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("WaitForIO", "NoSuchInput", true, 100)));
        }

        [Fact]
        public void IoNodes_DiscoverConfigureAndStubbedChecks()
        {
            // In simulation, discovery within 100 ms finds no nodes. Any address, even an
            // unconfigured node 9, counts as stubbed, and so does any port name.
            Assert.Empty(CoreHelper.FromXMLString<List<NodeVersionInfo>>((string)_server.Call("DiscoverNodes", 100)));
            Assert.True((bool)_server.Call("ConfigureNodeIfNecessary", IONode1));
            Assert.True((bool)_server.Call("IsIoPeripheralNodeAddressStubbed", new NodeAddress(CanBusID.Can1, NodeType.IO, 9)));
            Assert.True((bool)_server.Call("IsIoPeripheralNodeStubbed", "NoSuchPort", null));

            // Without simulation: the port's flag, then the IO node's, then the Tahoe IO node's.
            _server.Server.Config.Simulation = false;
            try
            {
                // Addresses 1, 2 and 15 are expected to be stubbed and 9 not. ESTOP is reported
                // stubbed, and once simulation is off an unknown port name is reported as not
                // stubbed.
                Assert.True((bool)_server.Call("IsIoPeripheralNodeAddressStubbed", new NodeAddress(CanBusID.Can1, NodeType.IO, 1)));
                Assert.True((bool)_server.Call("IsIoPeripheralNodeAddressStubbed", IONode1));
                Assert.True((bool)_server.Call("IsIoPeripheralNodeAddressStubbed", new NodeAddress(CanBusID.Can1, NodeType.IO, 15)));
                Assert.False((bool)_server.Call("IsIoPeripheralNodeAddressStubbed", new NodeAddress(CanBusID.Can1, NodeType.IO, 9)));
                Assert.True((bool)_server.Call("IsIoPeripheralNodeStubbed", "ESTOP", null));
                Assert.False((bool)_server.Call("IsIoPeripheralNodeStubbed", "NoSuchPort", null));
            }
            finally
            {
                // Restored in finally so a failed assertion cannot leave the shared server out of
                // simulation.
                _server.Server.Config.Simulation = true;
            }
        }

        [Fact]
        public void AnalogSensorEvents_ArmAndDisarm()
        {
            Assert.True((bool)_server.Call("ArmAnalogSensorEventFiring", "VacuumSensor"));
            Assert.True((bool)_server.Call("DisarmAnalogSensorEventFiring", "VacuumSensor"));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("ArmAnalogSensorEventFiring", "NoSuchSensor")));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("DisarmAnalogSensorEventFiring", "NoSuchSensor")));
        }

        [Fact]
        public void Lcd_WriteAtLineAndColumn_ClearLineAndAll()
        {
            // Each write passes an LCD line, the text and a column, and a column of -1 is
            // accepted. Clearing takes a line number, and -1 clears the whole display.
            Assert.True((bool)_server.Call("WriteToLCD", "FrontLCD", 2, "Ready", 5));
            Assert.True((bool)_server.Call("WriteToLCD", "FrontLCD", 0, "more", -1));
            Assert.True((bool)_server.Call("ClearLCD", "FrontLCD", 2));
            Assert.True((bool)_server.Call("ClearLCD", "FrontLCD", -1));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("WriteToLCD", "NoSuchLCD", 1, "x", -1)));
            // A status light is no LCD.
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("ClearLCD", "StatusLight", -1)));
        }

        [Fact]
        public void StatusLight_PatternAndColour()
        {
            // Pattern 2 with -1 and pattern 3 with 1 are both accepted, and the one-colour write
            // takes its colour as an XMLColor.
            Assert.True((bool)_server.Call("SetStatusLightPattern", "StatusLight", 2, -1));
            Assert.True((bool)_server.Call("SetStatusLightPattern", "StatusLight", 3, 1));
            Assert.True((bool)_server.Call("WriteStatusLightPatternOneColor", "StatusLight", 2, new XMLColor { Color = Color.Orange }));
            Assert.True((bool)_server.Call("ClearCurrentlyRunningStatusLightPattern", "StatusLight", 2));
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("SetStatusLightPattern", "NoSuchLight", 2, -1)));
            // FrontLCD exists but is not a status light, so it is rejected like an unknown name.
            Assert.Equal((int)ErrorCode.InvalidParameter, Code(() => _server.Call("SetStatusLightPattern", "FrontLCD", 2, -1)));
        }

        /// <summary>
        /// Not stubbed, the commands go to the SPI stand-in, whose silence is an error naming the
        /// command sent.
        /// </summary>
        [Fact]
        public void NotStubbed_CommandsGoOverSpi()
        {
            // The light and the LCD come from the shared config so their Stubbed flags and node
            // type can be put back in finally.
            IOPeripheral light = _server.Server.Config.GetStatusLight("StatusLight");
            IOPeripheral lcd = _server.Server.Config.GetIOPeripheralOfTypeByName(IOPeripheralType.IO_LCD, "FrontLCD");
            _server.Server.Config.Simulation = false;
            light.Stubbed = lcd.Stubbed = false;
            // Each command string the calls below can send is mapped to a null reply, which turns
            // the call into a CoreException.
            foreach (string command in new[] { "nio 0 1 PLC2", "nio 0 1 LC205", "nio 0 1 LX", "nio 0 1 LW{a}", "LCD 2 Ready" })
            {
                _server.Server.Transport.Replies[command] = null;
            }
            try
            {
                Assert.Contains("'nio 0 1 PLC2'", Assert.Throws<CoreException>(() => _server.Call("ClearCurrentlyRunningStatusLightPattern", "StatusLight", 2)).Message);
                Assert.Contains("'nio 0 1 LC205'", Assert.Throws<CoreException>(() => _server.Call("WriteToLCD", "FrontLCD", 2, "Ready", 5)).Message);
                Assert.Contains("'nio 0 1 LX'", Assert.Throws<CoreException>(() => _server.Call("ClearLCD", "FrontLCD", -1)).Message);
                // The text {a} is expected to reach the command unchanged, braces included.
                Assert.Contains("'nio 0 1 LW{a}'", Assert.Throws<CoreException>(() => _server.Call("WriteToLCD", "FrontLCD", 0, "{a}", -1)).Message);
                // With its node type changed to COMMON the LCD write still fails; only the
                // exception type is checked here.
                lcd.NodeType = NodeType.COMMON;
                Assert.Throws<CoreException>(() => _server.Call("WriteToLCD", "FrontLCD", 2, "Ready", 5));
            }
            finally
            {
                // Simulation, stubbing and the PERIPHERAL node type are restored so later tests
                // see the stubbed shipped setup again.
                _server.Server.Config.Simulation = true;
                light.Stubbed = lcd.Stubbed = true;
                lcd.NodeType = NodeType.PERIPHERAL;
            }
        }
    }
}
