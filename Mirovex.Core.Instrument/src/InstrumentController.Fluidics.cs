using Mirovex.Core.Daq;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.IScript;
using Mirovex.Core.NLog;
using System;
using System.Runtime.ConstrainedExecution;
using System.ServiceModel;
using System.Collections.Generic;
using System.Runtime.Remoting;
using Mirovex.Core.Hardware;
using System.Threading;
using System.Reflection;

namespace Mirovex.Core.Instrument
{
    /// <summary>
    /// Fluidics control functions
    /// </summary>
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        #region Fluidics Controller support
        /// <summary>
        /// Read the fluidics firmware version
        /// </summary>
        /// <returns>The string containing fw version</returns>
        /// <exception cref="CoreException">Thrown when error encountered when reading fw version from fluidics</exception>
        public string GetFluidicsControllerFirmwareVersion()
        {
            return GetNodeVersion(ConfigController.FluidicsPneumaticsIO.FluidicsController.Address);
        }
        
        /// <summary>
        /// Read the fluidics firmware build date
        /// </summary>
        /// <returns>the Date string</returns>
        /// <exception cref="CoreException">Thrown when error encountered when reading fw version from fluidics</exception>
        public string GetFluidicsControllerFirmwareBuildDate()
        {
            string datestring = "";
            FluidicsController fluidicsController;
            if (FluidicsControllerIsStubbed(out fluidicsController))
            {
                // A fixed placeholder date is returned when the controller is stubbed, so that
                // callers still get a well-formed string.
                datestring = "01-01-1999";
            }
            else
            {
                string response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?D");
                string data;
                if (parseCommandResponse(response, out data, 1) != CommandResponse.OK)
                {
                    throw new CoreException(ErrorCode.HardwareResponseInvalid, SubsystemCode.Instrument,
                        "GetFluidicsControllerFirmwareBuildDate command failed [" + response + "]",
                        EventIDs.InstrumentController);
                }

                // The firmware date must be exactly six digits, in the order first pair, second
                // pair, two-digit year. For example, "031522" becomes "03-15-2022". The century is
                // always taken as 20.
                if (data.Length != 6)
                {
                    throw new CoreException(ErrorCode.HardwareErrorRange, SubsystemCode.Instrument,
                        "GetFluidicsControllerFirmwareBuildDate invalid response format [" + response + "]",
                        EventIDs.InstrumentController);
                }

                datestring = String.Format("{0}-{1}-20{2}", data.Substring(0, 2), data.Substring(2, 2), data.Substring(4, 2));
            }

            return datestring;
        }

        /// <summary>
        /// Read the fluidics firmware build time
        /// </summary>
        /// <returns>the time string</returns>
        /// <exception cref="CoreException">Thrown when error encountered when reading fw version from fluidics</exception>
        public string GetFluidicsControllerFirmwareBuildTime()
        {
            string timestring = "";
            FluidicsController fluidicsController;
            if (FluidicsControllerIsStubbed(out fluidicsController))
            {
                timestring = "12:00:00 AM";
            }
            else
            {
                string response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?t");
                string data;
                if (parseCommandResponse(response, out data, 1) != CommandResponse.OK)
                {
                    throw new CoreException(ErrorCode.HardwareResponseInvalid, SubsystemCode.Instrument,
                        "GetFluidicsControllerFirmwareBuildTime command failed [" + response + "]",
                        EventIDs.InstrumentController);
                }

                // The firmware time must be six digits, hhmmss. For example, "143005" becomes
                // "14:30:05".
                if (data.Length != 6)
                {
                    throw new CoreException(ErrorCode.HardwareErrorRange, SubsystemCode.Instrument,
                        "GetFluidicsControllerFirmwareBuildDate invalid response format [" + response + "]",
                        EventIDs.InstrumentController);
                }

                timestring = String.Format("{0}:{1}:{2}", data.Substring(0, 2), data.Substring(2, 2), data.Substring(4, 2));
            }

            return timestring;
        }
        #endregion Fluidics Controller support

        #region Fluidics Pump support
        /// <summary>
        /// Get a Pump from the Fluidics node by pump name
        /// </summary>
        /// <param name="fluidicsController">Fluidics node</param>
        /// <param name="pumpName">The pump name</param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public Pump GetFluidcsPumpByName(FluidicsController fluidicsController, string pumpName)
        {
            Pump pump = fluidicsController.GetPump(pumpName);
            if (pump == null)
            {
                throw new CoreException(ErrorCode.HardwareMissingSubcomponent, SubsystemCode.Instrument,
                            String.Format("Cannot find pump {0}", pumpName), EventIDs.InstrumentController);
            }
            return pump;
        }

        /// <summary>
        /// Set the fluidics pump speed
        /// </summary>
        /// <param name="pumpName"></param>
        /// <param name="pumpSpeed"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public bool SetFluidicsPumpSpeed(string pumpName, int pumpSpeed)
        {
            bool ok = true;
            FluidicsController fluidicsController;
            bool stubbed = FluidicsControllerIsStubbed(out fluidicsController);
            // The pump lookup runs before the stub check is acted on. An unknown pump name
            // therefore throws in simulation as well as on hardware.
            Pump pump = GetFluidcsPumpByName(fluidicsController, pumpName);
            if (stubbed)
            {
                GetSimFluidicsPumpSpeed(pump).Value = pumpSpeed;
            }
            else
            {
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} Pf{2}{3}", pump.ID, pumpSpeed);
            }

            return ok;
        }

        /// <summary>
        /// Get current speed for a fluidics pump
        /// </summary>
        /// <param name="pumpName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public int GetFluidicsPumpSpeed(string pumpName)
        {
            int speed = 0;
            FluidicsController fluidicsController;
            bool stubbed = FluidicsControllerIsStubbed(out fluidicsController);
            Pump pump = GetFluidcsPumpByName(fluidicsController, pumpName);
            if (stubbed)
            {
                speed = (int)GetSimFluidicsPumpSpeed(pump).Value;
            }
            else
            {
                string response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?Fr{2}", pump.ID);
                int value;
                if (parseIntegerCommandResponse(response, out value, 2) != CommandResponse.OK)
                {
                    throw new CoreException(ErrorCode.HardwareResponseInvalid, SubsystemCode.Instrument,
                        "GetFluidicsPumpSpeed command failed [" + response + "]",
                        EventIDs.InstrumentController);
                }
                speed = value;
            }

            return speed;
        }

        /// <summary>
        /// Get current fluidics pump state
        /// </summary>
        /// <param name="pumpName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public Pump.State GetFluidicsPumpState(string pumpName)
        {
            Pump.State state = Pump.State.Disabled;
            FluidicsController fluidicsController;
            bool stubbed = FluidicsControllerIsStubbed(out fluidicsController);
            Pump pump = GetFluidcsPumpByName(fluidicsController, pumpName);
            if (stubbed)
            {
                state = (Pump.State)GetSimFluidicsPumpState(pump).Value;
            }
            else
            {
                // Sample command "fc 2 1 ?fs1"
                string response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?Fs{2}", pump.ID);
                int stateInt;
                if (parseIntegerCommandResponse(response, out stateInt, 2) != CommandResponse.OK)
                {
                    throw new CoreException(ErrorCode.HardwareResponseInvalid, SubsystemCode.Instrument,
                        "GetFluidicsPumpState command failed [" + response + "]",
                        EventIDs.InstrumentController);
                }

                // The raw integer from the firmware is accepted only if it names a defined
                // Pump.State. Any other value throws rather than being cast blindly.
                if (Enum.IsDefined(typeof(Pump.State), stateInt))
                {
                    state = (Pump.State)stateInt;
                }
                else
                {
                    throw new CoreException(ErrorCode.HardwareErrorRange, SubsystemCode.Instrument,
                        String.Format("Invalid pump state: {0}", stateInt),
                        EventIDs.InstrumentController);
                }
            }

            return state;
        }

        /// <summary>
        /// Setting fluidics pump mode
        /// Will throw CoreException (instead of just causing a FailedResult to be returned to the caller)
        /// in a few situations.  This is temporary.  Eventually, an alternative for this command will be
        /// created that uses the new process framework, providing an async approach to putting the fluidic pump
        /// into the given state.  When the new approach is in place, this one will be deprecated and then removed.
        /// </summary>
        /// <param name="pumpName"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public bool SetFluidicsPumpMode(string pumpName, Pump.Mode mode)
        {
            bool ok = true;

            FluidicsController fluidicsController;
            bool stubbed = FluidicsControllerIsStubbed(out fluidicsController);
            // Temporary way to get the pump node objects
            Pump pump = GetFluidcsPumpByName(fluidicsController, pumpName);

            // Determine directionality of pump impeller
            Pump.PumpFlowDirection pumpDir = Pump.PumpFlowDirection.Forward;

            // Determine desired pump state
            Pump.State desiredPumpState = Pump.State.Disabled;

            // Declare variable for pump speed, default to zero for OFF state
            int pumpSpeed = 0;

            // Determine if mode change is a turn on
            bool triggerOnCheck = true;

            // A mode not listed here keeps the defaults: speed zero, a desired state of Disabled,
            // and the leak check on.
            switch (mode)
            {
                case Pump.Mode.off:
                    pumpSpeed = 0;
                    desiredPumpState = Pump.State.Off;
                    triggerOnCheck = false;
                    break;

                case Pump.Mode.idle:
                    pumpSpeed = pump.IdleSpeedRPM;
                    desiredPumpState = Pump.State.On;

                    break;
                case Pump.Mode.normal:
                    pumpSpeed = pump.NormalSpeedRPM;
                    desiredPumpState = Pump.State.On;

                    break;
                case Pump.Mode.flush:
                    pumpSpeed = pump.FlushSpeedRPM;
                    // Flush runs the impeller backward. The direction value is passed as an int in
                    // the run command below.
                    pumpDir = Pump.PumpFlowDirection.Backward;
                    desiredPumpState = Pump.State.Flushing;

                    break;
                // Decontam keeps pumpSpeed at zero and skips the leak check. On hardware it sends
                // its own command rather than a speed.
                case Pump.Mode.decontam:
                    // NOTE: This will be overridden in fluidics node
                    // when pump is under decontam mode command control
                    // (e.g. high-frequency pulse mode)
                    desiredPumpState = Pump.State.Decontaminating;
                    triggerOnCheck = false;

                    break;
            }

            // The leak check runs before anything is sent to the pump or written to the
            // simulation. When a leak is found, the throw leaves the pump untouched. The check is
            // skipped for off and for decontam.
            if (triggerOnCheck)
            {
                string leakingSensors;
                if (LeaksDetected(out leakingSensors))
                {
                    throw new CoreException(ErrorCode.FluidicsLeakDetected, SubsystemCode.Instrument,
                        String.Format("Cannot turn pump {0} on due to leak on the following sensor(s): {1}", 
                            pumpName, leakingSensors),
                        Core.Interface.Data.ErrorSeverity.Moderate);
                }
            }

            if (stubbed)
            {
                NodeEventType evt = NodeEventType.NONE;

                switch (mode)
                {
                    // Idle falls through to normal here. The simulated state and event are the
                    // same for both, but the speed written below is still the idle speed.
                    case Pump.Mode.idle:
                        // default to normal mode.  Can othe manual means change idle speed.
                    case Pump.Mode.normal:
                        GetSimFluidicsPumpState(pump).Value = Pump.State.On;
                        evt = NodeEventType.PumpNormal;
                        break;

                    case Pump.Mode.flush:
                        GetSimFluidicsPumpState(pump).Value = Pump.State.Flushing;
                        evt = NodeEventType.PumpFlush;
                        break;

                    case Pump.Mode.decontam:
                        GetSimFluidicsPumpState(pump).Value = Pump.State.Decontaminating;
                        evt = NodeEventType.PumpDecontam;
                        break;

                    case Pump.Mode.off:
                        GetSimFluidicsPumpState(pump).Value = Pump.State.Off;
                        evt = NodeEventType.PumpOff;
                        break;
                }
                // The simulated speed is written for every mode. For off and decontam it stays at
                // zero, because no speed is set for them in the first switch.
                GetSimFluidicsPumpSpeed(pump).Value = pumpSpeed;
                // An event is delivered only when the mode matched one of the cases above. This
                // mirrors the notification a real node would raise.
                if (evt != NodeEventType.NONE)
                {
                    _spi.DeliverEvent(fluidicsController.Address.SpiDeviceId,
                            FluidicsControllerEvents.GenerateEventString(evt, fluidicsController.Address, pump.ID), null);
                }
            }
            else
            {
                // For off and decontam no read-back happens before the loop, so the Disabled
                // starting value always mismatches and the loop polls at least once.
                Pump.State actualState = Pump.State.Disabled;

                if (mode == Pump.Mode.decontam)
                {
                    // This is a workaround to the current flaw in fw where we can't similarly set initial state and 
                    // generate a temporally-unrestricted pulse stream.  For now, controlling state for special
                    // decontam mode only.  The shadow node will turn the pump back off after the 3 minutes expires.
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} f{2}", pump.ID);
                }
                else if (mode == Pump.Mode.off)
                {
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} F{2}0", pump.ID);
                }
                else
                {
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} Pf{2}{3}", pump.ID, pumpSpeed);

                    // After the speed is set, the current state is read back. The run/direction
                    // command is sent only when the pump is not already in the desired state, so
                    // an unneeded restart is avoided.
                    actualState = GetFluidicsPumpState(pumpName);

                    if (actualState != desiredPumpState)
                    {
                        // Sample command "fc 2 1 F1 1"
                        SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} F{2}1{3}", pump.ID, (int)pumpDir);
                    }
                }

                // Polling waits at most 20 * DEFAULT_IO_POLL_INTERVAL_MS for the pump to reach the
                // desired state. If the state still does not match, the method throws instead of
                // returning false.
                int maxRetries = 20;
                // Poll till the actual state equals the expected state or the retries run out
                for (int retry = 0; retry < maxRetries && actualState != desiredPumpState; retry++)
                {
                    Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS);
                    actualState = GetFluidicsPumpState(pumpName);
                }
      
                if (actualState != desiredPumpState)
                {
                    throw new CoreException(ErrorCode.HardwareOperationFailed, SubsystemCode.Instrument,
                            String.Format("Failed to change pump mode to {0}. Expected state is {1}, but the actual state is {2}", 
                            mode, desiredPumpState, actualState));
                }
            }

            return ok;
        }

        /// <summary>
        /// Set fluidics pump mode.
        /// </summary>
        /// <param name="pumpName"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool SetFluidicsPumpModeXml(string pumpName, string mode)
        {
            // The mode arrives as XML text and is converted to Pump.Mode before the normal path
            // runs, so the leak check and polling apply here too.
            return SetFluidicsPumpMode(pumpName, CoreHelper.FromXMLString<Pump.Mode>(mode));
        }
       
        /// <summary>
        /// Stop all pumps
        /// </summary>
        /// <param name="failureMessage"></param>
        /// <returns></returns>
        public bool StopAllPumps(out string failureMessage)
        {
            bool allOk = true;
            failureMessage = "";
            // With no pumps configured, there is nothing to stop, so the method reports success.
            if (ConfigController.FluidicsPneumaticsIO.FluidicsController.Pumps != null)
            {
                foreach (Pump p in ConfigController.FluidicsPneumaticsIO.FluidicsController.Pumps)
                {
                    // Each pump is stopped on its own. One failure does not stop the attempt on
                    // the remaining pumps; the failures are collected into a comma-separated
                    // message.
                    try
                    {
                        SetFluidicsPumpMode(p.Name, Pump.Mode.off);
                    }
                    catch (Exception e)
                    {
                        allOk = false;
                        if (!String.IsNullOrEmpty(failureMessage))
                        {
                            failureMessage += ",";
                        }
                        failureMessage += String.Format("Stop pump '{0}' failed: {1}", p.Name, e.Message);
                    }
                }
            }
            return allOk;
        }
        #endregion

        #region Fluidics Leak Sensor support
        /// <summary>
        /// Get a sensor from the Fluidics node by name
        /// </summary>
        /// <param name="sensorName"></param>
        /// <param name="nodeAddress"></param>
        /// <param name="stubbed"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public LeakSensor GetFluidcsLeakSensorByName(string sensorName, out NodeAddress nodeAddress, out bool stubbed)
        {
            nodeAddress = null;
            stubbed = false;
            LeakSensor leakSensor = ConfigController.GetLeakSensor(sensorName, out nodeAddress, out stubbed);
            if (leakSensor == null)
            {
                throw new CoreException(ErrorCode.HardwareMissingSubcomponent, SubsystemCode.Instrument,
                        String.Format("Cannot find leak sensor {0}", sensorName), 
                        ErrorSeverity.Moderate);
            }
            return leakSensor;
        }
        
        /// <summary>
        /// Get current level of the leak sensor device
        /// </summary>
        /// <param name="leakSensorName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public LeakSensor.State GetFluidicsLeakSensorState(string leakSensorName)
        {
            // The starting value is LeakDetected, so any path that fails to set the state never
            // reports "no leak".
            LeakSensor.State state = LeakSensor.State.LeakDetected;
            NodeAddress nodeAddr;
            bool stubbed;
            LeakSensor leakSensor = GetFluidcsLeakSensorByName(leakSensorName, out nodeAddr, out stubbed);
            // Global simulation overrides the per-sensor stub flag, so in simulation mode no leak
            // sensor is ever queried on hardware.
            stubbed = ConfigController.Simulation || stubbed;
            if (stubbed)
            {
                try
                {
                    state = (LeakSensor.State)(GetSimFluidicsLeakSensorState(leakSensorName)).Value;
                }
                catch
                {
                    state = LeakSensor.State.LeakDetected;
                }
            }
            else
            {
                string response;
                // Leak sensors can sit on a peripheral controller as well as on the fluidics
                // controller, so the command prefix follows the node type of the sensor's own
                // address.
                if (nodeAddr.NodeType == Core.Interface.HardwareData.NodeType.PeripheralController)
                {
                    response = QueryFluidicsCommandWaitForResponse(nodeAddr, "nio {0} {1} ?W");
                }
                else
                {
                    response = QueryFluidicsCommandWaitForResponse(nodeAddr, "fc {0} {1} ?W");
                }
                string leakStatus;
                if (parseCommandResponse(response, out leakStatus, 1) != CommandResponse.OK)
                {
                    throw new CoreException(ErrorCode.HardwareResponseInvalid, SubsystemCode.Instrument,
                        "GetFluidicsLeakSensorState command failed [" + response + "]",
                        EventIDs.InstrumentController);
                }

                int leakStat;
                // The leak status is a string with one character per sensor, and sensor IDs are
                // 1-based. For example, with status "0100", the sensor with ID 2 reads the
                // character at index 1. If the string is shorter than the ID, or that character is
                // not a defined state, the method throws rather than guess.
                if (leakStatus.Length < (leakSensor.ID) ||
                    !int.TryParse(leakStatus.Substring(leakSensor.ID - 1, 1), out leakStat) ||
                    !Enum.IsDefined(typeof(LeakSensor.State), leakStat))
                {
                    throw new CoreException(ErrorCode.HardwareErrorRange, SubsystemCode.Instrument,
                        String.Format("Invalid leak status: {0}", leakStatus),
                        EventIDs.InstrumentController);
                }

                state = (LeakSensor.State)leakStat;
            }
            return state;
        }

        /// <summary>
        /// Check all leak sensors and return true if any detection leak sensor is in leak mode
        /// </summary>
        /// <returns></returns>
        private bool LeaksDetected(out string leakingSensors)
        {
            bool leakDetected = false;
            leakingSensors = "";
            List<LeakSensor> sensors = ConfigController.GetLeakSensorPeripheralCache()?.GetPeripherals();
            if (sensors != null)
            {
                foreach (var s in sensors)
                {
                    if (GetFluidicsLeakSensorState(s.Name) == LeakSensor.State.LeakDetected)
                    {
                        leakDetected = true;
                        if (!String.IsNullOrEmpty(leakingSensors))
                        {
                            leakingSensors += ", ";
                        }
                        leakingSensors += s.Name;
                    }
                }
            }
            return leakDetected;
        }
        #endregion

        #region Fluidics Float Sensor support
        /// <summary>
        /// Get a Float sensor from the Fluidics node by name
        /// </summary>
        /// <param name="fluidicsController"></param>
        /// <param name="sensorName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public Float GetFluidcsFloatSensorByName(FluidicsController fluidicsController, string sensorName)
        {
            Float floatSensor = fluidicsController.GetFloat(sensorName);
            if (floatSensor == null)
            {
                throw new CoreException(ErrorCode.HardwareMissingSubcomponent, SubsystemCode.Instrument,
                            String.Format("Cannot find float sensor {0}", sensorName), EventIDs.InstrumentController);
            }
            return floatSensor;
        }

        /// <summary>
        /// Get current level state of the fluid level device
        /// </summary>
        /// <param name="floatName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public Float.State GetFluidicsFloatSensorState(string floatName)
        {
            FluidicsController controller;
            bool stubbed = FluidicsControllerIsStubbed(out controller);
            Float.State state = Float.State.Unknown;

            // Without a controller, the state stays Unknown instead of throwing.
            if (controller != null)
            {
                Float float1 = GetFluidcsFloatSensorByName(controller, floatName);
                // The level state is derived from the volume level. The float itself decides which
                // range the level falls in.
                state = float1.GetLevelState(GetFluidLevel(floatName));
            }
            return state;
        }

        /// <summary>
        /// Get fluid level from the device
        /// </summary>
        private double ReadFluidicsFloatLevelFromDevice(FluidicsController fluidicsController, Float floatSensor)
        {
            string response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?Fl{2}", floatSensor.ID);
            int level;
            if (parseIntegerCommandResponse(response, out level, 2) != CommandResponse.OK)
            {
                throw new CoreException(ErrorCode.HardwareResponseInvalid, SubsystemCode.Instrument,
                    "GetFluidicsLeakSensorState command failed [" + response + "]",
                    EventIDs.InstrumentController);
            }

            // The integer reading from the device is widened to double, to match the type that the
            // simulated level uses.
            return level;
        }
        
        /// <summary>
        /// Get current level (in volume) of the fluid level device
        /// </summary>
        /// <param name="floatName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public double GetFluidLevel(string floatName)
        {
            // The level stays NaN when there is no controller, so callers can tell "no reading"
            // apart from an empty level of zero.
            double level = double.NaN;
            FluidicsController fluidicsController;
            bool stubbed = FluidicsControllerIsStubbed(out fluidicsController);
            
            if (fluidicsController != null)
            {
                Float floatSensor = GetFluidcsFloatSensorByName(fluidicsController, floatName);
           
                if (stubbed)
                {
                    level = (double)GetSimFluidicsFloatSensorLevel(floatSensor).Value;
                }
                else
                {
                    if (floatSensor != null)
                    {
                        level = ReadFluidicsFloatLevelFromDevice(fluidicsController, floatSensor);
                    }
                }
            }
            return level;
        }
        #endregion

        #region Fluidics Solenoid support
        /// <summary>
        /// Get a sensor from the Fluidics node by name
        /// </summary>
        /// <param name="fluidicsController"></param>
        /// <param name="solenoidName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public Solenoid GetFluidcsSolenoidByName(FluidicsController fluidicsController, string solenoidName)
        {
            Solenoid solenoid = fluidicsController.GetSolenoid(solenoidName);
            if (solenoid == null)
            {
                throw new CoreException(ErrorCode.HardwareMissingSubcomponent, SubsystemCode.Instrument,
                            String.Format("Cannot find solenoid {0}", solenoidName), EventIDs.InstrumentController);
            }
            return solenoid;
        }
        
        /// <summary>
        /// Get state of the solenoid device
        /// </summary>
        /// <param name="solenoidName"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public Solenoid.State GetFluidicsSolenoidState(string solenoidName)
        {
            FluidicsController fluidicsController;
            bool stubbed = FluidicsControllerIsStubbed(out fluidicsController);
            Solenoid.State state = Solenoid.State.Off;
            // The solenoid lookup throws for an unknown name before any command is sent, in both
            // simulated and hardware mode.
            Solenoid sol = GetFluidcsSolenoidByName(fluidicsController, solenoidName);
            if (stubbed)
            {
                state = (Solenoid.State)GetSimFluidicsSolenoidState(solenoidName).Value;
            }
            else
            {
                string response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?S");
                int solResult;
                if (parseIntegerCommandResponse(response, out solResult, 1) != CommandResponse.OK)
                {
                    throw new CoreException(ErrorCode.HardwareResponseInvalid, SubsystemCode.Instrument,
                        "GetFluidicsSolenoidState command failed [" + response + "]",
                        EventIDs.InstrumentController);
                }

                // The response is a bit mask with one bit per solenoid, and solenoid IDs are
                // 1-based. For example, with ID 3 the mask is 1 << 2 = 4, so a response of 5
                // (binary 101) reads as On.
                state = ((solResult & (1 << (sol.ID - 1))) == 0) ? Solenoid.State.Off : Solenoid.State.On;
            }
            return state;
        }
        
        /// <summary>
        /// Set the fluidics solenoid state using a bool
        /// </summary>
        /// <param name="solenoidName"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public bool SetFluidicsSolenoidStateAsBool(string solenoidName, bool state)
        {
            return SetFluidicsSolenoidState(solenoidName, state ? Solenoid.State.On : Solenoid.State.Off);
        }

        /// <summary>
        /// Set fluidics solenoid state.  Can only set one at a time.
        /// </summary>
        /// <param name="solenoidName"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        /// <exception cref="CoreException"></exception>
        public bool SetFluidicsSolenoidState(string solenoidName, Solenoid.State state)
        {
            bool ok = true;
            FluidicsController fluidicsController;
            bool stubbed = FluidicsControllerIsStubbed(out fluidicsController);
            Solenoid sol = GetFluidcsSolenoidByName(fluidicsController, solenoidName);
            if (stubbed)
            {
                GetSimFluidicsSolenoidState(solenoidName).Value = state;
            }
            else
            {
                // Only the named solenoid is switched, by its ID. The others are not touched.
                SendFluidicsCommand(fluidicsController.Address, 
                    (state == Solenoid.State.On) ? "fc {0} {1} S{2}1" : "fc {0} {1} S{2}0", sol.ID);
            }
            return ok;
        }
        #endregion
    }
}
