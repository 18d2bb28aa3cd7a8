/*
 * Drives the fluidics commands of the shared server by writing simulated IO values with
 * SetSimIOData and reading the results back through the Get commands. State commands return text,
 * which Read parses into the hardware enums, so the assertions compare enum values. Tests that
 * force a sensor into an alarm state undo it in a finally block, so the pump can start again in
 * the tests that follow. The last test also reaches the instrument's private SPI object by
 * reflection, to collect the node event messages raised by the simulated values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Hardware;
using Mirovex.Core.Instrument;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Xunit;

namespace Mirovex.Tests
{
    /// <summary>
    /// The fluidics commands on the shipped configuration (Simulation on): controller readings, pumps,
    /// solenoids, leak and float sensors, and the node events the simulated values raise.
    /// </summary>
    public class FluidicsCommandTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Device names from the shipped configuration, used across the tests.
        /// </summary>
        private const string PumpName = "CouplingPump", LeakName = "TroughLeak", FloatName = "ReservoirFloat";
        private readonly ServerFixture _server;

        public FluidicsCommandTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Enum.Parse turns the command's string result into T and throws if the text is not a
        /// member of T.
        /// </summary>
        private T Read<T>(string command, params object[] args)
        {
            return (T)Enum.Parse(typeof(T), (string)_server.Call(command, args));
        }

        /// <summary>
        /// Every element of the path but the last names a node in the simulated IO tree, and the
        /// last names the value to set. The assertion requires the server to accept it.
        /// </summary>
        private void Sim(object value, params string[] path)
        {
            Assert.True((bool)_server.Call("SetSimIOData", new SimIOData(value, path)));
        }

        [Fact]
        public void Controller_ReadingsFollowSimulatedIO()
        {
            Assert.Equal("FluidicsCtrl 0.00.000", _server.Call("GetFluidicsControllerFirmwareVersion"));
            Assert.Equal("01-01-1999", _server.Call("GetFluidicsControllerFirmwareBuildDate"));
            Assert.True((bool)_server.Call("ProgramFluidicsController", true));
            // Without any simulated value set, the board temperature reads 40.0.
            Assert.Equal(40.0, _server.Call("GetFluidicsBoardTemperature"));
            Sim(27.5, "Fluidics", "CouplingFluidTemp");
            Sim(-35.0, "Fluidics", "VaccumPressure");
            // For pressure, the sensor name GripperSensor2 sits in the path before the property,
            // and GetCompressedAirPressure takes that same name.
            Sim(420.0, "Fluidics", "PressureSensor", "GripperSensor2", "CompressedAirPressure");
            Assert.Equal(27.5, _server.Call("GetCouplingFluidTemperature"));
            Assert.Equal(-35.0, _server.Call("GetVaccumPressure"));
            Assert.Equal(420.0, _server.Call("GetCompressedAirPressure", "GripperSensor2"));
            // The other sensor keeps its threshold as its default reading.
            Assert.Equal(0.0, _server.Call("GetCompressedAirPressure", "GripperSensor1"));
        }

        [Fact]
        public void Pump_ModesSetStateAndSpeed()
        {
            // Each tuple gives a mode name with the state and speed expected after it. For
            // example, "flush" gives Flushing at 600, and "decontam" gives Decontaminating at
            // speed 0.
            var modes = new[]
            {
                ("idle", Pump.State.Running, 100),
                ("flush", Pump.State.Flushing, 600),
                ("normal", Pump.State.Running, 300),
                ("decontam", Pump.State.Decontaminating, 0),
                ("off", Pump.State.Stopped, 0),
            };
            // The modes are set one after another, each starting from the previous mode, and the
            // list ends with the pump off.
            foreach (var (mode, state, speed) in modes)
            {
                Assert.True((bool)_server.Call("SetFluidicsPumpModeXml", PumpName, mode));
                Assert.Equal(state, Read<Pump.State>("GetFluidicsPumpState", PumpName));
                Assert.Equal(speed, _server.Call("GetFluidicsPumpSpeed", PumpName));
            }
            // The non-Xml command accepts the same mode names.
            Assert.True((bool)_server.Call("SetFluidicsPumpMode", PumpName, "flush"));
            Assert.Equal(Pump.State.Flushing, Read<Pump.State>("GetFluidicsPumpState", PumpName));
            // An explicit speed overrides the speed the mode set.
            Assert.True((bool)_server.Call("SetFluidicsPumpSpeed", PumpName, 250));
            Assert.Equal(250, _server.Call("GetFluidicsPumpSpeed", PumpName));
        }

        [Fact]
        public void Pump_SimulatedSpeedAndStateKeptInStep()
        {
            // Starts from normal mode, then changes only the simulated speed. A speed of 0 reads
            // back as Stopped, and 150 as Starting rather than Running.
            _server.Call("SetFluidicsPumpMode", PumpName, "normal");
            Sim(0, "Fluidics", "Pump", PumpName, "PumpSpeed");
            Assert.Equal(Pump.State.Stopped, Read<Pump.State>("GetFluidicsPumpState", PumpName));
            Sim(150, "Fluidics", "Pump", PumpName, "PumpSpeed");
            Assert.Equal(Pump.State.Starting, Read<Pump.State>("GetFluidicsPumpState", PumpName));
            // Forcing the simulated state to RunningDry makes the reported speed 0, so state and
            // speed are kept consistent in both directions.
            Sim(Pump.State.RunningDry, "Fluidics", "Pump", PumpName, "State");
            Assert.Equal(0, _server.Call("GetFluidicsPumpSpeed", PumpName));
        }

        [Fact]
        public void Pump_LeakBlocksStartButNotStop()
        {
            // The wet reading is set before the try, and the finally block sets it back to Dry so
            // later tests can start the pump.
            Sim(LeakSensor.State.Wet, "Fluidics", "LeakSensor", LeakName, "State");
            try
            {
                Assert.Equal(LeakSensor.State.Wet, Read<LeakSensor.State>("GetFluidicsLeakSensorState", LeakName));
                // The pump is stopped first, so the refused start is checked from Stopped.
                _server.Call("SetFluidicsPumpMode", PumpName, "off");
                // Starting in normal mode while wet throws FluidicsLeakDetected with the sensor's
                // name in the message, and the pump stays Stopped.
                var error = Assert.Throws<CoreException>(() => _server.Call("SetFluidicsPumpModeXml", PumpName, "normal"));
                Assert.Equal((int)ErrorCode.FluidicsLeakDetected, error.Code);
                Assert.Contains(LeakName, error.Message);
                Assert.Equal(Pump.State.Stopped, Read<Pump.State>("GetFluidicsPumpState", PumpName));
                // Decontaminate and off are still accepted while the sensor is wet.
                Assert.True((bool)_server.Call("SetFluidicsPumpModeXml", PumpName, "decontam"));
                Assert.True((bool)_server.Call("SetFluidicsPumpModeXml", PumpName, "off"));
            }
            finally
            {
                Sim(LeakSensor.State.Dry, "Fluidics", "LeakSensor", LeakName, "State");
            }
            // Once the sensor is dry, normal mode starts again.
            Assert.True((bool)_server.Call("SetFluidicsPumpModeXml", PumpName, "normal"));
        }

        [Fact]
        public void Solenoid_SetAndReadBack()
        {
            // true maps to Solenoid.State.On and false to Off.
            Assert.True((bool)_server.Call("SetFluidicsSolenoidStateAsBool", "DrainValve", true));
            Assert.Equal(Solenoid.State.On, Read<Solenoid.State>("GetFluidicsSolenoidState", "DrainValve"));
            Assert.True((bool)_server.Call("SetFluidicsSolenoidStateAsBool", "DrainValve", false));
            Assert.Equal(Solenoid.State.Off, Read<Solenoid.State>("GetFluidicsSolenoidState", "DrainValve"));
        }

        /// <summary>
        /// The rows are sample levels with their expected states. Both 3 and 5 give Empty, and 15,
        /// 50, 80 and 95 step through Low, Normal, High and Full; the exact bounds between the
        /// states lie somewhere between these points.
        /// </summary>
        [Theory]
        [InlineData(3.0, Float.State.Empty)]
        [InlineData(5.0, Float.State.Empty)]
        [InlineData(15.0, Float.State.Low)]
        [InlineData(50.0, Float.State.Normal)]
        [InlineData(80.0, Float.State.High)]
        [InlineData(95.0, Float.State.Full)]
        public void FloatSensor_LevelGivesState(double level, Float.State state)
        {
            Sim(level, "Fluidics", "FloatSensor", FloatName, "Value");
            // GetFluidLevel returns the simulated value unchanged.
            Assert.Equal(level, _server.Call("GetFluidLevel", FloatName));
            Assert.Equal(state, Read<Float.State>("GetFluidicsFloatSensorState", FloatName));
        }

        /// <summary>
        /// Each row gives the command, the expected error code, and any arguments that follow the
        /// device name. Five commands give HardwareMissingSubcomponent for an unknown name, while
        /// GetCompressedAirPressure gives INVALID_PARAMETER.
        /// </summary>
        [Theory]
        [InlineData("GetFluidicsPumpState", ErrorCode.HardwareMissingSubcomponent)]
        [InlineData("SetFluidicsPumpModeXml", ErrorCode.HardwareMissingSubcomponent, "idle")]
        [InlineData("SetFluidicsSolenoidStateAsBool", ErrorCode.HardwareMissingSubcomponent, true)]
        [InlineData("GetFluidicsLeakSensorState", ErrorCode.HardwareMissingSubcomponent)]
        [InlineData("GetFluidLevel", ErrorCode.HardwareMissingSubcomponent)]
        [InlineData("GetCompressedAirPressure", ErrorCode.INVALID_PARAMETER)]
        public void UnknownName_Refused(string command, ErrorCode code, params object[] more)
        {
            // The unknown device name is the first argument, with the row's extra values, such as
            // "idle" or true, appended after it.
            var args = new List<object> { "NoSuchDevice" };
            args.AddRange(more);
            var error = Assert.Throws<CoreException>(() => _server.Call(command, args.ToArray()));
            Assert.Equal((int)code, error.Code);
            Assert.Contains("NoSuchDevice", error.Message);
        }

        [Fact]
        public void SimulatedValues_RaiseNodeEvents()
        {
            // Tightens the tolerances on the live controller object, so the temperature steps
            // below cross the warning and error bounds.
            FluidicsController controller = _server.Server.Config.GetFluidicsController();
            controller.TemperatureWarningTolerance = 1;
            controller.TemperatureErrorTolerance = 3;
            // Reflection reads the private _spi field of InstrumentController, so renaming that
            // field breaks this test at run time.
            var spi = (SPI)typeof(InstrumentController).GetField("_spi", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_server.Server.Instrument);
            // Subscribes a queue to the SPI messages matching the pattern, which the fluidics node
            // events below match.
            SpiMessageQueue events = spi.RegisterForEvent("F . .+");
            try
            {
                // The three temperatures are set in order, and the expected list holds one T event
                // for each: T0, T1, T2.
                foreach (double t in new[] { 25.5, 27.0, 19.0 })
                {
                    Sim(t, "Fluidics", "CouplingFluidTemp");
                }
                Sim(-5.0, "Fluidics", "VaccumPressure");
                Sim(-50.0, "Fluidics", "PressureSensor", "CleanDryAirPressureKPa", "CompressedAirPressure");
                Sim(12.0, "Fluidics", "FloatSensor", FloatName, "Value");
                var received = new List<string>();
                // Drains the queue using MessageCount, because Get blocks on an empty queue.
                while (events.MessageCount() > 0)
                {
                    received.Add(events.Get().message);
                }
                // Six messages for the six Sim calls, in the same order as the calls.
                Assert.Equal(new[] { "F 0 1 T0", "F 0 1 T1", "F 0 1 T2", "F 0 1 V0", "F 0 1 C00", "F 0 1 W20" }, received);
            }
            finally
            {
                // Deregisters the queue in finally, so it stops collecting messages after the
                // test.
                spi.DeregisterForEvent(events);
            }
        }
    }
}
