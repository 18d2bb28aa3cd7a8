/*
 * Reads and writes instrument signals and programs hardware nodes over SPI. When a node is stubbed
 * it uses simulated values and skips the hardware. Digital and analog reads first try a configured
 * IO port, then an IO node's sensors, then the Tahoe IO module. Programming methods power a node
 * up, optionally upgrade its firmware, send its parameters and mark it configured, so
 * ConfigureNodeIfNecessary only reprograms nodes that have not finished. The class also covers
 * system board power ports and fan speed, console logs, diagnostics, and script support
 * (variables, named one-shot timers, events). Script variables, script timers and performance
 * timers each live in a dictionary that is locked on itself while accessed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Threading;

using Mirovex.Core.Hardware;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using Mirovex.Core.Script;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        #region Fields

        /// <summary>
        /// The console log the server keeps (set by the start once it redirects the console).
        /// </summary>
        public static ConsoleLogger ConsoleLog { get; set; }

        /// <summary>
        /// Values that scripts store by name. Set, Get and Remove each lock on this dictionary, so
        /// scripts running on different threads see consistent entries.
        /// </summary>
        private readonly Dictionary<string, object> _scriptVariables = new Dictionary<string, object>();
        /// <summary>
        /// Named one-shot timers. SetScriptEventTimer replaces an entry of the same name, and
        /// CancelScriptEventTimer disposes its Timer before removing it. All map access happens
        /// under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, ScriptEventTimer> _scriptTimers = new Dictionary<string, ScriptEventTimer>();
        /// <summary>
        /// Timings keyed by the PerformanceTimerType name. Reset, Start, Stop and Report on
        /// PerformanceTimer are only called while this dictionary is locked.
        /// </summary>
        private readonly Dictionary<string, PerformanceTimer> _performanceTimers = new Dictionary<string, PerformanceTimer>();
        /// <summary>
        /// When false, TimePerformance runs the operation without starting or stopping a timer.
        /// </summary>
        private bool _performanceTimersEnabled;
        /// <summary>
        /// Null until RefreshInstrumentEventRegistration runs; GenerateEvent loads it on first use.
        /// If the configuration has no triggers it stays null, and each GenerateEvent call reloads
        /// it.
        /// </summary>
        private List<EventTriggerDefinition> _instrumentEventTriggers;
        /// <summary>
        /// Passed to SystemEventProcessor with every generated event, so the triggers can run
        /// scripts through it.
        /// </summary>
        private readonly ScriptController _scriptController = new ScriptController();

        /// <summary>
        /// Pairs a stopwatch with the one-shot Timer so a script can ask both whether the timer
        /// fired and how long ago it was set.
        /// </summary>
        private class ScriptEventTimer
        {
            /// <summary>
            /// Starts when the object is built in SetScriptEventTimer, so elapsed time counts from
            /// when the timer was set. It keeps running after the timer has expired.
            /// </summary>
            public Stopwatch Watch = Stopwatch.StartNew();
            /// <summary>
            /// One-shot System.Threading.Timer whose callback sets Expired and generates the event.
            /// It is disposed by CancelScriptEventTimer.
            /// </summary>
            public Timer Timer;
            /// <summary>
            /// Set on a thread-pool thread by the Timer callback and read by HasScriptTimerExpired.
            /// It stays true until the entry is replaced or cancelled.
            /// </summary>
            public bool Expired;
        }

        #endregion

        #region IO and nodes

        /// <summary>
        /// Resolves the port by name and reports whether its IO node is stubbed. The resolved port
        /// comes back in the out parameter.
        /// </summary>
        public bool IsIoNodeStubbed(string iopName, out IOPort port)
        {
            return IsIoPeripheralNodeStubbed(iopName, out port);
        }

        /// <summary>
        /// Named IO ports are read over their IO node; other names are the digital inputs of the
        /// Tahoe IO module.
        /// </summary>
        public int GetDigitalSignalValueByName(string ioName)
        {
            // Stays 0 if the hardware query returns false. That case yields 0 without raising an
            // exception.
            int value = 0;
            IOPort iop;

            // A name that is not a configured IO port is treated as a Tahoe digital sensor. The
            // null-conditional chain makes a missing Tahoe configuration go down the same
            // not-found path as an unknown sensor name.
            if (ConfigController.GetIOPort(ioName) == null)
            {
                DigitalSensor input = ConfigController.TahoeIOParameters?.TahoeIOController?.GetDigitalSensorByName(ioName);
                if (input == null)
                    ThrowIODeviceNotFoundException(ioName, "GetDigitalSignalValueByName");
                // The Tahoe read is boolean; it is mapped to 1 or 0 so callers get the same scale
                // as the IO node path.
                return ReadTahoeDigitalInput(input.ID) ? 1 : 0;
            }

            // Stubbed port: the simulated IO value is returned after one poll interval of delay,
            // so scripts see timing similar to a real read.
            if (IsIoNodeStubbedThrow(ioName, "GetDigitalSignalValueByName", out iop))
            {
                Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS); // add a little delay if simulating
                value = Convert.ToInt32(GetIOSimIO(iop).Value);
            }
            else
            {
                try
                {
                    // Inputs are groups 0-7 and outputs 8-F, eight circuits a group.
                    bool isOutput = iop.IOType == IOType.DIGITAL_OUT;
                    // Example: IOPortID 13 on a DIGITAL_OUT port is group 13 / 8 + 8 = 9, sent as
                    // "9". The same ID on an input is group 1. For ID 21 on an output the group is
                    // 2 + 8 = 10, sent as "A".
                    string cmdStr = string.Format(isOutput ? SpiCommand.GetDigitalOutFromIONode : SpiCommand.GetDigitalInFromIONode,
                        iop.CanBusIndex, iop.ID, string.Format("{0:X}", iop.IOPortID / 8 + (isOutput ? 8 : 0)));
                    string cmdResponse = string.Empty;
                    string response = string.Empty;
                    // Example: if the text after the first character of the reply is "A4" (164,
                    // binary 10100100), port 13 uses bit 13 % 8 = 5. Then (164 >> 5) & 1 = 1. A
                    // reply that is not Ok, or has nothing after that first character, raises a
                    // CoreException.
                    if (QueryIODataCommandWaitForResponse(iop, cmdStr, out cmdResponse))
                    {
                        // The reply is the command letter followed by the group's circuits in hex.
                        if (parseCommandResponse(cmdResponse, out response, 1) == CommandResponse.Ok && response.Length > 1)
                            value = (Convert.ToInt32(response.Substring(1), 16) >> (iop.IOPortID % 8)) & 1;
                        else
                            throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.IO_SubsystemCodes, "Digital read response invalid", EventIDs.IO_Event, ErrorSeverity.Serious);
                    }
                }
                catch (Exception e)
                {
                    // Every failure here is handed to ThrowIoException with the method and port
                    // name, including the invalid-response CoreException raised above.
                    ThrowIoException("GetDigitalSignalValueByName", e, ioName);
                }
            }
            return value;
        }

        /// <summary>
        /// Private alias for the digital read, giving the same 0 or 1.
        /// </summary>
        private int GetDigitalInState(string ioName)
        {
            return GetDigitalSignalValueByName(ioName);
        }

        public bool SetDIOByName(string ioName, bool state)
        {
            // Unlike the read, only configured IO ports are accepted here; there is no Tahoe
            // fallback.
            IOPort iop;

            // Stubbed port: only the simulated value changes, after the same poll delay used by
            // reads.
            if (IsIoNodeStubbedThrow(ioName, "SetDIOByName", out iop))
            {
                Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS); // add a little delay if simulating
                GetIOSimIO(iop).Value = state ? 1 : 0;
            }
            else
            {
                // Example: IOPortID 13 set true sends group "9" (13 / 8 + 8) followed by "51":
                // circuit 13 % 8 = 5, then the value 1. The group is always in the output range
                // because this method only writes outputs.
                try
                {
                    // Output group, then the circuit in the group and its value back to back.
                    string cmdStr = string.Format(SpiCommand.SetDigitalOutFromIONode, iop.CanBusIndex, iop.ID,
                        string.Format("{0:X}", iop.IOPortID / 8 + 8), string.Format("{0:X}{1}", iop.IOPortID % 8, state ? 1 : 0));
                    string response = string.Empty;
                    // The reply is checked with GetCommandStatusResponse. Anything other than Ok
                    // becomes a CoreException carrying the raw response.
                    _spi.SendReceiveSPICommand(iop.Address.SpiDeviceId, cmdStr, out response);
                    if (GetCommandStatusResponse(response) != CommandResponse.Ok)
                        throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.IO_SubsystemCodes, "Error setting digital output: " + response, ErrorSeverity.Serious);
                }
                catch (Exception e)
                {
                    ThrowIoException("SetDIOByName", e, ioName);
                }
            }
            // Always true when it returns. Failures surface as exceptions from ThrowIoException,
            // not as false.
            return true;
        }

        /// <summary>
        /// Polls the digital signal until it has the given value; false when Timeout (ms) runs out.
        /// </summary>
        public bool WaitForIO(string ioName, bool value, int Timeout)
        {
            // A reading of 1 counts as true. The signal is read before the timeout is checked, so
            // a Timeout of 0 still reads once. The wait can overshoot Timeout by one poll interval
            // plus the time of a read.
            Stopwatch sw = Stopwatch.StartNew();
            while ((GetDigitalSignalValueByName(ioName) == 1) != value)
            {
                if (sw.ElapsedMilliseconds >= Timeout)
                    return false;
                // Each pass costs one full read, including the simulated delay on stubbed ports.
                Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS);
            }
            return true;
        }

        /// <summary>
        /// Looks the name up as an IO port, then as an analog sensor of an IO node, then as an
        /// analog input of the Tahoe IO module.
        /// </summary>
        public double GetAnalogSignalValueByName(string ioName)
        {
            double value = 0;

            // Configured IO ports are returned as the raw ADC value from GetRawAdcValue, not as a
            // sensor value.
            if (ConfigController.GetIOPort(ioName) != null)
                return GetRawAdcValue(ioName);

            // First IO node in configuration order that has an analog sensor of this name. The
            // same lookup also yields the sensor.
            IONode node = GetIONodeOfSensor(ioName, out AnalogSensor sensor);
            if (node != null)
            {
                // Stubbed node: the simulated sensor state is returned and nothing is sent.
                if (IsIoPeripheralNodeAddressStubbed(node.Address))
                    return (double)GetSimulatedAnalogSensorState(sensor).Value;
                try
                {
                    string response;
                    string cmdStr = FormatCommand(node.Address, SpiCommand.IONodeCommands.BaseFormat + SpiCommand.IONodeCommands.AnalogRead, sensor.ID);
                    _spi.SendReceiveSPICommand(node.Address.SpiDeviceId, cmdStr, out response);
                    // Any response that does not parse as OK becomes an exception, which the catch
                    // below wraps with the sensor name.
                    if (parseDoubleCommandResponse(response, out value, 1) != CommandResponse.OK)
                        throw new Exception(string.Format("Error reading analog sensor {0}: {1}", ioName, response));
                }
                catch (Exception e)
                {
                    ThrowIoException("GetAnalogSignalValueByName", e, ioName);
                }
                return value;
            }

            // Last fallback: the Tahoe module's analog input of this name. A missing Tahoe
            // configuration takes the same not-found path as an unknown name.
            AnalogInput input = ConfigController.TahoeIOParameters?.TahoeIOController?.GetAnalogInput(ioName);
            if (input == null)
                ThrowIODeviceNotFoundException(ioName, "GetAnalogSignalValueByName");
            return ReadTahoeAnalogInput(input.ID);
        }

        public bool AnalogWrite(string analogOutName, double value)
        {
            // Only IO node analog outputs are searched. The first node in configuration order that
            // has an output of this name is used.
            IONode node = ConfigController.IONodeParameters?.IONodes?.FirstOrDefault(n => n.AnalogOutputs != null && n.AnalogOutputs.Any(a => a.Name == analogOutName));
            if (node == null)
                ThrowIODeviceNotFoundException(analogOutName, "AnalogWrite");
            // Output IDs are per node, so the output's ID is what addresses it within the node's
            // command.
            AnalogOutput output = node.AnalogOutputs.First(a => a.Name == analogOutName);

            if (IsIoPeripheralNodeAddressStubbed(node.Address))
            {
                // Stubbed node: the value is stored in simulated IO data under "AIO" and the
                // output name, created with 0.0 if absent.
                GetSimIOData(SimIOData.SimIOObjectType.IONode, "AIO", output.Name, SimValue, 0.0).Value = value;
                return true;
            }
            try
            {
                // Sends the output's ID and the value through the shared node command helper,
                // which raises on a non-Ok status.
                SendIONodeCommand(node, SpiCommand.IONodeCommands.AnalogWrite, output.ID, value);
            }
            catch (Exception e)
            {
                ThrowIoException("AnalogWrite", e, analogOutName);
            }
            return true;
        }

        /// <summary>
        /// Writes the sensor's thresholds and monitoring period to its IO node and starts the
        /// node's analog input monitoring, which fires the sensor's events.
        /// </summary>
        public bool ArmAnalogSensorEventFiring(string sensorName)
        {
            // The Throw variant reports an unknown sensor name against this method before anything
            // is sent.
            IONode node = GetIONodeOfSensorThrow(sensorName, "ArmAnalogSensorEventFiring", out AnalogSensor sensor);
            // Stubbed nodes have nothing to arm, so the call succeeds without sending anything.
            if (IsIoPeripheralNodeAddressStubbed(node.Address))
                return true;
            try
            {
                // Thresholds, inversion and period are written before the start command, so
                // monitoring begins with the values just sent. The first failing command stops the
                // sequence.
                SendIONodeCommand(node, SpiCommand.IONodeCommands.SetAnalogInputErrorThreshold, sensor.ID, sensor.ErrorThreshold);
                SendIONodeCommand(node, SpiCommand.IONodeCommands.SetAnalogInputWarningThreshold, sensor.ID, sensor.WarningThreshold);
                // 0 marks an inverted threshold, 1 a normal one.
                SendIONodeCommand(node, SpiCommand.IONodeCommands.SetAnalogInputInvertedThreshold, sensor.ID, sensor.InvertedThreshold ? 0 : 1);
                // The monitoring period is sent per sensor ID, in milliseconds as configured.
                SendIONodeCommand(node, SpiCommand.IONodeCommands.SetAnalogInputMonitorTimeoutMS, sensor.ID, sensor.MonitoringTimeoutMs);
                // Unlike the settings above, the start command carries no sensor ID.
                SendIONodeCommand(node, SpiCommand.IONodeCommands.StartAnalogInputMonitoring);
            }
            catch (Exception e)
            {
                ThrowIoException("ArmAnalogSensorEventFiring", e, sensorName);
            }
            return true;
        }

        public bool DisarmAnalogSensorEventFiring(string sensorName)
        {
            IONode node = GetIONodeOfSensorThrow(sensorName, "DisarmAnalogSensorEventFiring", out AnalogSensor sensor);
            if (IsIoPeripheralNodeAddressStubbed(node.Address))
                return true;
            try
            {
                // The abort carries no sensor ID. The sensor name is only used to find the node
                // and to label errors.
                SendIONodeCommand(node, SpiCommand.IONodeCommands.AbortAnalogInputMonitoring);
            }
            catch (Exception e)
            {
                ThrowIoException("DisarmAnalogSensorEventFiring", e, sensorName);
            }
            return true;
        }

        /// <summary>
        /// Returns null with a null sensor when no node has the name. When two nodes share a sensor
        /// name, the first in configuration order wins.
        /// </summary>
        private IONode GetIONodeOfSensor(string sensorName, out AnalogSensor sensor)
        {
            IONode node = ConfigController.IONodeParameters?.IONodes?.FirstOrDefault(n => n.GetAnalogSensor(sensorName) != null);
            sensor = node?.GetAnalogSensor(sensorName);
            return node;
        }

        /// <summary>
        /// Same lookup, but an unknown name is reported through ThrowIODeviceNotFoundException with
        /// the calling method's name.
        /// </summary>
        private IONode GetIONodeOfSensorThrow(string sensorName, string method, out AnalogSensor sensor)
        {
            IONode node = GetIONodeOfSensor(sensorName, out sensor);
            if (node == null)
                ThrowIODeviceNotFoundException(sensorName, method);
            return node;
        }

        /// <summary>
        /// Prepends the IO node base format to the command and fills it with the node address and
        /// args. The command goes to the node's SPI device, and any status other than Ok raises a
        /// CoreException holding both the command and the reply.
        /// </summary>
        private void SendIONodeCommand(IONode node, string commandFormat, params object[] args)
        {
            string response;
            string cmdStr = FormatCommand(node.Address, SpiCommand.IONodeCommands.BaseFormat + commandFormat, args);
            _spi.SendReceiveSPICommand(node.Address.SpiDeviceId, cmdStr, out response);
            if (GetCommandStatusResponse(response) != CommandResponse.Ok)
                throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.IO_SubsystemCodes, "IO node command failed: " + cmdStr + ", " + response, ErrorSeverity.Serious);
        }

        /// <summary>
        /// Programs a node that has not been configured yet, by its type.
        /// </summary>
        public bool ConfigureNodeIfNecessary(NodeAddress nodeAddress)
        {
            // Already-configured nodes are left alone and report true.
            bool status = true;
            if (IsNodeConfigured(nodeAddress))
                return status;

            var tahoeIo = ConfigController.TahoeIOParameters?.TahoeIOController;
            switch (nodeAddress.NodeType)
            {
                // For motor nodes the returned status stays true; it is not taken from
                // ProgramAxesParameters.
                case NodeType.Motor:
                    ProgramAxesParameters(nodeAddress);
                    break;
                case NodeType.SystemCtrl:
                    // For the Tahoe and IO node paths, passing false skips the firmware upgrade
                    // check; only parameters are written.
                    status = ProgramSystemBoard(false);
                    break;
                case NodeType.FluidicsCtrl:
                    status = ProgramFluidicsController(false);
                    break;
                case NodeType.IO:
                    // An IO-type address that equals the Tahoe controller's address is the Tahoe
                    // board. Any other IO address reprograms every configured IO node, not just
                    // this one, and the node counts are discarded.
                    if (tahoeIo != null && tahoeIo.Address == nodeAddress)
                    {
                        status = ProgramTahoeIoNode(false);
                    }
                    else
                    {
                        int axisCount = 0, ioCount = 0;
                        status = ProgramIoNodes(false, ref axisCount, ref ioCount);
                    }
                    break;
            }
            // Node types without a case fall through and report true.
            return status;
        }

        /// <summary>
        /// Writes the configuration to every node again.
        /// </summary>
        public bool RefreshNodeConfig()
        {
            // Reprograms all nodes through ReprogramNodes. The per-node configured marks do not
            // prevent it.
            return ReprogramNodes(false, false);
        }

        /// <summary>
        /// Sends the RF module's delays and voltage limits to the pulser.
        /// </summary>
        public bool RefreshRFModuleConfig()
        {
            // Without an RF module configuration nothing is sent and the result is false.
            RFModule rfModule = ConfigController.GetRFModuleParameters()?.RFModule;
            if (rfModule == null)
                return false;
            // The result of setting the delays is not checked; the return value comes only from
            // setting the voltage limits.
            _pulser.SetDaqDelays(rfModule.SignalPropagationDelayUs, rfModule.FullAmpRampTimeUs, rfModule.TransmitModeDelayTimeUs, rfModule.ReceiveModeDelayTimeUs);
            return _pulser.SetPulserVoltageLimits((float)rfModule.MinVoltage, (float)rfModule.MaxVoltage);
        }

        /// <summary>
        /// Sends the transducer's frequency equalization, and the RF module's output voltage gain
        /// scaled by the transducer's efficiency, to the pulser.
        /// </summary>
        public bool RefreshTransducerConfig()
        {
            // Only the first configured transducer is used.
            Transducer transducer = ConfigController.GetTransducerParameters()?.Transducers?.FirstOrDefault();
            if (transducer == null)
                return false;
            // The results are combined with &=, so one failure makes the whole call false. Without
            // an RF module only the equalization result counts.
            bool status = _pulser.SetFrequencyEqualizationLut(transducer.FrequencyEqualizationLUT);
            RFModule rfModule = ConfigController.GetRFModuleParameters()?.RFModule;
            if (rfModule != null)
                status &= _pulser.SetOutputVoltageGainLUT(rfModule.OutputVoltageGainLUT, transducer.RelativeEfficiency);
            return status;
        }

        /// <summary>
        /// Programs the configured IO nodes that are not stubbed: power, firmware (when asked and
        /// AutoLoad is set), event intervals and the event priorities of their digital inputs and
        /// leak sensors.
        /// </summary>
        private bool ProgramIoNodes(bool checkForUpgrade, ref int totalNodesDetected, ref int totalNodesProgrammed)
        {
            // totalNodesDetected counts every configured node, stubbed ones included, while
            // totalNodesProgrammed counts only nodes that finished. Example: three nodes with one
            // stubbed, and no failures, gives 3 and 2.
            bool status = true;
            List<IONode> nodes = ConfigController.IONodeParameters?.IONodes ?? new List<IONode>();
            // Firmware is upgraded only when the caller asks and AutoLoad is set on the IO node
            // parameters.
            bool doUpgrade = checkForUpgrade && ConfigController.IONodeParameters?.AutoLoad == true;
            totalNodesDetected = nodes.Count;
            totalNodesProgrammed = 0;

            foreach (IONode node in nodes)
            {
                // Stubbed nodes are neither powered, programmed nor counted as programmed.
                if (IsIoNodeAddressStubbed(node.Address))
                    continue;
                try
                {
                    // A PowerSwitchId of -1 means the node has no switch. Otherwise a switch that
                    // is not already on is enabled, and failing to enable it aborts this node.
                    // Unlike the Tahoe board, no settling delay follows.
                    if (node.PowerSwitchId != -1 && GetPowerStatus(node.PowerSwitchId) != PowerStatus.On && !EnablePowerSwitch(node.PowerSwitchId))
                        throw new Exception("Cannot turn on IO node " + node.Name);
                    // UpgradeMasterNodes runs for each node, and the node upgrade is skipped when
                    // it fails. status is reassigned on each upgrade, so the return value reflects
                    // the last upgraded node.
                    if (doUpgrade)
                        status = UpgradeMasterNodes() && new NodeLoader(_spi).Upgrade(node.CanBus, NodeType.IO, (byte)node.ID);

                    // The warning and error event periods are sent in seconds, as configured.
                    SendIONodeCommand(node, SpiCommand.CommonEvents.SetWarningEventPeriodSec, node.WarningEventIntervalSeconds);
                    SendIONodeCommand(node, SpiCommand.CommonEvents.SetErrorEventPeriodSec, node.ErrorEventIntervalSeconds);
                    foreach (DigitalSensor input in node.DigitalInputs ?? new List<DigitalSensor>())
                    {
                        // "D" selects a digital input. State 0 carries the deasserted priority and
                        // state 1 the asserted one, each as the enum's integer value.
                        SendIONodeCommand(node, SpiCommand.CommonEvents.SetEventPriority, "D", 0, input.ID, (int)input.DeAssertedEventCondition);
                        SendIONodeCommand(node, SpiCommand.CommonEvents.SetEventPriority, "D", 1, input.ID, (int)input.AssertedEventCondition);
                    }
                    foreach (LeakSensor leakSensor in node.LeakSensors ?? new List<LeakSensor>())
                    {
                        // "L" selects a leak sensor. State 1 carries the leak-detected priority
                        // and state 0 the no-leak priority.
                        SendIONodeCommand(node, SpiCommand.CommonEvents.SetEventPriority, "L", 1, leakSensor.ID, (int)leakSensor.LeakDetectedEventCondition);
                        SendIONodeCommand(node, SpiCommand.CommonEvents.SetEventPriority, "L", 0, leakSensor.ID, (int)leakSensor.NoLeakDetectedEventCondition);
                    }
                    // The node is marked configured only after every command succeeded, so a node
                    // that failed is programmed again by ConfigureNodeIfNecessary.
                    SetNodeConfigured(node.Address);
                    totalNodesProgrammed++;
                }
                catch (Exception e)
                {
                    // A failure in any step is wrapped with the node's name.
                    ThrowIoException("ProgramIoNodes", e, node.Name);
                }
            }
            return status;
        }

        /// <summary>
        /// Reloads the instrument event triggers from the configuration.
        /// </summary>
        public bool RefreshInstrumentEventRegistration()
        {
            // May set null when no triggers are configured, in which case GenerateEvent calls this
            // again next time.
            _instrumentEventTriggers = ConfigController.GetInstrumentEventTriggerParameters()?.EventTriggers;
            return true;
        }

        /// <summary>
        /// Powers, optionally upgrades, and parameterizes the Tahoe IO board, then marks it
        /// configured.
        /// </summary>
        public bool ProgramTahoeIoNode(bool checkForUpgrade)
        {
            bool status = true;
            // Stubbed Tahoe board: nothing is powered or sent, and the call reports success.
            if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
            {
                return true;
            }

            try
            {
                // A PowerSwitchId of -1 means there is no power switch to manage.
                if (tahoeIo.PowerSwitchId != -1 && GetPowerStatus(tahoeIo.PowerSwitchId) != PowerStatus.On)
                {
                    if (!EnablePowerSwitch(tahoeIo.PowerSwitchId))
                        throw new Exception("Cannot turn on TahoeIO board");
                    // Half a second after switching on gives the board time to come up before the
                    // upgrade and parameter commands are sent.
                    Thread.Sleep(500);
                }

                // The upgrade needs both the caller's request and the board's AutoLoad flag. The
                // board itself is upgraded only if the master nodes upgraded first.
                if (checkForUpgrade && tahoeIo.AutoLoad)
                {
                    status = UpgradeMasterNodes();
                    if (status)
                    {
                        status = new NodeLoader(_spi).Upgrade(tahoeIo.Address.CanBus, tahoeIo.Address.NodeType, (byte)tahoeIo.Address.NodeId);
                    }
                }

                // Parameters are written even when the upgrade reported false. The returned status
                // carries the upgrade result, and a failed write goes to the catch.
                WriteTahoeIOParametersToBoard();
                // The board is marked configured only after the parameters were written without an
                // exception.
                SetNodeConfigured(tahoeIo.Address);
            }
            catch (Exception ex)
            {
                ThrowTahoeIOException("ProgramTahoeIoNode", ex);
            }
            return status;
        }

        /// <summary>
        /// Sends the TahoeIO configuration: event intervals, high voltage defaults, plate sensor
        /// and humidity thresholds, and the event priorities of its digital inputs and leak sensors.
        /// </summary>
        public bool WriteTahoeIOParametersToBoard()
        {
            // Stubbed board: no commands are sent and the call reports success.
            if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
            {
                return true;
            }

            try
            {
                // Each command is formatted for the board's address, and the first failing send
                // ends the sequence through the catch.
                SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetTahoeWarningIntervalSec, tahoeIo.WarningEventIntervalSeconds));
                SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetTahoeErrorIntervalSecl, tahoeIo.ErrorEventIntervalSeconds));
                // The default output voltage is sent in kV as configured.
                SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetUltraVolOutputtVoltage, tahoeIo.DefaultOutputVoltagekV));
                // The limit is configured in mA and sent in amps.
                SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetUltraVoltCurrentLimit, tahoeIo.DefaultCurrentLimitmA / 1000.0));
                // The plate sensor threshold is sent only when a plate crash configuration exists,
                // formatted with three decimals (0.5 becomes "0.500").
                if (tahoeIo.PlateCrashConfig != null)
                {
                    SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetPlateSensorThresh, string.Format("{0:0.000}", tahoeIo.PlateCrashConfig.Threshold)));
                }
                // The humidity thresholds carry no sensor ID, so with several humidity sensors
                // each pair overwrites the previous one and the last sensor's values are the ones
                // sent last.
                foreach (HumiditySensor sensor in tahoeIo.HumiditySensors ?? new List<HumiditySensor>())
                {
                    SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetRHWarningThresh, sensor.WarningThreshold));
                    SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetRHErrorThresh, sensor.ErrorThreshold));
                }
                // GetAllDigitalSensors supplies the inputs. Each input gets two priority commands,
                // one for each state.
                foreach (DigitalSensor input in tahoeIo.GetAllDigitalSensors())
                {
                    // 0 for deassert and 1 for assert, as on the fluidics controller.
                    SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetTahoeEventPriorityID, "D", 0, input.ID, (int)input.DeAssertedEventCondition));
                    SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetTahoeEventPriorityID, "D", 1, input.ID, (int)input.AssertedEventCondition));
                }
                foreach (LeakSensor leakSensor in tahoeIo.LeakSensors ?? new List<LeakSensor>())
                {
                    // Leak priorities use a different command from digital inputs, with the type
                    // and state combined in one field: "L1" for leak detected, "L0" for no leak.
                    SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetTahoeEventPriority, "L1", leakSensor.ID, (int)leakSensor.LeakDetectedEventCondition));
                    SendTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.SetTahoeEventPriority, "L0", leakSensor.ID, (int)leakSensor.NoLeakDetectedEventCondition));
                }
            }
            catch (Exception ex)
            {
                // All Tahoe errors go through ThrowTahoeIOException with this method's name.
                ThrowTahoeIOException("WriteTahoeIOParametersToBoard", ex);
            }
            return true;
        }

        public string GetTahoeIOFirmwareVersion()
        {
            // Returned as parsed from the board's reply; it stays empty only if the call ends
            // without a successful parse.
            string version = "";

            // A stubbed board gets a fixed placeholder version string, with no SPI traffic.
            if (IsTahoeIOStubbed(out TahoeIO tahoeIo))
            {
                // Same placeholder as a stubbed node's version.
                return String.Format("{0} 0.00.000", NodeType.TahoeIO);
            }

            try
            {
                string result = SendReceiveTahoeSPICommand(FormatTahoeSPICommand(tahoeIo, SpiCommand.GetTahoeIOFWVersion));
                // A reply that does not parse as OK raises an exception, which is then wrapped as
                // a Tahoe IO error.
                if (parseCommandResponse(result, out version, 1) != CommandResponse.OK)
                    throw new Exception("Invalid firmware version response: " + result);
            }
            catch (Exception ex)
            {
                ThrowTahoeIOException("GetTahoeIOFirmwareVersion", ex);
            }
            return version;
        }

        /// <summary>
        /// With includeNodeVersions every node's versions are collected, and that walk also yields
        /// the IO processor's info. Otherwise only the main CAN bus node is asked, through the
        /// no-throw query.
        /// </summary>
        public HardwareVersion GetHardwareVersion(bool includeNodeVersions)
        {
            HardwareVersion hardwareVersion = new HardwareVersion();
            NodeVersionInfo ioProcessorVersion;

            if (includeNodeVersions)
            {
                hardwareVersion.Nodes = GetNodeHardwareVersions(out ioProcessorVersion);
            }
            else
            {
                // If the no-throw query comes back null, revision and serial number keep their
                // defaults.
                ioProcessorVersion = GetNodeVersionInfoNoThrow(new NodeAddress(CanBusID.Main));
            }

            // The main board's revision and serial number come from the IO processor.
            if (ioProcessorVersion != null)
            {
                hardwareVersion.HardwareRevision = ioProcessorVersion.GetBoardVersionString();
                hardwareVersion.SerialNumber = ioProcessorVersion.GetSerialNumberString();
            }
            return hardwareVersion;
        }

        #endregion

        #region Power and system board

        /// <summary>
        /// Ports whose power is on; stubbed boards select simulated ports with status On.
        /// </summary>
        public List<int> GetPoweredOnPorts()
        {
            return GetPowerPorts(SpiCommand.GetPoweredOnPorts, "GetPoweredOnPorts", s => s == PowerStatus.On);
        }

        public List<int> GetActiveLoadPorts()
        {
            // Stubbed boards use the same On match as GetPoweredOnPorts, so both lists are equal
            // in simulation.
            return GetPowerPorts(SpiCommand.GetActiveLoadPorts, "GetActiveLoadPorts", s => s == PowerStatus.On);
        }

        public List<int> GetPowerErrorPorts()
        {
            // Ports reporting a power error, or simulated ports with status Error.
            return GetPowerPorts(SpiCommand.GetPowerErrorPorts, "GetPowerErrorPorts", s => s == PowerStatus.Error);
        }

        public List<int> GetOpenPowerPorts()
        {
            // Ports with an open load, or simulated ports with status Open.
            return GetPowerPorts(SpiCommand.GetOpenPowerPorts, "GetOpenPowerPorts", s => s == PowerStatus.Open);
        }

        /// <summary>
        /// Error outranks on, and on outranks open; any other port is off.
        /// </summary>
        public PowerStatus GetPowerStatus(int portNumber)
        {
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            // Stubbed board: the simulated status of the port is returned directly.
            if (SystemBoardIsStubbed(out systemBoard))
            {
                return (PowerStatus)GetSimPowerStatus(portNumber).Value;
            }

            // This is up to three SPI round trips, checked as error, then on, then open. A port
            // that appears in several masks gets the first match.
            if (GetPowerErrorPorts().Contains(portNumber))
                return PowerStatus.Error;
            if (GetPoweredOnPorts().Contains(portNumber))
                return PowerStatus.On;
            if (GetOpenPowerPorts().Contains(portNumber))
                return PowerStatus.Open;
            return PowerStatus.Off;
        }

        /// <summary>
        /// The system board answers with a hex mask whose bit n is port n+1 (ports are one-based).
        /// A stubbed board lists the ports whose simulated status matches.
        /// </summary>
        private List<int> GetPowerPorts(string command, string method, Func<PowerStatus, bool> simulatedMatch)
        {
            // Ports are one-based throughout, both in simulation and when decoding the hardware
            // mask.
            List<int> ports = new List<int>();
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                // Simulation walks ports 1 to MaxCanNodePowerSwitches and keeps those whose
                // simulated status passes the match.
                for (int port = 1; port <= Parameters.MaxCanNodePowerSwitches; port++)
                {
                    if (simulatedMatch((PowerStatus)GetSimPowerStatus(port).Value))
                        ports.Add(port);
                }
                return ports;
            }

            string response;
            // Sent to the log board with 2000 as the wait argument. A failed send raises an
            // InstrumentSpi CoreException.
            if (_spi.SendReceiveLogSPICommand(command, out response, 2000))
            {
                int mask;
                // The reply must parse as hex data; anything else raises a power-control
                // CoreException naming the method.
                if (parseHexCommandResponse(response, out mask) != CommandResponse.Data)
                {
                    throw new CoreException(ErrorCode.InstrumentPcPowerControl, SubsystemCode.InstrumentController,
                        String.Format("{0} commmand returned unexpected response {1}", method, response), EventIDs.Critical);
                }
                // Example: mask 0x0A (binary 1010) has bits 1 and 3 set, giving ports 2 and 4.
                // Bits at or above MaxCanNodePowerSwitches are ignored.
                for (int bit = 0; bit < Parameters.MaxCanNodePowerSwitches; bit++)
                {
                    if ((mask & (1 << bit)) != 0)
                        ports.Add(bit + 1);
                }
            }
            else
            {
                throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                    String.Format("Failed to send {0} commmand", method), EventIDs.Critical);
            }
            return ports;
        }

        public int GetSystemBoardFanSpeedRPM()
        {
            int rpm = 0;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                // Simulation starts the fan speed at the board's configured threshold, or 0 when
                // there is no board configuration.
                rpm = Convert.ToInt32(GetSimIOData(SimIOData.SimIOObjectType.SystemBoard, null, null, "FanSpeedRPM", systemBoard?.FanSpeedRPMThresholdRPM ?? 0).Value);
            }
            else
            {
                string response;
                // Both a failed send and a reply that does not parse as integer data raise a
                // CoreException.
                if (_spi.SendReceiveLogSPICommand(SpiCommand.GetSystemBoardFanSpeedRPM, out response, 2000))
                {
                    if (parseIntegerCommandResponse(response, out rpm) != CommandResponse.Data)
                    {
                        throw new CoreException(ErrorCode.InstrumentPcPowerControl, SubsystemCode.InstrumentController,
                            String.Format("GetSystemBoardFanSpeedRPM commmand returned unexpected response {0}", response), EventIDs.Critical);
                    }
                }
                else
                {
                    throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                        "Failed to send GetSystemBoardFanSpeedRPM commmand", EventIDs.Critical);
                }
            }
            return rpm;
        }

        #endregion

        #region Logs and diagnostics

        public List<string> GetConsoleLogFileNames()
        {
            // Without a console logger these methods return empty lists, false, or 0 instead of
            // failing.
            return ConsoleLog?.GetLogFileNames() ?? new List<string>();
        }

        public List<string> GetConsoleLogContents(List<string> fileNames)
        {
            return ConsoleLog?.GetLogContents(fileNames) ?? new List<string>();
        }

        public bool DeleteConsoleLogs(List<string> fileNames)
        {
            ConsoleLog?.DeleteLogs(fileNames);
            // True means a logger exists; it does not report whether the files were deleted.
            return ConsoleLog != null;
        }

        public bool SetConsoleLogParms(uint maxFileLength, uint maxLogFiles)
        {
            ConsoleLog?.SetConsoleLogParms(maxFileLength, maxLogFiles);
            return ConsoleLog != null;
        }

        public uint GetConsoleLogMaxFileLength()
        {
            // 0 also means no console logger has been set.
            return ConsoleLog?.GetMaxFileLength() ?? 0;
        }

        public uint GetConsoleLogMaxLogFiles()
        {
            return ConsoleLog?.GetMaxLogFiles() ?? 0;
        }

        public string SendReceiveSPI(string command)
        {
            string response;
            // The command goes to the IO SPI device unchanged, and the reply is returned without
            // any status check.
            _spi.SendReceiveSPICommand(SpiDeviceId.IO, command, out response);
            return response;
        }

        public string SendReceiveLogBoardSPI(string command)
        {
            string response;
            // Same for the log board. The send result is not checked, so the reply may be empty.
            _spi.SendReceiveLogSPICommand(command, out response);
            return response;
        }

        /// <summary>
        /// Toggles the debug output of the port's channel on its IO node.
        /// </summary>
        public bool ToggleDebug(string iopName, bool toggleDebug)
        {
            IOPort iop;
            // Nothing is sent for a stubbed port or when toggleDebug is false; the call still
            // returns true.
            if (!IsIoNodeStubbedThrow(iopName, "ToggleDebug", out iop) && toggleDebug)
            {
                try
                {
                    string response;
                    // Unlike digital reads and writes, the full IOPortID is sent here, not split
                    // into group and circuit.
                    string cmdStr = string.Format(SpiCommand.ToggleDebug, iop.CanBusIndex, iop.ID, iop.IOPortID);
                    _spi.SendReceiveSPICommand(iop.Address.SpiDeviceId, cmdStr, out response);
                    if (GetCommandStatusResponse(response) != CommandResponse.Ok)
                        throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.IO_SubsystemCodes, "Error toggling debug", ErrorSeverity.Serious);
                }
                catch (Exception e)
                {
                    ThrowIoException("ToggleDebug", e, iopName);
                }
            }
            return true;
        }

        public bool SetDebugTracePMOD6(int state)
        {
            // Passes the state straight to the AFE and always reports success.
            _afe.SetDebugTracePMOD6(state);
            return true;
        }

        /// <summary>
        /// Turns the performance timers on or off; either way the collected timings start over.
        /// </summary>
        public bool ConfigurePerformanceTimer(bool enable)
        {
            // Enabling and clearing happen under the same lock, so no report mixes timings from
            // before and after the switch.
            lock (_performanceTimers)
            {
                _performanceTimersEnabled = enable;
                PerformanceTimer.Reset(_performanceTimers);
            }
            return true;
        }

        public List<string> GetPerformanceTimerData()
        {
            lock (_performanceTimers)
            {
                // One entry per line, with fields separated by commas.
                return PerformanceTimer.Report(_performanceTimers, ",");
            }
        }

        /// <summary>
        /// Times the operation under its PerformanceTimerType while the timers are on.
        /// </summary>
        private T TimePerformance<T>(PerformanceTimerType type, Func<T> operation)
        {
            // When disabled the operation runs untimed, with no locking.
            if (!_performanceTimersEnabled)
                return operation();
            // The lock is held only to start and to stop, never during the operation. Stop sits in
            // finally, so the timer also stops when the operation throws.
            lock (_performanceTimers)
                PerformanceTimer.Start(_performanceTimers, type.ToString());
            try
            {
                return operation();
            }
            finally
            {
                lock (_performanceTimers)
                    PerformanceTimer.Stop(_performanceTimers, type.ToString());
            }
        }

        /// <summary>
        /// Managed heap in use, in MB.
        /// </summary>
        public double GetCoreServerMemUsage()
        {
            // GetTotalMemory(false) does not force a collection first. Example: 52,428,800 bytes
            // is 50.0 MB.
            return GC.GetTotalMemory(false) / (1024.0 * 1024.0);
        }

        public double ForceGc(int generation, bool wait, bool includeLargeObjectHeap)
        {
            // CompactOnce makes the next blocking full collection compact the large object heap;
            // the runtime then resets the setting.
            if (includeLargeObjectHeap)
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            // Forced mode collects now; wait chooses a blocking collection.
            GC.Collect(generation, GCCollectionMode.Forced, wait);
            // Finalizers are waited for only on blocking calls, so the reported figure is after
            // finalization only then.
            if (wait)
                GC.WaitForPendingFinalizers();
            return GetCoreServerMemUsage();
        }

        /// <summary>
        /// Sets the host's clock (the server must be allowed to).
        /// </summary>
        public bool SetDateTime(DateTime newDateTime)
        {
            // Runs "date -s" with the time formatted as year-month-day hours:minutes:seconds,
            // taken from the DateTime as given. It waits for the process to exit, and success is
            // an exit code of 0.
            using (Process date = Process.Start(new ProcessStartInfo("date", string.Format("-s \"{0:yyyy-MM-dd HH:mm:ss}\"", newDateTime)) { UseShellExecute = false }))
            {
                date.WaitForExit();
                return date.ExitCode == 0;
            }
        }

        /// <summary>
        /// Sets the firmware auto-load flag of every configured node group.
        /// </summary>
        public bool SetAutoLoadConfig(bool autoLoad)
        {
            // Only the loaded configuration objects change; nothing is sent to the nodes here.
            // Each flag is read later when nodes are programmed with an upgrade check.
            ConfigController.AxisParameters.AutoLoad = autoLoad;
            if (ConfigController.IONodeParameters != null)
                ConfigController.IONodeParameters.AutoLoad = autoLoad;
            if (ConfigController.TahoeIOParameters?.TahoeIOController != null)
                ConfigController.TahoeIOParameters.TahoeIOController.AutoLoad = autoLoad;
            if (ConfigController.SystemBoardParameters?.SystemBoard != null)
                ConfigController.SystemBoardParameters.SystemBoard.AutoLoad = autoLoad;
            if (ConfigController.FluidicsPneumaticsIO?.FluidicsController != null)
                ConfigController.FluidicsPneumaticsIO.FluidicsController.AutoLoad = autoLoad;
            return true;
        }

        #endregion

        #region Script support

        public bool SetScriptVariable(string name, object defaultValue)
        {
            lock (_scriptVariables)
            {
                // Adds or overwrites the entry. Despite the parameter name, the value given
                // becomes the stored value.
                _scriptVariables[name] = defaultValue;
            }
            return true;
        }

        public object GetScriptVariable(string name, object defaultValue = null)
        {
            lock (_scriptVariables)
            {
                // Returns defaultValue when the name is absent. A stored null is returned as null.
                return _scriptVariables.TryGetValue(name, out object value) ? value : defaultValue;
            }
        }

        public bool RemoveScriptVariable(string name)
        {
            lock (_scriptVariables)
            {
                // False when no variable of that name existed.
                return _scriptVariables.Remove(name);
            }
        }

        /// <summary>
        /// When the duration runs out the timer is marked expired and the event is generated. A
        /// timer of the same name is replaced.
        /// </summary>
        public bool SetScriptEventTimer(string timerName, string source, string eventString, float durationMsec)
        {
            // Any existing timer of this name is disposed first, so the old one cannot fire after
            // being replaced.
            CancelScriptEventTimer(timerName);
            ScriptEventTimer scriptTimer = new ScriptEventTimer();
            // One-shot: the period is Timeout.Infinite. The float duration is truncated, so 1500.9
            // ms becomes 1500.
            scriptTimer.Timer = new Timer(state =>
            {
                // Expired is set before the event is generated, so a trigger handling the event
                // already sees the timer as expired.
                scriptTimer.Expired = true;
                GenerateEvent(source, eventString);
            }, null, (long)durationMsec, Timeout.Infinite);
            lock (_scriptTimers)
            {
                _scriptTimers[timerName] = scriptTimer;
            }
            return true;
        }

        public bool CancelScriptEventTimer(string timerName)
        {
            lock (_scriptTimers)
            {
                if (!_scriptTimers.TryGetValue(timerName, out ScriptEventTimer scriptTimer))
                    return false;
                // Disposing stops any later callback before the entry is removed.
                scriptTimer.Timer.Dispose();
                return _scriptTimers.Remove(timerName);
            }
        }

        public bool HasScriptTimerExpired(string timerName)
        {
            // An unknown name raises an InvalidParameter CoreException through GetScriptTimer.
            return GetScriptTimer(timerName, "HasScriptTimerExpired").Expired;
        }

        public long GetScriptTimerElapsedMsec(string timerName)
        {
            // Counts from when the timer was set and keeps counting after it has expired.
            return GetScriptTimer(timerName, "GetScriptTimerElapsedMsec").Watch.ElapsedMilliseconds;
        }

        private ScriptEventTimer GetScriptTimer(string timerName, string method)
        {
            lock (_scriptTimers)
            {
                // The message names the calling method and the timer.
                if (!_scriptTimers.TryGetValue(timerName, out ScriptEventTimer scriptTimer))
                    throw new CoreException(ErrorCode.InvalidParameter, SubsystemCode.InstrumentController, string.Format("{0} failed: timer {1} not found", method, timerName));
                return scriptTimer;
            }
        }

        /// <summary>
        /// Runs the instrument event triggers that match the event (logging, scripts) and sends
        /// the ones marked to refire on to the clients.
        /// </summary>
        public bool GenerateEvent(string source, string eventString)
        {
            // Triggers are loaded on the first event, so events work even if registration was
            // never refreshed.
            if (_instrumentEventTriggers == null)
                RefreshInstrumentEventRegistration();

            List<SystemEventData> eventsToRefire;
            // The processor matches the event against the triggers and may run scripts through
            // _scriptController. It returns the events to pass on.
            SystemEventProcessor.ProcessSystemEvent(true, source, eventString, this, _instrumentEventTriggers, _scriptController, out eventsToRefire);
            foreach (SystemEventData systemEvent in eventsToRefire)
            {
                // Each returned event is sent to the clients in the order the processor gave them.
                EventSystem.SendSystemEvent(systemEvent);
            }
            // Always true; trigger results are not reflected in the return value.
            return true;
        }

        #endregion
    }
}
