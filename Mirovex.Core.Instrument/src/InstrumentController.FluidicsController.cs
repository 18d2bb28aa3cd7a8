/*
 * Turns simulated fluidics IO changes into controller events, programs the real fluidics board and
 * reads its sensors. FluidicsControllerSimIOUpdated takes a changed SimIOData, classifies it by
 * its Path into a NodeEventType, and keeps simulated pump speed and state consistent. It then
 * sends the event string through _spi. The GetSim helpers call GetSimIOData with object type,
 * sub-object, name, property and a value from configuration or a constant, and feed the same
 * simulation the handler reacts to. ProgramFluidicsController powers the board, can upgrade its
 * firmware and sends a fixed series of "fc" parameter commands. The public getters return
 * simulated values when the controller is stubbed and otherwise query the board.
 */
using System;
using System.Linq;
using System.Threading;

using System.ServiceModel;
using System.ServiceModel.Description;

using Mirovex.Core.Daq;
using Mirovex.Core.Hardware;
using Mirovex.Core.Interface.Data;


using Mirovex.Core.IScript;
using Mirovex.Core.Interface.HardwareData;

using Mirovex.Core.Script;
using Mirovex.Core.Interface;
using Mirovex.Core.NLog;
using System.Xml.Serialization;
using System.IO;
using System.Data;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        /// <summary>
        /// Classifies one simulated IO change and sends the matching event. A path of length 2
        /// names a property of the fluidics object itself in Path[1]. A path of length 4 names a
        /// sub-object kind in Path[1], its name in Path[2] and its property in Path[3]. Any other
        /// length, or an unmatched property, leaves the event type unset, so nothing is delivered.
        /// subSystemId stays -1 whenever no matching sub-object is found.
        /// </summary>
        private void FluidicsControllerSimIOUpdated(SimIOData data)
        {
            FluidicsController fluidicsController;
            // fluidicsController supplies the tolerances, thresholds, sub-object lookups and
            // default address used throughout this handler.
            Boolean stubbed = this.FluidicsControllerIsStubbed(out fluidicsController);

            // Default to no event
            NodeEventType nodeEventType = 0;

            // Set the NodeId and Subsystem Id based upon the data setup below:
            int subSystemId = -1;
            // Only the leak sensor branch sets this; while it stays null the event is sent with
            // the fluidics controller's own address.
            NodeAddress nodeAddress = null;

            // Check the data.Path for the output 
            if (data.Path.Length == 2)
            {
                // Fluidics object object
                if (data.Path[1] == SimIOFluidicsProperty.CouplingFluidTemp.ToString())
                {
                    // Both tolerance checks are inclusive. With set point 22, warning tolerance 1
                    // and error tolerance 3, a reading of 23 gives diff 1 and Normal, 23.5 gives
                    // diff 1.5 and Warning, and 26 gives diff 4 and Error.
                    double temperature = (double)data.Value;
                    double diff = Math.Abs(temperature - fluidicsController.TemperatureSetPoint);
                    if (diff <= fluidicsController.TemperatureWarningTolerance)
                    {
                        nodeEventType = NodeEventType.FluidicsControllerTemperatureNormal;
                    }
                    else if (diff <= fluidicsController.TemperatureErrorTolerance)
                    {
                        nodeEventType = NodeEventType.FluidicsControllerTemperatureWarning;
                    }
                    else
                    {
                        nodeEventType = NodeEventType.FluidicsControllerTemperatureError;
                    }
                }
                else if (data.Path[1] == SimIOFluidicsProperty.VaccumPressure.ToString())
                {
                    // A higher reading means weaker vacuum here. A value strictly above
                    // MinVacuumKPa is a problem, and a value equal to it counts as OK.
                    double pressure = (double)data.Value;
                    if (pressure > fluidicsController.MinVacuumKPa)
                    {
                        nodeEventType = NodeEventType.FluidicsControllerVacuumProblem;
                    }
                    else
                    {
                        nodeEventType = NodeEventType.FluidicsControllerVacuumOk;
                    }
                }
            }
            else if (data.Path.Length == 4)
            {
                // Fluidics object object
                if (data.Path[1] == SimIOFluidisSubObject.Pump.ToString())
                {
                    if (data.Path[3] == SimIOFluidicsProperty.State.ToString())
                    {
                        // data.Value is cast straight to Pump.State, so a state path must carry a
                        // Pump.State value.
                        Pump.State pumpState = (Pump.State)data.Value;
                        // If no pump has this name, subSystemId keeps its -1 default.
                        Pump pump = fluidicsController.GetPump((string)data.Path[2]);
                        if (pump != null)
                        {
                            subSystemId = pump.ID;
                        }
                        // Any state not listed leaves the event type unchanged, so no event is
                        // sent for it.
                        switch (pumpState)
                        {
                            case Pump.State.Stopped:
                                nodeEventType = NodeEventType.FluidicsControllerPumpStopped;
                                break;
                            case Pump.State.Starting:
                                nodeEventType = NodeEventType.FluidicsControllerPumpStarting;
                                break;
                            case Pump.State.Running:
                                nodeEventType = NodeEventType.FluidicsControllerPumpRunning;
                                break;
                            case Pump.State.RunningDry:
                                nodeEventType = NodeEventType.FluidicsControllerPumpRunningDry;
                                break;
                            case Pump.State.Flushing:
                                nodeEventType = NodeEventType.FluidicsControllerPumpFlushing;
                                break;
                            case Pump.State.PoweredOff:
                                nodeEventType = NodeEventType.FluidicsControllerPumpPoweredOff;
                                break;
                            default:
                                break;
                        }
                        // Every state other than Starting or Running forces the simulated speed to
                        // 0. If that write raises another update, the speed branch below sees
                        // speed 0 with a non-running state and changes nothing.
                        if ((pumpState != Pump.State.Starting) && (pumpState != Pump.State.Running))
                        {
                            GetSimFluidicsPumpSpeed(pump).Value = 0;
                        }
                    }
                    // This is a separate if rather than an else, but Path[3] can match only one of
                    // the two property names.
                    if (data.Path[3] == SimIOFluidicsProperty.PumpSpeed.ToString())
                    {
                        Pump pump = fluidicsController.GetPump((string)data.Path[2]);
                        if (pump != null)
                        {
                            subSystemId = pump.ID;

                            // The current speed and state are read back by pump name, so the
                            // decision uses the stored pair rather than data.Value.
                            int pumpSpeed = GetFluidicsPumpSpeed(pump.Name);
                            Pump.State state = GetFluidicsPumpState(pump.Name);
                            // Speed and state are reconciled in both directions. A speed of 0
                            // while Starting or Running moves the state to Stopped, and a nonzero
                            // speed while not running moves it to Starting. A change from 1000 to
                            // 1200 RPM while Running matches neither case and sends no event.
                            if (pumpSpeed == 0)
                            {
                                if ((state == Pump.State.Starting) || (state == Pump.State.Running))
                                {
                                    GetSimFluidicsPumpState(pump).Value = Pump.State.Stopped;
                                    nodeEventType = NodeEventType.FluidicsControllerPumpStopped;
                                }
                            }
                            else
                            {
                                if ((state != Pump.State.Starting) && (state != Pump.State.Running))
                                {
                                    GetSimFluidicsPumpState(pump).Value = Pump.State.Starting;
                                    nodeEventType = NodeEventType.FluidicsControllerPumpStarting;
                                }
                            }
                        }
                    }
                }
                // Leak sensors are looked up through ConfigController instead of
                // fluidicsController because a sensor can belong to another node. Its node address
                // decides where the event is delivered below.
                if (data.Path[1] == SimIOFluidisSubObject.LeakSensor.ToString())
                {
                    if (data.Path[3] == SimIOFluidicsProperty.State.ToString())
                    {
                        LeakSensor.State leakState = (LeakSensor.State)data.Value;

                        NodeAddress leakSensorNodeAddress;
                        Boolean troughLeakSensor;
                        // leakSensorNodeAddress is the address of the node that owns the sensor;
                        // it replaces the default address only when the sensor is found.
                        LeakSensor leak = ConfigController.GetLeakSensor((String)data.Path[2], out leakSensorNodeAddress, out troughLeakSensor);
                        if (leak != null)
                        {
                            subSystemId = leak.ID;
                            nodeAddress = leakSensorNodeAddress;
                        }
                        // Only Detected and NotDetected produce events; any other leak state sends
                        // nothing.
                        if (leakState == LeakSensor.State.Detected)
                        {
                            nodeEventType = NodeEventType.FluidicsControllerLeakDetectorProblem;
                        }
                        else if (leakState == LeakSensor.State.NotDetected)
                        {
                            nodeEventType = NodeEventType.FluidicsControllerLeakDetectorOK;
                        }
                    }
                }
                else if (data.Path[1] == SimIOFluidisSubObject.FloatSensor.ToString())
                {
                    if (data.Path[3] == SimIOFluidicsProperty.Value.ToString())
                    {
                        // For a float sensor, data.Value is a level. The reported state comes from
                        // GetFluidicsFloatSensorState by name, not from that value.
                        Float floatSensor = fluidicsController.GetFloat((String)data.Path[2]);
                        subSystemId = floatSensor.ID;
                        Float.State floatState = GetFluidicsFloatSensorState(floatSensor.Name);
                        // There is no default case, so a state outside these six sends no event.
                        switch (floatState)
                        {
                            case Float.State.Invalid:
                                nodeEventType = NodeEventType.FluidicsControllerFluidLevelProblem;
                                break;
                            case Float.State.Empty:
                                nodeEventType = NodeEventType.FluidicsControllerFluidLevelEmpty;
                                break;
                            case Float.State.Low:
                                nodeEventType = NodeEventType.FluidicsControllerFluidLevelLow;
                                break;
                            case Float.State.Normal:
                                nodeEventType = NodeEventType.FluidicsControllerFluidLevelNormal;
                                break;
                            case Float.State.High:
                                nodeEventType = NodeEventType.FluidicsControllerFluidLevelHigh;
                                break;
                            case Float.State.Full:
                                nodeEventType = NodeEventType.FluidicsControllerFluidLevelFull;
                                break;
                        }
                    }

                }
                else if (data.Path[1] == SimIOFluidisSubObject.PressureSensor.ToString())
                {
                    // No property check is made on Path[3]: any change under a pressure sensor is
                    // read as a double pressure.
                    double pressure = (double)data.Value;
                    PressureSensor pressureSensor = fluidicsController.GetPressureSensor((String)data.Path[2]);
                    subSystemId = pressureSensor.ID;
                    // A reading strictly below the threshold is a compressed air problem. A
                    // reading equal to ThresholdKpa counts as OK.
                    if (pressure < pressureSensor.ThresholdKpa)
                    {
                        nodeEventType = NodeEventType.FluidicsControllerCompressedAirProblem;
                    }
                    else
                    {
                        nodeEventType = NodeEventType.FluidicsControllerCompressedAirOk;
                    }
                }
            }

            if (nodeEventType != NodeEventType.NoEvent)
            {
                // A non-null address comes only from a found leak sensor, and its NodeType picks
                // which event format and device receive the event.
                if ((NodeAddress)null != nodeAddress)
                {
                    if (nodeAddress.NodeType == NodeType.FluidicsController)
                    {
                        // A leak sensor on the fluidics node is sent to the fluidics controller's
                        // device, with the sensor's own address in the event string.
                        _spi.DeliverEvent(fluidicsController.Address.SpiDeviceId,
                        FluidicsControllerEvents.GenerateEventString(nodeEventType, nodeAddress, subSystemId),
                        null);
                    }
                    else if (nodeAddress.NodeType == NodeType.IOController)
                    {
                        // A leak sensor on an IO controller is sent to that node's own device,
                        // with the IO node event format.
                        _spi.DeliverEvent(nodeAddress.SpiDeviceId,
                        IoNodeEvents.GenerateEventString(nodeEventType, nodeAddress, subSystemId),
                        null);
                    }
                    else
                    {
                        // A leak sensor on any other node type is rejected with a CoreException.
                        throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.FluidicsController, "Invalid NodeType in fluidics event simulator.");
                    }
                }
                else
                {
                    // Temperature, vacuum, pump, float and pressure events always use the fluidics
                    // controller's address for both the device and the event string.
                    _spi.DeliverEvent(fluidicsController.Address.SpiDeviceId,
                    FluidicsControllerEvents.GenerateEventString(nodeEventType, fluidicsController.Address, subSystemId),
                    null);
                }

            }
        }

        #region Fluidics Simulators

        /// <summary>
        /// Returns null when the alternate IO port exists and is not stubbed. In that case the
        /// coupling temperature is read from a real thermistor, and GetCouplingFluidTemperature
        /// checks the same condition before calling this.
        /// </summary>
        private SimIOData GetSimCouplingFluidTemperature()
        {
            SimIOData simIOData = null;

            IOPort ioPort = ConfigController.GetIOPort(ALT_IO_PORT_USED_FOR_COUPLING_TEMP);
            if ((ioPort == null) || ioPort.Stubbed)
            {
                // 22 is used when the configuration chain is missing or its set point is 0. A
                // configured 37 gives 37, and a configured 0 falls back to 22.
                double setPoint = 22;
                if ((null != ConfigController.FluidicsPneumaticsIO) && (null != ConfigController.FluidicsPneumaticsIO.FluidicsController) && (0 != ConfigController.FluidicsPneumaticsIO.FluidicsController.TemperatureSetPoint))
                {
                    setPoint = ConfigController.FluidicsPneumaticsIO.FluidicsController.TemperatureSetPoint;
                }
                // The simulated value equals the set point, so the handler's diff is 0 and the
                // temperature classifies as Normal.
                simIOData = GetSimIOData(SimIOData.SimIOObjectType.Fluidics, "", "", SimIOFluidicsProperty.CouplingFluidTemp.ToString(), setPoint);
            }

            return simIOData;
        }

        private SimIOData GetSimFluidicsBoardTemperature()
        {
            // The board temperature has a fixed simulated value of 40.0.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, "", "", SimIOFluidicsProperty.BoardTemp.ToString(), 40.0);
        }

        private SimIOData GetSimVacuumPressure()
        {
            // The simulated value equals MinVacuumKPa, which the strict greater-than test in the
            // handler classifies as Vacuum OK.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, "", "", SimIOFluidicsProperty.VaccumPressure.ToString(), (double)ConfigController.FluidicsPneumaticsIO.FluidicsController.MinVacuumKPa);
        }

        private SimIOData GetSimCompressedAirPressure(PressureSensor sensor)
        {
            // The simulated value equals the sensor threshold, which the strict less-than test in
            // the handler reports as Compressed Air OK.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, SimIOFluidisSubObject.PressureSensor.ToString(), sensor.Name, SimIOFluidicsProperty.CompressedAirPressure.ToString(), (double)sensor.ThresholdKpa);
        }

        private SimIOData GetSimFluidicsPumpSpeed(Pump pump)
        {
            // The simulated speed value is NormalSpeedRPM, keyed by the pump's name.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, SimIOFluidisSubObject.Pump.ToString(), pump.Name, SimIOFluidicsProperty.PumpSpeed.ToString(), pump.NormalSpeedRPM);
        }

        private SimIOData GetSimFluidicsPumpState(Pump pump)
        {
            // The simulated state value is Starting. With the nonzero speed value above, the speed
            // branch of the handler finds speed and state already consistent.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, SimIOFluidisSubObject.Pump.ToString(), pump.Name, SimIOFluidicsProperty.State.ToString(), Pump.State.Starting);
        }

        private SimIOData GetSimFluidicsLeakSensorState(String leakSensorName)
        {
            // The simulated leak state value is NotDetected, keyed by the sensor name.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, SimIOFluidisSubObject.LeakSensor.ToString(), leakSensorName, SimIOFluidicsProperty.State.ToString(), LeakSensor.State.NotDetected);
        }

        private SimIOData GetSimFluidicsFloatSensorLevel(Float floatSensor)
        {
            // The simulated float level value is the full level in millimetres.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, SimIOFluidisSubObject.FloatSensor.ToString(), floatSensor.Name, SimIOFluidicsProperty.Value.ToString(), (double)floatSensor.FluidLevelFullMm);
        }

        private SimIOData GetSimFluidicsSolenoidState(String solenoidName)
        {
            // The simulated solenoid state value is Off, keyed by solenoid name.
            return GetSimIOData(SimIOData.SimIOObjectType.Fluidics, SimIOFluidisSubObject.Solenoid.ToString(), solenoidName, SimIOFluidicsProperty.State.ToString(), Solenoid.State.Off);
        }

        #endregion

        /// <summary>
        /// Program the Fluidics Controller with the configuration parameters
        /// Also upgrade (load) the firmware if the AutoLoad flag is true.
        /// </summary>
        /// <param name="checkForUpgrade">If true then upgrade the fluidics controller else don't</param>
        /// <returns>True upon success or False upon failure.</returns>
        public bool ProgramFluidicsController(bool checkForUpgrade)
        {
            // status becomes false only when UpgradeMasterNodes fails. Every other failure ends up
            // as a thrown exception.
            bool status = true;

            FluidicsController fluidicsController;
            Boolean stubbed = this.FluidicsControllerIsStubbed(out fluidicsController);
            // A stubbed controller reports success without powering, upgrading or sending any
            // command.
            if (stubbed)
            {
                return true;
            }

            try
            {
                // A PowerSwitchId of -1 skips the power check and enable step.
                if (fluidicsController.PowerSwitchId != -1)
                {
                    // check if the power is enabled. If it's not onr then enable it
                    if (this.GetPowerStatus(fluidicsController.PowerSwitchId) != PowerStatus.On)
                    {
                        Console.WriteLine("Enabling power on Fluidics board...");
                        status = this.EnablePowerSwitch(fluidicsController.PowerSwitchId);
                        if (status == false)
                            throw new CoreException(ErrorCode.POWER_NODE_ON, SubsystemCode.FluidicsController, "Cannot turn on Fluidics Board", EventIDs.FluidicsController);
                        // The method pauses 500 ms after enabling power before the upgrade and the
                        // configuration commands.
                        Thread.Sleep(500);
                    }

                }


                // The firmware is upgraded only when the caller asks for it and the
                // configuration's AutoLoad flag is set.
                bool doUpgrade = (checkForUpgrade && fluidicsController.AutoLoad);
                NodeLoader loader = new NodeLoader(_spi);
                if (doUpgrade)
                {
                    // The master nodes are upgraded first, and the fluidics node is upgraded only
                    // when that succeeds. A false result is kept as the return value, but the
                    // configuration commands below are still sent.
                    status = UpgradeMasterNodes();
                    if (status == true)
                    {
                        // The result of the node upgrade is not checked.
                        loader.Upgrade(fluidicsController.Address.CanBus, fluidicsController.Address.NodeType, (byte)fluidicsController.Address.NodeId);
                    }
                }

                // The extra arguments fill placeholders from {2} onward. {0} and {1} are not
                // supplied here, so SendFluidicsCommand fills them for this address. These two set
                // the intervals between repeated warning and error events.
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PPw{2}", fluidicsController.WarningEventIntervalSeconds);
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PPe{2}", fluidicsController.ErrorEventIntervalSeconds);

                // This needs to be sent before the tolerance or it will cause an event
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} Pt{2}", fluidicsController.TemperatureSetPoint); // We need to set the set point first
                // The warning and error tolerances are distances from the set point, the same way
                // the simulation handler compares them.
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} Pw{2}", fluidicsController.TemperatureWarningTolerance); // Warning
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} Pe{2}", fluidicsController.TemperatureErrorTolerance); // Error
                // Event-condition commands use the pattern PE, event code, subsystem index and
                // condition as an int. Board-wide events such as T0 to T3 use index 0.
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "T0", 0, (int)fluidicsController.TemperatureNormalEventCondition);
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "T1", 0, (int)fluidicsController.TemperatureWarningEventCondition);
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "T2", 0, (int)fluidicsController.TemperatureErrorEventCondition);
                // T2 and T3 both take TemperatureErrorEventCondition.
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "T3", 0, (int)fluidicsController.TemperatureErrorEventCondition);

                // This sends the vacuum limit, followed by the event conditions for the high (V0)
                // and normal (V1) vacuum cases.
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PV{2}", fluidicsController.MinVacuumKPa);
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "V0", 0, (int)fluidicsController.VacuumHighEventCondition);
                SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "V1", 0, (int)fluidicsController.VacuumNormalEventCondition);

                // For each pressure sensor, the threshold is sent first, and then the low (C0) and
                // normal (C1) event conditions, keyed by sensor ID.
                foreach (PressureSensor PressureSensor in fluidicsController.PressureSensors)
                {
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PC{2}{3}", PressureSensor.ID, PressureSensor.ThresholdKpa);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "C0", PressureSensor.ID, (int)PressureSensor.PressureLowEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "C1", PressureSensor.ID, (int)PressureSensor.PressureNormalEventCondition);
                }

                // For each pump, the forward direction is sent first, and then the event
                // conditions for stopped, running, flushing, powered off and running dry, keyed by
                // pump ID.
                foreach (Pump Pump in fluidicsController.Pumps)
                {
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PF{2}{3}", Pump.ID, (int)Pump.ForwardDirection);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "P0", Pump.ID, (int)Pump.PumpStoppedEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "P1", Pump.ID, (int)Pump.PumpRunningEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "P2", Pump.ID, (int)Pump.PumpFlushingEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "P3", Pump.ID, (int)Pump.PumpPoweredOffEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "P5", Pump.ID, (int)Pump.PumpRunningDryEventCondition);
                }

                // Four level thresholds in millimetres go out under codes 1, 2, 4 and 5 for empty,
                // low, high and full. Normal gets only an event condition (W3). The mm values are
                // truncated to int.
                foreach (Float Float in fluidicsController.Floats)
                {
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PL1{2}{3}", Float.ID, (int)Float.FluidLevelEmptyMm);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PL2{2}{3}", Float.ID, (int)Float.FluidLevelLowMm);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PL4{2}{3}", Float.ID, (int)Float.FluidLevelHighMm);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PL5{2}{3}", Float.ID, (int)Float.FluidLevelFullMm);

                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "W1", Float.ID, (int)Float.FluidLevelEmptyEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "W2", Float.ID, (int)Float.FluidLevelLowEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "W3", Float.ID, (int)Float.FluidLevelNormalEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "W4", Float.ID, (int)Float.FluidLevelHighlEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "W5", Float.ID, (int)Float.FluidLevelFullEventCondition);
                }

                foreach (LeakSensor LeakSensor in fluidicsController.LeakSensors)
                {
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "L1", LeakSensor.ID, (int)LeakSensor.LeakDetectedEventCondition);
                    SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} PE{2}{3}{4}", "L0", LeakSensor.ID, (int)LeakSensor.NoLeakDetectedEventCondition);
                }

                // Send the digital input commands
                if (fluidicsController.DigitalInputs != null)
                {
                    // Only this collection is checked for null before the loop. Each input gets
                    // one priority for the deasserted state (0) and one for the asserted state
                    // (1).
                    foreach (DigitalSensor digialInput in fluidicsController.DigitalInputs)
                    {
                        // need to send a 0 for deassert and 1 for assert.
                        SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} " + SpiCommand.CommonEvents.SetEventPriority, "D", 0, digialInput.ID, (int)digialInput.DeAssertedEventCondition);
                        SendFluidicsCommand(fluidicsController.Address, "fc {0} {1} " + SpiCommand.CommonEvents.SetEventPriority, "D", 1, digialInput.ID, (int)digialInput.AssertedEventCondition);
                    }
                }

                // Set the node to configured        
                SetNodeConfigured(fluidicsController.Address);
            }
            catch (Exception e)
            {
                // Any exception from powering, upgrading or sending is logged, then rethrown as
                // the CoreException produced by Alert. Callers therefore see failures as
                // exceptions rather than a false return.
                Alert alert = new Alert("Program Fluidics Controller: ", e);
                this.Logger.WriteError(EventIDs.FluidicsController, alert.Message);
                throw alert.GetCoreException();
            }

            return status;
        }

        /// <summary>
        /// Tells the loader whether the system board is real by passing the inverse of its stubbed
        /// flag.
        /// </summary>
        private bool UpgradeMasterNodes()
        {
            SystemBoard systemBoard;
            Boolean systemBoardIsStubbed = this.SystemBoardIsStubbed(out systemBoard);

            NodeLoader loader = new NodeLoader(_spi);
            return loader.UpgradeMasterNodes(!systemBoardIsStubbed);
        }

        /// <summary>
        /// Read the Coupling Fluid Temperature Thermistor.
        /// </summary>
        /// <returns>Temperature in C</returns>
        public double GetCouplingFluidTemperature()
        {
            // NaN is only the initial value. Every path either assigns a reading or throws.
            double temperature = Double.NaN;

            FluidicsController fluidicsController;
            Boolean stubbed = this.FluidicsControllerIsStubbed(out fluidicsController);
            if (stubbed)
            {
                Console.WriteLine("Get Temperature Stubbed");
                // Retrieved the data from the Sim File
                IOPort ioPort = ConfigController.GetIOPort(ALT_IO_PORT_USED_FOR_COUPLING_TEMP);
                // A stubbed controller can still read a real thermistor on the alternate IO port.
                // The simulated value is used only when that port is missing or stubbed, which
                // matches the null case in GetSimCouplingFluidTemperature.
                if ((ioPort == null) || ioPort.Stubbed)
                {
                    temperature = (double)GetSimCouplingFluidTemperature().Value;
                }
                else
                {
                    temperature = this.GetThermistorTemp(ALT_IO_PORT_USED_FOR_COUPLING_TEMP);
                }
            }
            else
            {
                String response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?Tw");
                // parseDoubleCommandResponse returning CommandResponse.AsyncSend is treated as
                // success. Any other result throws with the raw response in the message.
                if (parseDoubleCommandResponse(response, out temperature, 2) != CommandResponse.AsyncSend)
                {
                    throw new CoreException(ErrorCode.GetCouplingFluidTemperatureError, SubsystemCode.FluidicsController,
                    "GetCouplingFluidTemperature command failed [" + response + "]", EventIDs.FluidicsController);
                }
            }

            return temperature;
        }

        /// <summary>
        /// Read the Fluidics Board Temperature.
        /// </summary>
        /// <returns>Temperature in C</returns>
        public double GetFluidicsBoardTemperature()
        {
            double temperature = Double.NaN;

            FluidicsController fluidicsController;
            Boolean stubbed = this.FluidicsControllerIsStubbed(out fluidicsController);
            if (stubbed)
            {
                temperature = (double)this.GetSimFluidicsBoardTemperature().Value;
            }
            else
            {
                // Works like the coupling fluid query but sends ?Ta, and reuses the coupling fluid
                // temperature error code on failure.
                String response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?Ta");
                if (parseDoubleCommandResponse(response, out temperature, 2) != CommandResponse.AsyncSend)
                {
                    throw new CoreException(ErrorCode.GetCouplingFluidTemperatureError, SubsystemCode.FluidicsController,
                    "GetFluidicsBoardTemperature command failed [" + response + "]", EventIDs.FluidicsController);
                }
            }

            return temperature;
        }


        /// <summary>
        /// Read the Vacuum Pressure.
        /// </summary>
        /// <returns>Pressure in KPa</returns>
        public double GetVaccumPressure()
        {
            double pressure = Double.NaN;

            FluidicsController fluidicsController;
            Boolean stubbed = this.FluidicsControllerIsStubbed(out fluidicsController);
            if (stubbed)
            {
                pressure = (double)GetSimVacuumPressure().Value;
            }
            else
            {
                // The vacuum query is ?V and its response is parsed with 1 as the last argument,
                // not 2 as in the temperature queries.
                String response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?V");
                if (parseDoubleCommandResponse(response, out pressure, 1) != CommandResponse.AsyncSend)
                {
                    throw new CoreException(ErrorCode.GetCouplingFluidTemperatureError, SubsystemCode.FluidicsController,
                    "GetVaccumPressure command failed [" + response + "]", EventIDs.FluidicsController);
                }
            }

            return pressure;
        }


        /// <summary>
        /// Get the CompressedAirPressure sensor object.
        /// </summary>
        /// <param name="sensorName"></param>
        /// <returns></returns>
        public PressureSensor GetFluidcsPressureSensorByName(FluidicsController fluidicsController, String sensorName)
        {
            // An unknown name throws an INVALID_PARAMETER CoreException instead of returning null,
            // so callers can use the result directly.
            PressureSensor sensor = fluidicsController.GetPressureSensor(sensorName);
            if (sensor == null)
            {
                throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.FluidicsController,
                    string.Format("Cannot find pressure sensor {0}", sensorName),
                    EventIDs.FluidicsController);
            }
            return sensor;
        }

        /// <summary>
        /// Read the Compressed Air Pressure.
        /// </summary>
        /// <returns>Pressure in KPa</returns>
        public double GetCompressedAirPressure(String sensorName)
        {
            double pressure = Double.NaN;

            FluidicsController fluidicsController;
            Boolean stubbed = this.FluidicsControllerIsStubbed(out fluidicsController);
            // The sensor is looked up before the stub check, so an unknown name throws in both
            // simulated and real mode.
            PressureSensor sensor = GetFluidcsPressureSensorByName(fluidicsController, sensorName);
            if (stubbed)
            {
                pressure = (double)GetSimCompressedAirPressure(sensor).Value;
            }
            else
            {
                // The sensor ID fills {2} to select which pressure channel the board reports. A
                // failure throws with the same error code as the temperature reads.
                String response = QueryFluidicsCommandWaitForResponse(fluidicsController.Address, "fc {0} {1} ?C{2}", sensor.ID);
                if (parseDoubleCommandResponse(response, out pressure, 1) != CommandResponse.AsyncSend)
                {
                    throw new CoreException(ErrorCode.GetCouplingFluidTemperatureError, SubsystemCode.FluidicsController,
                    "GetCompressedAirPressure command failed [" + response + "]", EventIDs.FluidicsController);
                }
            }

            return pressure;
        }
    }
}
