using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Hardware;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Mirovex.Core.Instrument
{
    /// <summary>
    /// The core of the instrument controller: its fields, the SPI command helpers and reply
    /// parsers, the stub checks and the simulated IO values.
    /// </summary>
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        #region Fields and Properties

        private const int DEFAULT_IO_POLL_INTERVAL_MS = 100;
        private const int DEFAULT_MOTION_TIMEOUT = 30000;
        private const int DEFAULT_MOTIONWAIT_TIMEOUT_MS = 30000;
        private const double motionEpsilon = 1E-6;
        /// <summary>
        /// IO port whose thermistor reads the coupling fluid when the fluidics controller does not.
        /// </summary>
        private const string ALT_IO_PORT_USED_FOR_COUPLING_TEMP = "CouplingFluidTemp";

        /// <summary>
        /// The system board's emergency-stop event, as a filter for the SPI event queues.
        /// </summary>
        private static readonly string EmoEventFilter = SystemControllerBoardEvents.GenerateEventString(NodeEventType.EStopActuated, 0);

        private readonly SPI _spi;
        private SpiMessageQueue _emoEvents;

        private readonly Dictionary<string, double> _AxisCommandedPosition = new Dictionary<string, double>();
        private readonly Dictionary<string, int> _AxisEncoderHomeOffset = new Dictionary<string, int>();
        private readonly Dictionary<string, SimIOData> _simulatedIOData = new Dictionary<string, SimIOData>();
        private readonly AxisSpeedInfoCache _lastAxisSpeedInfos = new AxisSpeedInfoCache();
        private readonly object _fluidicsControllerCommLock = new object();

        // Error tables: reply short code to its description, appended to the error message.
        private readonly Dictionary<string, string> _ioNodeErrors = new Dictionary<string, string>();
        private readonly Dictionary<string, string> fluidicsErrors = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _motorNodeErrorCodes = new Dictionary<string, string>
        {
            { "e30", EncoderErrorCode.NOT_SET.ToString() },
            { "e31", EncoderErrorCode.BAD_CRC.ToString() },
            { "e32", EncoderErrorCode.STATUS.ToString() },
            { "e33", EncoderErrorCode.COMM.ToString() },
        };

        private string simulatedTriggerAxisName;
        private int numSimulatedMotionTriggersSet;
        private int numSimulatedMotionTriggersTriggered;
        private bool lastAllAxesAreHomed;
        private string powerStateName;
        private readonly HashSet<NodeAddress> _configuredNodes = new HashSet<NodeAddress>();

        public ILogger Logger { get; set; }
        public ConfigController ConfigController { get; }
        public ConfigController ConfigurationController => ConfigController;
        public InstrumentEventSystem EventSystem { get; }

        public event EventHandler<IOStatusEventArgs> OnIOStatusEvent = delegate { };

        /// <summary>
        /// The configuration must be loaded before. The AFE and pulser always go through the DAQ
        /// driver, whose simulated capture path (SetSimulatedCaptureData) stands for the board in
        /// simulation. spi is the link to the boards, used from here on.
        /// </summary>
        public InstrumentController(ILogger logger, ConfigController configController, SPI spi)
        {
            Logger = logger;
            ConfigController = configController;
            EventSystem = new InstrumentEventSystem();
            _spi = spi;
            _afe = new AFE(false);
            _pulser = new Pulser(false, logger);
        }

        /// <summary>
        /// Forgets the axis state, listens for the emergency-off event and programs every node;
        /// forceProgram also upgrades node firmware.
        /// </summary>
        public bool InitializeInstrumentController(bool forceProgram)
        {
            Logger.WriteTrace(EventIDs.InstrumentController, $"InitializeInstrumentController(forceProgram={forceProgram}) simulation={ConfigController.Simulation}");
            _AxisCommandedPosition.Clear();
            _AxisEncoderHomeOffset.Clear();
            _lastAxisSpeedInfos.Clear();
            lock (_configuredNodes)
            {
                _configuredNodes.Clear();
            }

            if (_emoEvents == null)
            {
                _emoEvents = _spi.RegisterForEvent(EmoEventFilter);
                Thread emoThread = new Thread(() =>
                {
                    SpiMessage message;
                    while ((message = _emoEvents.Get()) != null)
                    {
                        EmoIsActive = true;
                        Logger.WriteError(EventIDs.InstrumentController, "Emergency off: " + message.message);
                    }
                });
                emoThread.IsBackground = true;
                emoThread.Name = "EmoEventThread";
                emoThread.Start();
            }

            bool status = ProgramSystemBoard(forceProgram);
            status &= ProgramFluidicsController(forceProgram);
            status &= ProgramTahoeIoNode(forceProgram);
            status &= ReprogramNodes(forceProgram, false);
            RefreshInstrumentEventRegistration();
            return status;
        }

        /// <summary>
        /// Hands path status and notify events on to whoever listens (the event clients).
        /// </summary>
        public class InstrumentEventSystem
        {
            public event EventHandler<PathStatusEventArgs> PathStatus;
            public event EventHandler<PathNotifyEventArgs> PathNotify;
            public event EventHandler<SystemEventData> SystemEvent;

            public void SendPathStatus(PathStatusEventArgs args)
            {
                PathStatus?.Invoke(this, args);
            }

            public void SendPathNotify(PathNotifyEventArgs args)
            {
                PathNotify?.Invoke(this, args);
            }

            public void SendSystemEvent(SystemEventData systemEvent)
            {
                SystemEvent?.Invoke(this, systemEvent);
            }
        }

        /// <summary>
        /// Last speed, acceleration and deceleration sent to each axis, so unchanged values are not
        /// sent again.
        /// </summary>
        private class AxisSpeedInfoCache : Dictionary<string, AxisSpeedInfo>
        {
            public AxisSpeedInfo GetSpeedInfo(string axisName)
            {
                lock (this)
                {
                    if (!TryGetValue(axisName, out AxisSpeedInfo info))
                    {
                        info = new AxisSpeedInfo(axisName);
                        Add(axisName, info);
                    }
                    return info;
                }
            }
        }

        /// <summary>
        /// Nodes programmed with their configuration since the last initialization.
        /// </summary>
        private void SetNodeConfigured(NodeAddress address)
        {
            lock (_configuredNodes)
            {
                _configuredNodes.Add(address);
            }
        }

        private bool IsNodeConfigured(NodeAddress address)
        {
            lock (_configuredNodes)
            {
                return _configuredNodes.Contains(address);
            }
        }

        #endregion

        #region SPI Commands

        /// <summary>
        /// Sends a command and returns the reply. No reply, or an error reply, throws; the error
        /// text from errorCodes is added when the reply's short code is listed there.
        /// </summary>
        private string SendReceiveSPICommand(SpiDeviceId deviceId, string command, Dictionary<string, string> errorCodes)
        {
            string response;
            if (!_spi.SendReceiveSPICommand(deviceId, command, out response))
            {
                throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                    string.Format("No response from {0} to '{1}'", deviceId, command), EventIDs.InstrumentSPI, ErrorSeverity.Critical);
            }
            if (GetCommandStatusResponse(response) != CommandResponse.Ok)
            {
                string errorMsg = "TCL Error - " + command + ": " + response;
                string shortCode = GetErrorCode(response);
                if (errorCodes != null && errorCodes.ContainsKey(shortCode))
                {
                    errorMsg = errorMsg + ": " + errorCodes[shortCode];
                }
                Logger.WriteError(EventIDs.InstrumentSPI, errorMsg);
                throw new CoreException(ErrorCode.HardwareErrorResponse, SubsystemCode.InstrumentController, errorMsg, EventIDs.InstrumentSPI, ErrorSeverity.Critical);
            }
            return response;
        }

        /// <summary>
        /// Commands whose second field is a CAN bus index ("GO 1", "can 1 2 XC", "nio 1 3 LC1")
        /// go to that bus's SPI device, other commands to the IO processor.
        /// </summary>
        private static SpiDeviceId CommandDevice(string command)
        {
            string[] fields = SplitResponse(command);
            if (fields.Length > 1 && int.TryParse(fields[1], out int canBusIndex))
            {
                return NodeAddress.CanBusIDToSpiDeviceId(NodeAddress.CanBusIndexToCanBusID(canBusIndex));
            }
            return SpiDeviceId.ISO;
        }

        private string SendReceiveSPICommand(string command, Dictionary<string, string> errorCodes)
        {
            return SendReceiveSPICommand(CommandDevice(command), command, errorCodes);
        }

        /// <summary>
        /// Sends a command whose reply carries no data; the reply is still checked.
        /// </summary>
        private void SendSPICommand(SpiDeviceId deviceId, string command, Dictionary<string, string> errorCodes)
        {
            SendReceiveSPICommand(deviceId, command, errorCodes);
        }

        /// <summary>
        /// Non-TCL ("~") queries go to the IO processor. No reply gives Timeout.
        /// </summary>
        private CommandResponse SendReceiveNonTclCommand(string command, out string response, int millisecondTimeout = 2000)
        {
            if (!_spi.SendReceiveISOSPICommand(command, out response, millisecondTimeout))
            {
                return CommandResponse.Timeout;
            }
            return GetCommandStatusResponse(response);
        }

        /// <summary>
        /// A stubbed axis (or simulation) has no board: nothing is sent and the command counts as done.
        /// </summary>
        private bool SendMotionCommandWaitForResponse(Axis axis, string command)
        {
            if (!AxisIsStubbed(axis))
            {
                SendReceiveSPICommand(axis.Address.SpiDeviceId, command, _motorNodeErrorCodes);
            }
            return true;
        }

        /// <summary>
        /// Waits timeoutSeconds for the reply and reports it as true or false instead of throwing.
        /// </summary>
        private bool SendMotionCommandWaitForResponseVariableTimeout(Axis axis, string command, int timeoutSeconds)
        {
            string response;
            return AxisIsStubbed(axis) || _spi.SendReceiveSPICommand(axis.Address.SpiDeviceId, command, out response, timeoutSeconds * 1000)
                && GetCommandStatusResponse(response) == CommandResponse.Ok;
        }

        /// <summary>
        /// Sends without waiting; the reply is collected later from queue under id.
        /// </summary>
        private bool SendMotionCommandDoNotWaitForResponse(string command, out int id, ref SpiMessageQueue queue)
        {
            return _spi.SendSPICommand(CommandDevice(command), command, out id, ref queue);
        }

        /// <summary>
        /// Sends a motion command, then waits up to timeoutMs for the axis to report completion. A
        /// timeout of zero returns once the command is accepted.
        /// </summary>
        private bool SendMotionCommand(Axis axis, string command, int timeoutMs)
        {
            if (timeoutMs <= 0)
            {
                return SendMotionCommandWaitForResponse(axis, command);
            }

            SpiMessageQueue queue = null;
            try
            {
                // Registered before sending so that a fast completion is not missed.
                string filter = string.Format(SpiCommand.MotionCompleteEvent, axis.CanBusIndex, axis.ID);
                queue = _spi.RegisterForEvent(filter);
                RegisterForEmoEvent(queue);
                SendMotionCommandWaitForResponse(axis, command);
                SpiMessage msg = _spi.WaitForMessage(queue, timeoutMs, filter, true);
                if (msg == null)
                {
                    MotionCompletionFailure($"Timeout waiting for axis {axis.Name} to complete '{command}'");
                }
                ThrowIfIsEMOEvent(msg.message, SubsystemCode.CDC);
            }
            finally
            {
                _spi.DeregisterForEvent(queue);
            }
            return true;
        }

        private bool QueryMotionDataCommandWaitForResponse(string command, out string response)
        {
            return _spi.SendReceiveSPICommand(CommandDevice(command), command, out response) && GetCommandStatusResponse(response) == CommandResponse.Ok;
        }

        /// <summary>
        /// False when there is no reply or an error reply; error then holds the reply's short code.
        /// </summary>
        private bool QueryMotionDataCommandWaitForResponseGetErr(Axis axis, string command, out string response, out string error)
        {
            error = string.Empty;
            if (!_spi.SendReceiveSPICommand(axis.Address.SpiDeviceId, command, out response))
            {
                return false;
            }
            if (GetCommandStatusResponse(response) != CommandResponse.Ok)
            {
                error = GetErrorCode(response);
                return false;
            }
            return true;
        }

        /// <summary>
        /// False only when the node does not answer; the reply's status is left to the caller.
        /// </summary>
        private bool QueryIODataCommandWaitForResponse(IOPort iop, string command, out string response)
        {
            return _spi.SendReceiveSPICommand(iop.Address.SpiDeviceId, command, out response);
        }

        /// <summary>
        /// Puts the node address in front of an IO node command: "nio {bus} {node} " + format.
        /// </summary>
        private string FormatIONodeSPICommand(NodeAddress address, string commandFormat, params object[] args)
        {
            return FormatCommand(address, SpiCommand.IONodeCommands.BaseFormat + commandFormat, args);
        }

        private string FormatTahoeSPICommand(TahoeIO tahoeIo, string commandFormat, params object[] args)
        {
            return FormatCommand(tahoeIo.Address, commandFormat, args);
        }

        /// <summary>
        /// Returns the Tahoe IO node's reply as it stands ("ok 25.5": the callers parse its fields
        /// from index 1, as for the other nodes); an error reply throws.
        /// </summary>
        private string SendReceiveTahoeSPICommand(string command)
        {
            NodeAddress address = ConfigController.TahoeIOParameters.TahoeIOController.Address;
            return SendReceiveSPICommand(address.SpiDeviceId, command, _ioNodeErrors).Trim();
        }

        private void SendTahoeSPICommand(string command)
        {
            SendReceiveTahoeSPICommand(command);
        }

        /// <summary>
        /// Runs limit commands on the IO board or the log board and counts those answered.
        /// </summary>
        private uint SpiPerformanceTestThread(bool useIoBoard, uint limit, int threadIndex, string data)
        {
            uint count = 0;
            for (uint i = 0; i < limit; i++)
            {
                string response;
                bool answered = useIoBoard ? _spi.SendReceiveISOSPICommand(data, out response) : _spi.SendReceiveLogSPICommand(data, out response);
                if (answered)
                {
                    count++;
                }
            }
            Logger.WriteTrace(EventIDs.InstrumentSPI, $"SPI performance thread {threadIndex}: {count} of {limit} commands answered");
            return count;
        }

        /// <summary>
        /// Commands of the peripheral LCD. Each goes out in one CAN frame (eight characters at
        /// most), so rows take one digit, columns, lengths and bank ids two.
        /// </summary>
        private static class PeripheralLCDSpiCommand
        {
            // Upper-case letters act on the display, lower-case ones on a message bank, as with
            // "LW"/"Lw" (write) and "LX"/"Lx" (clear).
            public static string SetCursor(int row, int column) => $"LC{row}{column:D2}";
            public static string ClearLine(int row) => $"LX{row}";
            public static string DrawHorizontalBar(int row, int column, int length) => $"LB{row}{column:D2}{length:D2}";
            public static string DisplayBank(int bankId) => $"LD{bankId:D2}";
            public static string DisplayBankLine(int bankId, int line) => $"LD{bankId:D2}{line}";
            public static string DisplayBankLineAt(int bankId, int line, int row) => $"LD{bankId:D2}{line}{row}";
            public static string PointToBank(int bankId) => $"Lb{bankId:D2}";
            public static string ClearBankLine(int line) => $"Lx{line}";
            public static string SetBankCursorPos(int line, int column) => $"Lc{line}{column:D2}";
        }

        #endregion

        #region Response Parsing

        private static string[] SplitResponse(string response)
        {
            return (response ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// No reply is Timeout, an "err" or "busy" keyword is Error or Busy, anything else is Ok.
        /// </summary>
        private CommandResponse GetCommandStatusResponse(string response)
        {
            string[] tokens = SplitResponse(response);
            if (tokens.Length == 0)
            {
                return CommandResponse.Timeout;
            }
            if (tokens.Any(t => t.Equals(SpiCommand.CommandError, StringComparison.OrdinalIgnoreCase)))
            {
                return CommandResponse.Error;
            }
            if (tokens.Any(t => t.Equals(SpiCommand.CommandBusy, StringComparison.OrdinalIgnoreCase)))
            {
                return CommandResponse.Busy;
            }
            return CommandResponse.Ok;
        }

        /// <summary>
        /// The short code that follows "err" in an error reply, e.g. "e31" in "err e31"; empty if
        /// there is none.
        /// </summary>
        private string GetErrorCode(string response)
        {
            string[] tokens = SplitResponse(response);
            int i = Array.FindIndex(tokens, t => t.Equals(SpiCommand.CommandError, StringComparison.OrdinalIgnoreCase));
            return (i >= 0 && i + 1 < tokens.Length) ? tokens[i + 1] : string.Empty;
        }

        /// <summary>
        /// Takes the space-separated field at index of an Ok reply ("ok 25" has 25 at index 1). A
        /// missing field gives Invalid; any other status is returned as it is.
        /// </summary>
        private CommandResponse parseCommandResponse(string response, out string value, int index = 1)
        {
            value = string.Empty;
            CommandResponse status = GetCommandStatusResponse(response);
            if (status == CommandResponse.Ok)
            {
                string[] tokens = SplitResponse(response);
                if (index >= 0 && index < tokens.Length)
                {
                    value = tokens[index];
                }
                else
                {
                    status = CommandResponse.Invalid;
                }
            }
            return status;
        }

        private CommandResponse parseIntegerCommandResponse(string response, out int value, int index = 1)
        {
            value = 0;
            CommandResponse status = parseCommandResponse(response, out string field, index);
            if (status == CommandResponse.Ok && !int.TryParse(field, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                status = CommandResponse.Invalid;
            }
            return status;
        }

        private CommandResponse parseDoubleCommandResponse(string response, out double value, int index = 1)
        {
            value = 0;
            CommandResponse status = parseCommandResponse(response, out string field, index);
            if (status == CommandResponse.Ok && !double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                status = CommandResponse.Invalid;
            }
            return status;
        }

        /// <summary>
        /// The field is hexadecimal, with or without "0x"; eight digits read as a signed 32-bit value.
        /// </summary>
        private CommandResponse parseHexCommandResponse(string response, out int value, int index = 1)
        {
            value = 0;
            CommandResponse status = parseCommandResponse(response, out string field, index);
            if (field.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                field = field.Substring(2);
            }
            if (status == CommandResponse.Ok && !int.TryParse(field, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                status = CommandResponse.Invalid;
            }
            return status;
        }

        /// <summary>
        /// Reads the fields at index and index + 1.
        /// </summary>
        private CommandResponse parseTwoIntegerCommandResponse(string response, out int first, out int second, int index = 1)
        {
            second = 0;
            CommandResponse status = parseIntegerCommandResponse(response, out first, index);
            if (status == CommandResponse.Ok)
            {
                status = parseIntegerCommandResponse(response, out second, index + 1);
            }
            return status;
        }

        /// <summary>
        /// True when message has the shape of format ("M {0} {1} cc": same fields, the fixed ones
        /// before index equal, so "M 0 1 pc" reads too) and its field at index is an integer.
        /// </summary>
        private static bool ParseIntegerEventMessage(string message, string format, int index, out int value)
        {
            value = 0;
            string[] fields = SplitResponse(message);
            string[] formatFields = SplitResponse(format);
            if (fields.Length != formatFields.Length || index < 0 || index >= fields.Length)
            {
                return false;
            }
            for (int i = 0; i < index; i++)
            {
                if (!formatFields[i].StartsWith("{") && formatFields[i] != fields[i])
                {
                    return false;
                }
            }
            return int.TryParse(fields[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Reads the CAN bus index at index and the node id after it into a node address of
        /// nodeType.
        /// </summary>
        private static bool ParseNodeAddressEventMessage(SpiDeviceId deviceId, string message, string format, int index, NodeType nodeType, out NodeAddress address)
        {
            address = null;
            if (ParseIntegerEventMessage(message, format, index, out int canBusIndex) &&
                ParseIntegerEventMessage(message, format, index + 1, out int nodeId))
            {
                address = new NodeAddress(NodeAddress.CanBusIndexToCanBusID(canBusIndex), nodeType, nodeId);
                return true;
            }
            return false;
        }

        #endregion

        #region Routing

        /// <summary>
        /// Finds a defined path that passes through one of the nearest teachpoints and the
        /// destination, and returns its waypoints from there to the destination. start is the
        /// teachpoint the route leaves from (the first nearest one when no route is found) and
        /// pathStr the path's name.
        /// </summary>
        private List<WayPoint> RouteTo(List<Teachpoint> nearest, Teachpoint destination, out Teachpoint start, out string pathStr)
        {
            start = nearest.FirstOrDefault();
            pathStr = string.Empty;
            PathParameters paths = ConfigController.PathParameters;
            if (paths?.PathDefinitions == null)
            {
                return null;
            }
            foreach (Teachpoint from in nearest)
            {
                foreach (PathDefinition path in paths.GetPathsWithTeachpoints(from.Name, destination.Name))
                {
                    if (path.GetPathSlice(from.Name, destination.Name, out int fromIndex, out int toIndex))
                    {
                        List<WayPoint> route = path.Waypoints.GetRange(Math.Min(fromIndex, toIndex), Math.Abs(toIndex - fromIndex) + 1);
                        if (fromIndex > toIndex)
                        {
                            route.Reverse();
                        }
                        start = from;
                        pathStr = path.Qualifier;
                        return route;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Errors and Stub Checks

        private void ThrowIoException(string methodName, Exception ex, string deviceName = "")
        {
            Alert alert = GenerateMethodAlert(methodName, ex, deviceName);
            Logger.WriteErrorNonBlocking(EventIDs.InstrumentIo, string.Empty, string.Empty, deviceName ?? string.Empty, alert.Message);
            throw alert.GetCoreException();
        }

        private void ThrowTahoeIOException(string methodName, Exception ex)
        {
            ThrowIoException(methodName, ex, ConfigController.TahoeIOParameters?.TahoeIOController?.Name);
        }

        /// <summary>
        /// Global simulation stubs the Tahoe IO node; otherwise its own flag does, and a node that
        /// is not configured counts as not stubbed.
        /// </summary>
        private bool IsTahoeIOStubbed(out TahoeIO tahoeIo)
        {
            tahoeIo = ConfigController.TahoeIOParameters?.TahoeIOController;
            bool stubbed = ConfigController.Simulation;
            if (!stubbed && tahoeIo != null)
            {
                stubbed = tahoeIo.Stubbed;
            }
            return stubbed;
        }

        /// <summary>
        /// As IsTahoeIOStubbed, but throws when no Tahoe IO node is configured.
        /// </summary>
        private bool IsTahoeIOStubbedThrow(string methodName, out TahoeIO tahoeIo)
        {
            bool stubbed = IsTahoeIOStubbed(out tahoeIo);
            if (tahoeIo == null)
            {
                ThrowIODeviceNotFoundException("TahoeIO", methodName);
            }
            return stubbed;
        }

        /// <summary>
        /// As IsIoPeripheralNodeStubbed, but throws when the IO port is not configured.
        /// </summary>
        private bool IsIoNodeStubbedThrow(string iopName, string methodName, out IOPort iop)
        {
            bool stubbed = IsIoPeripheralNodeStubbed(iopName, out iop);
            if (iop == null)
            {
                ThrowIODeviceNotFoundException(iopName, methodName);
            }
            return stubbed;
        }

        /// <summary>
        /// Global simulation, else the Stubbed flag of the IO node at the address; an address with
        /// no IO node counts as not stubbed.
        /// </summary>
        private bool IsIoNodeAddressStubbed(NodeAddress nodeAddress)
        {
            bool stubbed = ConfigController.Simulation;
            if (!stubbed)
            {
                var ion = ConfigController.IONodeParameters?.GetIONodeByAddress(nodeAddress);
                if (ion != null)
                {
                    stubbed = ion.Stubbed;
                }
            }
            return stubbed;
        }

        /// <summary>
        /// Global simulation, else the RF module's RFControlIsStubbed flag.
        /// </summary>
        private bool RFControlIsStubbed()
        {
            return ConfigController.Simulation || (ConfigController.GetRFModuleParameters()?.RFModule?.RFControlIsStubbed ?? false);
        }

        /// <summary>
        /// Adds the emergency-off event to a queue, so a wait on it ends when EMO fires.
        /// </summary>
        private void RegisterForEmoEvent(SpiMessageQueue queue)
        {
            _spi.RegisterForEvent(EmoEventFilter, ref queue);
        }

        /// <summary>
        /// An emergency-off event marks EMO active and throws.
        /// </summary>
        private void ThrowIfIsEMOEvent(string message, SubsystemCode subsystem)
        {
            if (message != null && Regex.IsMatch(message, EmoEventFilter))
            {
                EmoIsActive = true;
                throw new CoreException(ErrorCode.EMERGENCY_OFF_ERROR, subsystem, "Emergency off: " + message, ErrorSeverity.Error);
            }
        }

        #endregion

        #region Simulation

        private enum SimIOFluidisSubObject
        {
            Pump,
            Solenoid,
            LeakSensor,
            FloatSensor,
            PressureSensor,
        }

        private enum SimIOFluidicsProperty
        {
            CouplingFluidTemp,
            BoardTemp,
            VaccumPressure,
            CompressedAirPressure,
            PumpSpeed,
            State,
            Value,
        }

        // System board
        private const string SimPowerSwitch = "PowerSwitch";

        private SimIOData GetSimPowerStatus(int powerSwitchId)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.SystemBoard, SimPowerSwitch, powerSwitchId.ToString(), "State", PowerStatus.Off);
        }

        private SimIOData GetSimSystemBoardTemp()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.SystemBoard, "", "", "BoardTemp", 40.0);
        }

        private SimIOData GetSimEnclosureTemp()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.SystemBoard, "", "", "EnclosureTemp", 22.0);
        }

        private SimIOData GetSimBatteryVoltage()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.SystemBoard, "", "", "BatteryVoltage", Mirovex.Core.Interface.Data.SystemBoard.BATTERY_FULL_VOLTAGE);
        }

        private SimIOData GetSimEstopActuated()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.SystemBoard, "", "", "EstopActuated", false);
        }

        /// <summary>
        /// The simulated board readings, and every power switch simulated so far.
        /// </summary>
        public List<SimIOData> GetSystemBoardSimIOData()
        {
            List<SimIOData> lSimIOData = new List<SimIOData>();
            if (SystemBoardIsStubbed(out Mirovex.Core.Interface.Data.SystemBoard systemBoard))
            {
                lSimIOData.Add(GetSimSystemBoardTemp());
                lSimIOData.Add(GetSimEnclosureTemp());
                lSimIOData.Add(GetSimBatteryVoltage());
                lSimIOData.Add(GetSimEstopActuated());
                string type = SimIOData.SimIOObjectType.SystemBoard.ToString();
                lSimIOData.AddRange(_simulatedIOData.Values.Where(d => d.Path.Length == 4 && d.Path[0] == type && d.Path[1] == SimPowerSwitch));
            }
            return lSimIOData;
        }

        /// <summary>
        /// Raises the system board event that a real board would send for a changed estop,
        /// enclosure temperature or battery value.
        /// </summary>
        private void SystemBoardSimIOUpdated(SimIOData data)
        {
            Mirovex.Core.Interface.Data.SystemBoard systemBoard = ConfigController.SystemBoardParameters?.SystemBoard;
            NodeEventType nodeEventType = NodeEventType.NoEvent;
            if (systemBoard != null && data.Path.Length == 2)
            {
                switch (data.Path[1])
                {
                    case "EstopActuated":
                        nodeEventType = (bool)data.Value ? NodeEventType.EStopActuated : NodeEventType.EstopReset;
                        break;
                    case "EnclosureTemp":
                        double temp = Convert.ToDouble(data.Value);
                        if (temp <= systemBoard.EnclosureTempThreshold)
                            nodeEventType = NodeEventType.CaseTempNormal;
                        else if (temp <= systemBoard.EnclosureTempLimit)
                            nodeEventType = NodeEventType.CaseTempWarning;
                        else
                            nodeEventType = NodeEventType.CaseOverTemp;
                        break;
                    case "BatteryVoltage":
                        double volts = Convert.ToDouble(data.Value);
                        if (volts < Mirovex.Core.Interface.Data.SystemBoard.BATTERY_DISCONNECTED_VOLTS)
                            nodeEventType = NodeEventType.UPSBatteryDisconnected;
                        else if (volts < Mirovex.Core.Interface.Data.SystemBoard.BATTERY_FAILED_VOLTAGE)
                            nodeEventType = NodeEventType.UPSBatteryFailure;
                        else if (volts < Mirovex.Core.Interface.Data.SystemBoard.BATTERY_LOW_THRESHOLD)
                            nodeEventType = NodeEventType.UPSBatteryLow;
                        else
                            nodeEventType = NodeEventType.UPSBatteryCharged;
                        break;
                }
            }
            if (nodeEventType != NodeEventType.NoEvent)
            {
                _spi.DeliverEvent(systemBoard.Address.SpiDeviceId, SystemControllerBoardEvents.GenerateEventString(nodeEventType, 0), null);
            }
        }

        // IO ports and the Tahoe IO node
        private const string SimValue = "Value";
        private const string SimState = "State";
        private const string SimSwitchGroup = "SwitchGroup";
        private const string SimHighVoltageGrid = "HighVoltageGrid";

        /// <summary>
        /// A thermistor reads a double, other ports an int; both start at the port's
        /// StubbedInputValue.
        /// </summary>
        private SimIOData GetIOSimIO(IOPort iop)
        {
            object defaultValue = (iop.IOType == IOType.THERMISTOR_IN) ? (object)iop.StubbedInputValue : (int)iop.StubbedInputValue;
            return GetSimIOData(SimIOData.SimIOObjectType.IO, iop.NodeType.ToString(), iop.Name, SimValue, defaultValue);
        }

        private SimIOData GetSimulatedSwitchGroup(SwitchGroup switchGroup)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, SimSwitchGroup, switchGroup.Name, SimState, SwitchGroup.State.Closed);
        }

        private SimIOData GetSimulatedDIOState(DigitalSensor input)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, "DIO", input.Name, SimState, input.SimulatedState);
        }

        private SimIOData GetSimulatedAIOState(AnalogInput input)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, "AIO", input.Name, SimValue, 0.0);
        }

        private SimIOData GetSimulatedAnalogSensorState(AnalogSensor sensor)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, "AnalogSensor", sensor.Name, SimValue, 0.0);
        }

        private SimIOData GetSimulatedTemperatureSensorState(TemperatureSensor sensor)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, "TemperatureSensor", sensor.Name, SimValue, 22.0);
        }

        private SimIOData GetSimulatedHumiditySensorState(HumiditySensor sensor)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, "HumiditySensor", sensor.Name, SimValue, 0.0);
        }

        private SimIOData GetSimulatedFanSpeedRPM(TahoeIO tahoeIo, int fan)
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, "Fan", fan.ToString(), "SpeedRPM", tahoeIo.FanSpeedMinThresholdRPM);
        }

        private SimIOData GetSimulatedHighVoltageGridEnable()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, SimHighVoltageGrid, "", "Enable", false);
        }

        private SimIOData GetSimulatedHighVoltageGridOuput()
        {
            double kV = ConfigController.TahoeIOParameters?.TahoeIOController?.DefaultOutputVoltagekV ?? 0.0;
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, SimHighVoltageGrid, "", "OutputVoltage", kV);
        }

        private SimIOData GetSimulatedHighVoltageCurrentLimit()
        {
            double mA = ConfigController.TahoeIOParameters?.TahoeIOController?.DefaultCurrentLimitmA ?? 0.0;
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, SimHighVoltageGrid, "", "CurrentLimit", mA);
        }

        private SimIOData GetSimulatedDeIonizerState()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.IONode, "DeIonizer", "", SimState, false);
        }

        /// <summary>
        /// The stubbed IO ports, and the stubbed Tahoe IO node's switch groups, inputs, high
        /// voltage grid and deionizer.
        /// </summary>
        public List<SimIOData> GetIOSimIOData()
        {
            List<SimIOData> lSimIOData = new List<SimIOData>();
            foreach (IOPort port in ConfigController.IOParameters?.IOPorts ?? new List<IOPort>())
            {
                if (IsIoPeripheralNodeStubbed(port.Name, out IOPort iop) && iop != null)
                {
                    lSimIOData.Add(GetIOSimIO(iop));
                }
            }
            if (IsTahoeIOStubbed(out TahoeIO tahoeIo) && tahoeIo != null)
            {
                tahoeIo.SwitchGroups?.ForEach(sw => lSimIOData.Add(GetSimulatedSwitchGroup(sw)));
                tahoeIo.GetAllDigitalSensors().ForEach(input => lSimIOData.Add(GetSimulatedDIOState(input)));
                foreach (AnalogInput input in tahoeIo.GetAllAnalogSensors())
                {
                    switch (input)
                    {
                        case TemperatureSensor sensor:
                            lSimIOData.Add(GetSimulatedTemperatureSensorState(sensor));
                            break;
                        case HumiditySensor sensor:
                            lSimIOData.Add(GetSimulatedHumiditySensorState(sensor));
                            break;
                        case AnalogSensor sensor:
                            lSimIOData.Add(GetSimulatedAnalogSensorState(sensor));
                            break;
                        default:
                            lSimIOData.Add(GetSimulatedAIOState(input));
                            break;
                    }
                }
                lSimIOData.Add(GetSimulatedHighVoltageGridEnable());
                lSimIOData.Add(GetSimulatedHighVoltageGridOuput());
                lSimIOData.Add(GetSimulatedHighVoltageCurrentLimit());
                lSimIOData.Add(GetSimulatedDeIonizerState());
            }
            return lSimIOData;
        }

        /// <summary>
        /// A changed switch group state is sent as the Tahoe IO node's switch group event, which
        /// is what WaitForSwitchGroupState listens for.
        /// </summary>
        private void IONodeSimIOUpdated(SimIOData data)
        {
            TahoeIO tahoeIo = ConfigController.TahoeIOParameters?.TahoeIOController;
            if (tahoeIo != null && data.Path.Length == 4 && data.Path[1] == SimSwitchGroup && data.Path[3] == SimState)
            {
                SwitchGroup switchGroup = tahoeIo.GetSwitchGroup(data.Path[2]);
                string eventString = (switchGroup == null) ? null : TahoeIoNodeEvents.GetSwitchGroupEventString((SwitchGroup.State)data.Value, switchGroup.ID);
                if (eventString != null)
                {
                    NodeAddress address = tahoeIo.Address;
                    _spi.DeliverEvent(address.SpiDeviceId, string.Format("I {0} {1} {2}", address.CanBusIndex, address.NodeId, eventString), null);
                }
            }
        }

        // RF generator: amplifier and pulser on the IO processor
        private SimIOData GetSimAmpGain()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.RFGenerator, "", "", "AmpGain", AmplifierGain.Low);
        }

        private SimIOData GetSimPulserTempC()
        {
            return GetSimIOData(SimIOData.SimIOObjectType.RFGenerator, "", "", "PulserTemp", 40.0);
        }

        public List<SimIOData> GetRFSimIOData()
        {
            List<SimIOData> lSimIOData = new List<SimIOData>();
            if (RFControlIsStubbed())
            {
                lSimIOData.Add(GetSimAmpGain());
                lSimIOData.Add(GetSimPulserTempC());
            }
            return lSimIOData;
        }

        /// <summary>
        /// A changed pulser temperature raises the IO processor's pulser temperature event, against
        /// the RF module's MaxPulserTempC.
        /// </summary>
        private void RFSimIOUpdated(SimIOData data)
        {
            RFModule rfModule = ConfigController.GetRFModuleParameters()?.RFModule;
            if (rfModule != null && data.Path.Length == 2 && data.Path[1] == "PulserTemp")
            {
                NodeEventType nodeEventType = (Convert.ToDouble(data.Value) > rfModule.MaxPulserTempC) ? NodeEventType.PulserOverTemp : NodeEventType.PulserTempNormal;
                _spi.DeliverEvent(SpiDeviceId.ISO, IoProcessorEvents.GenerateEventString(nodeEventType), null);
            }
        }

        /// <summary>
        /// EEPROMs of stubbed nodes, kept as simulated IO data per node and EEPROM id. Bytes never
        /// written read as 0xFF, as in an erased EEPROM.
        /// </summary>
        private static class SimulatedEEPROM
        {
            private static SimIOData GetEEProm(InstrumentController controller, NodeAddress nodeAddress, int EEPROMId)
            {
                return controller.GetSimIOData(SimIOData.SimIOObjectType.IONode, nodeAddress.ToString(), "EEPROM" + EEPROMId, "Data", new byte[0]);
            }

            public static byte[] ReadEEProm(InstrumentController controller, NodeAddress nodeAddress, int EEPROMId, int offset, int length)
            {
                byte[] memory = (byte[])GetEEProm(controller, nodeAddress, EEPROMId).Value;
                byte[] data = Enumerable.Repeat((byte)0xFF, length).ToArray();
                if (offset < memory.Length)
                {
                    Array.Copy(memory, offset, data, 0, Math.Min(length, memory.Length - offset));
                }
                return data;
            }

            public static void WriteEEProm(InstrumentController controller, NodeAddress nodeAddress, int EEPROMId, int offset, int length, byte[] data)
            {
                SimIOData eeprom = GetEEProm(controller, nodeAddress, EEPROMId);
                byte[] memory = (byte[])eeprom.Value;
                if (memory.Length < offset + length)
                {
                    byte[] larger = Enumerable.Repeat((byte)0xFF, offset + length).ToArray();
                    memory.CopyTo(larger, 0);
                    memory = larger;
                }
                Array.Copy(data, 0, memory, offset, length);
                eeprom.Value = memory;
            }
        }

        #endregion
    }
}
