/*
 * Runs node maintenance, power switching and system board control for the instrument controller.
 * Almost every public method first asks whether the target device is stubbed, either because the
 * whole configuration is in simulation or because that device is marked stubbed. Stubbed devices
 * get fixed or simulated values. Real devices are driven either through a NodeLoader built on the
 * shared _spi link or by text commands starting with "sys" sent with SendReceiveLogSPICommand and
 * a 2000 ms timeout. ProgramSystemBoard ties the pieces together: it sends the temperature, event
 * and LED settings, programs each node's power port, and then marks the board as configured.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Mirovex.Core.Hardware;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using Parameters = Mirovex.Core.Interface.HardwareData.Parameters;
using System.Linq;
using System.Diagnostics;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using Mirovex.Core.Script;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Collections.Concurrent;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        /// <summary>
        /// Measures SPI throughput by running numThreads SpiPerformanceTestThread workers in
        /// parallel and adding up the message counts they return. For example, 4 workers returning
        /// 250 each over 2000 ms give 1000 messages and 2 ms per operation. With numThreads of 0
        /// the array is empty, WaitAll returns at once and the result is 0.
        /// </summary>
        public uint SpiPerformanceTest(bool useIoBoard, uint limit, uint numThreads, string data)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            Task<uint>[] tasks = new Task<uint>[numThreads];

            for (int i = 0; i < numThreads; i++)
            {
                // The loop variable is copied inside the loop body so that each lambda captures
                // its own index rather than a shared counter that may have moved on by the time
                // the task runs.
                int threadIndex = i;
                Task<uint> t = Task.Factory.StartNew(() => SpiPerformanceTestThread(useIoBoard, limit, threadIndex, data));
                tasks[i] = t;                
            }

            // Array covariance lets the Task<uint>[] be passed as Task[]; this is the same array,
            // not a copy.
            Task[] copy = tasks;
            // Blocks until every worker ends. If any worker throws, WaitAll rethrows the failures
            // wrapped in an AggregateException, and no count is returned or logged.
            Task.WaitAll(copy);

            uint countOfMessages = 0;

            foreach (Task<uint> thisTask in tasks)
            {
                if (thisTask != null)
                {
                    // Result does not block here, because WaitAll has already finished. The uint
                    // sum is unchecked by default, so it wraps around on overflow.
                    countOfMessages += thisTask.Result;
                }
            }

            sw.Stop();

            // The per-operation figure is computed in double, so a count of 0 gives a non-numeric
            // value instead of throwing.
            Logger.WriteTrace(EventIDs.Default, string.Format("Completed {0} in {1} Msec ({2} Msec/operation using {3} threads)", 
                countOfMessages, sw.ElapsedMilliseconds, sw.ElapsedMilliseconds / (double)countOfMessages, numThreads));

            return countOfMessages;
        }

        #region Implementation of ICmdCoreServer

        public bool SetSpiTracingOptions(int options)
        {
            _spi.SetTracingOptions(options);
            return true;
        }

        public bool DisplaySpiLog()
        {
            _spi.DisplayLog();
            return true;
        }

        public bool ClearSpiLog()
        {
            _spi.ClearLog();
            return true;
        }

        /// <summary>
        /// Decides whether calls for nodeAddress are answered locally or sent to hardware. Global
        /// simulation wins outright. Otherwise the per-device check is chosen by node type, and any
        /// node type not listed in the switch counts as real hardware.
        /// </summary>
        public bool isSpiDeviceStubbed(NodeAddress nodeAddress)
        {
            bool isStubbed = ConfigController.Simulation;

            // If we are not in an overall simulation, then check each device for whether it is stubbed or not
            if (!isStubbed)
            {
                switch (nodeAddress.NodeType)
                {
                    case NodeType.Axis:
                        Axis axis = ConfigController.GetAxisByAddress(nodeAddress);
                        // The axis is looked up by address, and AxisIsStubbed receives whatever
                        // that lookup returns.
                        isStubbed = AxisIsStubbed(axis);
                        break;
                    case NodeType.IO:
                        isStubbed = IsIoNodeAddressStubbed(nodeAddress);
                        break;
                    case NodeType.SystemBoard:
                        Mirovex.Core.Interface.Data.SystemBoard systemBoard;
                        // Only the out parameter of the system board and fluidics checks is
                        // discarded; the boolean result is what matters here.
                        isStubbed = SystemBoardIsStubbed(out systemBoard);
                        break;
                    case NodeType.FluidicsController:
                        Mirovex.Core.Interface.HardwareData.FluidicsController fluidicsController;
                        isStubbed = FluidicsControllerIsStubbed(out fluidicsController);
                        break;
                }
            }

            return isStubbed;
        }


        /// <summary>
        /// Returns the node's firmware version string. A stubbed node gets its node type followed
        /// by a fixed zero version, for example "Axis 0.00.000"; a real node gets the string that
        /// the NodeLoader query puts in the out parameter.
        /// </summary>
        public string GetNodeVersion(NodeAddress nodeAddress)
        {
            string version = null;

            if (isSpiDeviceStubbed(nodeAddress))
            {
                version = String.Format("{0} 0.00.000", nodeAddress.NodeType);
            }
            else
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                loader.GetVersion(out version);
            }

            return version;
        }

        /// <summary>
        /// Same stubbing split as GetNodeVersion, but it returns structured version data. A stubbed
        /// node gets a NodeVersionInfo constructed from its address alone.
        /// </summary>
        public NodeVersionInfo GetNodeVersionInfo(NodeAddress nodeAddress)
        {
            NodeVersionInfo nodeVersionInfo = null;

            if (isSpiDeviceStubbed(nodeAddress))
            {
                nodeVersionInfo = new NodeVersionInfo(nodeAddress);
            }
            else
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                loader.GetVersion(out nodeVersionInfo);
            }

            return nodeVersionInfo;
        }

        /// <summary>
        /// Wraps GetNodeVersionInfo so that any exception, including a failed stub lookup, becomes
        /// a null result. Callers must treat null as "version unknown".
        /// </summary>
        public NodeVersionInfo GetNodeVersionInfoNoThrow(NodeAddress nodeAddress)
        {
            NodeVersionInfo nodeVersionInfo = null;

            try
            {
                nodeVersionInfo = GetNodeVersionInfo(nodeAddress);
            }
            catch
            {
                // Suck up all exceptions
            }
            return nodeVersionInfo;
        }

        /// <summary>
        /// Loads the node image through NodeLoader. A stubbed node reports success without any SPI
        /// traffic, and the same pattern holds for the erase, verify and reset methods that follow.
        /// </summary>
        public bool LoadNode(NodeAddress nodeAddress)
        {
            bool status = true;

            if (!isSpiDeviceStubbed(nodeAddress))
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                status = loader.LoadNode();
            }

            return status;
        }

        public bool EraseAppImage(NodeAddress nodeAddress)
        {
            bool status = true;

            if (!isSpiDeviceStubbed(nodeAddress))
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                status = loader.EraseAppImage();
            }

            return status;
        }

        /// <summary>
        /// The silent flag is passed on to VerifyImage.
        /// </summary>
        public bool VerifyNodeImage(NodeAddress nodeAddress, bool silent)
        {
            bool status = true;

            if (!isSpiDeviceStubbed(nodeAddress))
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                status = loader.VerifyImage(silent);
            }

            return status;
        }

        /// <summary>
        /// The silent flag is not passed on here; Reset is called without it.
        /// </summary>
        public bool ResetNode(NodeAddress nodeAddress, bool silent)
        {
            bool status = true;

            if (!isSpiDeviceStubbed(nodeAddress))
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                status = loader.Reset();
            }

            return status;
        }

        /// <summary>
        /// Scans the bus for nodes. Simulation returns an empty list and a failed scan returns
        /// null, so callers can tell "nothing found" apart from "scan failed". Only global
        /// simulation is checked here, not per-device stubbing.
        /// </summary>
        public List<NodeVersionInfo> DiscoverNodes(int timeoutMsec)
        {
            List<NodeVersionInfo> nodeVersionInfos;
            bool status = true;

            if (ConfigController.Simulation)
            {
                nodeVersionInfos = new List<NodeVersionInfo>();
            }
            else
            {
                NodeLoader loader = new NodeLoader(_spi);
                status = loader.DiscoverNodes(out nodeVersionInfos, timeoutMsec);
                // Discards any partial list the loader produced, so a failure is signalled only by
                // null.
                if (!status)
                    nodeVersionInfos = null;
            }

            return nodeVersionInfos;
        }

        /// <summary>
        /// Reads length bytes starting at offset from the given EEPROM of the node. Stubbed nodes
        /// read from SimulatedEEPROM, which receives this controller. Real nodes return whatever
        /// array the loader places in data, which starts as null.
        /// </summary>
        public byte[] ReadEEProm(NodeAddress nodeAddress, int EEPROMId, int offset, int length)
        {
            byte[] data = null;
            if (isSpiDeviceStubbed(nodeAddress))
            {
                data = SimulatedEEPROM.ReadEEProm(this, nodeAddress, EEPROMId, offset, length);
            }
            else
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                loader.ReadEEProm(EEPROMId, offset, length, out data);
            }

            return data;
        }

        /// <summary>
        /// Writes data to the node's EEPROM. On the simulated path the result is always true,
        /// because the return of SimulatedEEPROM.WriteEEProm is not used.
        /// </summary>
        public bool WriteEEProm(NodeAddress nodeAddress, int EEPROMId, int offset, int length, byte[] data)
        {
            bool status = true;
            if (isSpiDeviceStubbed(nodeAddress))
            {
                SimulatedEEPROM.WriteEEProm(this, nodeAddress, EEPROMId, offset, length, data);
            }
            else
            {
                NodeLoader loader = new NodeLoader(_spi, nodeAddress);
                status = loader.WriteEEProm(EEPROMId, offset, length, data);
            }

            return status;
        }

        /// <summary>
        /// This is a static flag, so it is shared by all controller instances. It is written only
        /// by GetIsEstopActuated, which keeps the last value it read.
        /// </summary>
        public static bool EmoIsActive { get; set; }

        #endregion


        #region Some Supporting Private Methods

        /// <summary>
        /// The out parameter always receives the configured system board, even under simulation, so
        /// callers can read its settings either way. The board counts as stubbed when global
        /// simulation is on or when the board itself is marked Stubbed. A missing board outside
        /// simulation counts as real hardware.
        /// </summary>
        public bool SystemBoardIsStubbed(out Mirovex.Core.Interface.Data.SystemBoard systemBoard)
        {
            systemBoard = null;
            bool status = ConfigController.Simulation;
            systemBoard = ConfigController.SystemBoardParameters.SystemBoard;
            if (!status)
            {
                if (systemBoard != null)
                    status = systemBoard.Stubbed;
            }

            return status;
        }
        #endregion

        #region Power switches

        /// <summary>
        /// Maps a configured axis or IO port name to its power switch number. It returns -1 for
        /// other node types or an unknown name; a configured PowerSwitchId of -1 comes back the
        /// same way.
        /// </summary>
        public int GetPowerSwitchID(NodeType nodeType, string name)
        {
            int powerSwitchId = -1;

            switch (nodeType)
            {
                case NodeType.Axis:
                    Axis axis = ConfigController.GetAxis(name);

                    if (axis != null)
                        powerSwitchId = axis.PowerSwitchId;
                    break;
                case NodeType.IO:
                    IOPort ioPort = ConfigController.GetIOPort(name);

                    if (ioPort != null)
                        powerSwitchId = ioPort.PowerSwitchId;
                    break;
            }
            return powerSwitchId;
        }

        /// <summary>
        /// Power switch IDs are 1-based in configuration, but the board command is 0-based, so
        /// switch 3 sends "sys n2". A stubbed board only updates the simulated power status for
        /// that switch and always reports success.
        /// </summary>
        public bool EnablePowerSwitch(int powerSwitchId)
        {
            bool status;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
                GetSimPowerStatus(powerSwitchId).Value = PowerStatus.On;
            }
            else
            {
                // The power switch ID shifted to the board's 0-based numbering, as described
                // above.
                string cmd = string.Format("sys n{0}", powerSwitchId - 1);
                string response;
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }
            return status;
        }

        /// <summary>
        /// Returns false, with no command sent, when the name does not resolve to a switch.
        /// </summary>
        public bool EnablePowerSwitchByName(NodeType nodeType, string name)
        {
            bool status = false;
            int id = GetPowerSwitchID(nodeType, name);
            if (id != -1)
            {
                status = EnablePowerSwitch(id);
            }

            return status;
        }

        /// <summary>
        /// This is the mirror of EnablePowerSwitch: switch 3 sends "sys f2", and the simulated
        /// state is set to Off.
        /// </summary>
        public bool DisablePowerSwitch(int powerSwitchId)
        {
            bool status;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
                GetSimPowerStatus(powerSwitchId).Value = PowerStatus.Off;
            }
            else
            {
                string cmd = string.Format("sys f{0}", powerSwitchId - 1);
                string response;
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }
            return status;
        }

        /// <summary>
        /// Returns false, with no command sent, when the name does not resolve to a switch.
        /// </summary>
        public bool DisablePowerSwitchByName(NodeType nodeType, string name)
        {
            bool status = false;
            int id = GetPowerSwitchID(nodeType, name);
            if (id != -1)
            {
                status = DisablePowerSwitch(id);
            }

            return status;
        }

        /// <summary>
        /// Maps which node sits behind each of power switches 1 to 12. All of them are powered down
        /// first, and then they are powered up one at a time while waiting for the node's hail
        /// message. Each parsed hail is recorded with its 1-based switch number. A stubbed board
        /// returns an empty list.
        /// </summary>
        public List<ProbePowerResults> ProbeNodes()
        {
            List<ProbePowerResults> results = new List<ProbePowerResults>();
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (!SystemBoardIsStubbed(out systemBoard))
            {
                SpiMessageQueue spiMessageQueue = null;
                NodeLoader loader = new NodeLoader(_spi);
                try
                {
                    // Turn off and on power to system board so that nodes send a Hail event
                    for (int i = 1; i <= 12; ++i)
                    {
                        DisablePowerSwitch(i);
                    }
                    // Short pause after all switches are turned off, before power is restored one
                    // switch at a time.
                    System.Threading.Thread.Sleep(100);

                    for (int i = 1; i <= 12; ++i)
                    {
                        // The queue is registered before the switch is powered, so a hail sent
                        // right after power-up cannot arrive before anyone is listening.
                        spiMessageQueue = _spi.RegisterForEvent(".+" + "\x01" + "08" + ".+");
                        EnablePowerSwitch(i);
                        // Waits up to 100 ms. A switch with no node answering yields null and
                        // simply contributes no result.
                        SpiMessage spiMessage = _spi.WaitForMessage(spiMessageQueue, 100, "Hail Event", false);
                        if (spiMessage != null)
                        {
                            NodeVersionInfo nodeVersionInfo;
                            if (loader.ParseHailEvent(spiMessage, out nodeVersionInfo))
                            {
                                results.Add(new ProbePowerResults(i, nodeVersionInfo));
                            }
                            // A longer settle time follows only when a node answered, before the
                            // next switch is powered.
                            System.Threading.Thread.Sleep(500);
                        }
                        _spi.DeregisterForEvent(spiMessageQueue);
                        // The queue is nulled after deregistering so that the finally block does
                        // not deregister the same queue a second time. If an exception escapes
                        // mid-iteration, the finally block still releases the queue left open.
                        spiMessageQueue = null;
                    }
                }
                finally
                {
                    _spi.DeregisterForEvent(spiMessageQueue);
                }
            }
            return results;
        }

        #endregion

        #region System Board

        /// <summary>
        /// Programs switch powerSwitchId, converted to 0-based, to react to a power failure with a
        /// "sys PEF" command. A stubbed board reports success.
        /// </summary>
        public bool TurnOffOnPowerFail(int powerSwitchId)
        {
            bool status;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                string cmd = string.Format("sys PEF{0}", powerSwitchId - 1);
                string response;
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }
            return status;
        }

        /// <summary>
        /// Same as TurnOffOnPowerFail, but for the emergency-stop reaction, using a "sys PES"
        /// command.
        /// </summary>
        public bool TurnOffOnEMO(int powerSwitchId)
        {
            bool status;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                string cmd = string.Format("sys PES{0}", powerSwitchId - 1);
                string response;
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }
            return status;
        }

        /// <summary>
        /// Reprograms axis parameters and then IO nodes, with the auto-upgrade flag passed as false
        /// to both. The adjusted counters start at zero and are shared through ref between the two
        /// steps. IO nodes are programmed only if the axis step succeeds, and the returned status
        /// comes from the axis step alone.
        /// </summary>
        public bool ReprogramNodes(bool checkForAutoUpgrade, bool systemBoardReset)
        {
            int adjustedAxisCount = 0;
            int adjustedIoCount = 0;

            System.Threading.Thread.Sleep(100);

            bool status = ProgramAxesParameters(false, ref adjustedAxisCount, ref adjustedIoCount);
            if (status)
            {
                ProgramIoNodes(false, ref adjustedAxisCount, ref adjustedIoCount);
            }
            return status;
        }

        // If power control is available for node, program it.

        private void ProgramPowerPort(Parameters parameters)
        {
            // A PowerSwitchId of -1 means the node has no controllable power port, so nothing is
            // sent.
            if (parameters.PowerSwitchId != -1) 
            {
                if (parameters.TurnOffOnPowerFail)
                {
                    if (!TurnOffOnPowerFail(parameters.PowerSwitchId))
                    {
                        // A failed send aborts with a CoreException naming the port and node.
                        // Because of this, ProgramSystemBoard stops programming at the first port
                        // that fails.
                        throw new CoreException(ErrorCode.InstrumentPowerFailControlIODevice,
                                                SubsystemCode.InstrumentController,
                                                String.Format("Cannot set 'TurnOffOnPowerFail' for port: {0}, node {1}",
                                                              parameters.PowerSwitchId, parameters.Name), EventIDs.Critical);
                    }
                }
                if (parameters.TurnOffOnEMO)
                {
                    if (!TurnOffOnEMO(parameters.PowerSwitchId))
                    {
                        throw new CoreException(ErrorCode.InstrumentSpi,
                                                SubsystemCode.InstrumentController,
                                                String.Format("Cannot set 'TurnOffOnEmo' for port: {0}, node {1}",
                                                              parameters.PowerSwitchId, parameters.Name), EventIDs.Critical);
                    }
                }
            }
        }

        // Programs the power switch on the system board and if this system board device has a more recent 
        // image than what is in the system board, updates the node.

        public bool ProgramSystemBoard(bool checkForUpgrade)
        {
            bool status = true;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;

            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                try
                {
                    // An upgrade runs only when the caller asks for one and the board
                    // configuration also allows auto-loading.
                    bool doUpgrade = checkForUpgrade && systemBoard.AutoLoad;

                    NodeLoader loader = new NodeLoader(_spi);

                    if (doUpgrade)
                        status = UpgradeMasterNodes();

                    // These helpers check stubbing again on their own; on this path they always
                    // reach hardware.
                    SetEncloserTempThresholdWarning(systemBoard.EnclosureTempThreshold);
                    SetEnclosureFailureTempLimit(systemBoard.EnclosureTempLimit);

                    string response;

                    // Set the temperature warnings/errors
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys ETw{0}", systemBoard.WarningEventIntervalSeconds), out response, 2000);
                    // Each send overwrites status, so the value returned reflects the last command
                    // sent in this block.
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys ETe{0}", systemBoard.ErrorEventIntervalSeconds), out response, 2000);

                    // Set when we want node power LEDs turn on
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPK{0}", (int)systemBoard.NodePowerOkEventCondition), out response, 2000);
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPD{0}", (int)systemBoard.NodePowerDicsconnectedEventCondition), out response, 2000);
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPO{0}", (int)systemBoard.NodePowerErrorEventCondition), out response, 2000);

                    // When do we want case temperature LEDs turn on
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPT0{0}", (int)systemBoard.CaseTempOkEventCondition), out response, 2000);
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPT1{0}", (int)systemBoard.CaseTempWarningEventCondition), out response, 2000);
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPT2{0}", (int)systemBoard.CaseTempErrorEventCondition), out response, 2000);

                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPF0{0}", (int)systemBoard.FanOkEventCondition), out response, 2000);
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPF1{0}", (int)systemBoard.FanErrorEventCondition), out response, 2000);
                    status = _spi.SendReceiveLogSPICommand(String.Format("sys EPF2{0}", (int)systemBoard.FanErrorEventCondition), out response, 2000);

                    // Axes and IO ports share the Parameters base that ProgramPowerPort reads.
                    if (ConfigController.AxisParameters.Axes != null)
                    {
                        foreach (Axis axis in ConfigController.AxisParameters.Axes)
                        {
                            ProgramPowerPort(axis);
                        }
                    }

                    if (ConfigController.IOParameters.IOPorts != null)
                    {
                        // Several IO port entries can share one node ID. The distinct IDs are
                        // taken so that each node's power port is programmed once, using the first
                        // entry found with that ID. For example, IDs 4, 4 and 7 program two ports:
                        // the first entry with ID 4, then the entry with ID 7.
                        IEnumerable<int> nodeIds = ConfigController.IOParameters.IOPorts.Select(IOPort => IOPort.ID).Distinct();
                        foreach (int nodeID in nodeIds)
                        {
                            IOPort ioPort = ConfigController.IOParameters.IOPorts.Find(x => x.ID == nodeID);
                            if (ioPort != null)
                            {
                                ProgramPowerPort(ioPort);
                            }
                        }
                    }

                    // Marking the board configured happens only after every setting and port above
                    // succeeded, because any throw skips this line.
                    SetNodeConfigured(systemBoard.Address);
                }
                catch (Exception ex)
                {
                    // Any failure, including the CoreExceptions from ProgramPowerPort, is wrapped
                    // in an Alert, logged as an error and rethrown as the Alert's core exception.
                    Alert alert = new Alert("Program System Controller: ", ex );
                    Logger.WriteError(EventIDs.Error, alert.Message);
                    throw alert.GetCoreException();
                }
            }
            return status;
        }

        /// <summary>
        /// Sends "sys PF" followed by the given seconds value. A stubbed board reports success.
        /// </summary>
        public bool PowerSystemOff(int seconds)
        {
            bool status;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                string cmd = string.Format("sys PF{0}", seconds);
                string response;
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }
            return status;
        }

        /// <summary>
        /// Sets the enclosure temperature warning threshold with "sys Tw"; the value is sent as
        /// given. A stubbed board reports success.
        /// </summary>
        public bool SetEncloserTempThresholdWarning(int tempThreshold)
        {
            bool status;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                string cmd = string.Format("sys Tw{0}", tempThreshold);
                string response;
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }
            return status;
        }

        /// <summary>
        /// Sets the enclosure failure temperature limit with "sys Tf"; a stubbed board reports
        /// success.
        /// </summary>
        public bool SetEnclosureFailureTempLimit(int tempFailureLimit)
        {
            bool status;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                string cmd = string.Format("sys Tf{0}", tempFailureLimit);
                string response;
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }
            return status;
        }

        /// <summary>
        /// Programs one LED color channel, where encodedColor is the channel letter. Off sends "f",
        /// On sends "o", Fade sends "b" plus the cycle time and Hue sends "r" plus the cycle time;
        /// for example, R with Fade and 500 ms sends "sys LRb500". Every mode except Off then sets
        /// the channel's maximum brightness with a "sys M" command, and only if the first send
        /// succeeded.
        /// </summary>
        private bool SetPowerLedConfig(char encodedColor, PowerLedColorConfig config)
        {
            string cmd = String.Empty;
            switch (config.Mode)
            {
                case PowerLedColorConfig.PowerLedColorMode.Off:
                    cmd = String.Format("sys L{0}f", encodedColor);
                    break;
                case PowerLedColorConfig.PowerLedColorMode.On:
                    cmd = String.Format("sys L{0}o", encodedColor);
                    break;
                case PowerLedColorConfig.PowerLedColorMode.Fade:
                    cmd = String.Format("sys L{0}b{1}", encodedColor, config.CycleTimeMs);
                    break;
                case PowerLedColorConfig.PowerLedColorMode.Hue:
                    cmd = String.Format("sys L{0}r{1}", encodedColor, config.CycleTimeMs);
                    break;
            }

            string response;
            bool status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            if (status && (config.Mode != PowerLedColorConfig.PowerLedColorMode.Off))
            {
                cmd = String.Format("sys M{0}{1}", encodedColor, config.MaxPercent);
                status = _spi.SendReceiveLogSPICommand(cmd, out response, 2000);
            }

            return status;
        }

        /// <summary>
        /// Applies a scene's red, green and blue settings in that order, stopping at the first
        /// channel that fails. A stubbed board reports success without sending anything.
        /// </summary>
        private bool SetPowerLedScene(PowerLedScene scene)
        {
            bool status = false;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                status = SetPowerLedConfig('R', scene.config.Red);
                if (status)
                {
                    status = SetPowerLedConfig('G', scene.config.Green);
                }
                if (status)
                {
                    status = SetPowerLedConfig('B', scene.config.Blue);
                }
            }
            return status;
        }

        /// <summary>
        /// Looks up a named scene in the board configuration and applies it. powerStateName is
        /// updated before the lookup, so it holds the requested name even when the name is unknown
        /// and the method throws.
        /// </summary>
        public bool SetPowerLedScene(string sceneName)
        {
            bool status = false;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard = ConfigController.SystemBoardParameters.SystemBoard;
            powerStateName = sceneName;
            PowerLedScene scene = systemBoard.PowerLedScenes.Find(x => x.Name == sceneName);
            if (scene == null)
            {
                throw new CoreException(ErrorCode.InvalidParameter, SubsystemCode.InstrumentController, String.Format("Power state '{0}' cannot be found", sceneName));
            }
            status = SetPowerLedScene(scene);
            return status;
        }

        public bool SetPowerLedSceneFromXml(string sceneAsXml)
        {
            bool status = false;
            // The scene is deserialized from the XML text and is not looked up in configuration,
            // so it can hold any channel settings.
            PowerLedScene scene = sceneAsXml.FromXMLString<PowerLedScene>();
            status = SetPowerLedScene(scene);
            return status;
        }

        /// <summary>
        /// Reads the system board temperature in degrees C. The stubbed path returns the simulated
        /// value. On real hardware, a failed send throws an InstrumentSpi error, and a reply that
        /// does not parse as a number throws an InstrumentPcPowerControl error.
        /// </summary>
        public double GetSystemBoardTemp()
        {
            double tempC = 0.0;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                tempC = (double)GetSimSystemBoardTemp().Value;
            }
            else
            {
                string response;
                if (_spi.SendReceiveLogSPICommand("sys ?Tb", out response, 2000))
                {
                    if (parseDoubleCommandResponse(response, out tempC) != CommandResponse.Data)
                    {
                        throw new CoreException(ErrorCode.InstrumentPcPowerControl, SubsystemCode.InstrumentController,
                            String.Format("GetSystemBoardTemp commmand returned unexpected response {0}", response), EventIDs.Critical);
                    }
                }
                else
                {
                    throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                        "Failed to send GetSystemBoardTemp commmand", EventIDs.Critical);
                }
            }
            return tempC;
        }

        /// <summary>
        /// Same pattern as GetSystemBoardTemp, but reads the enclosure temperature with "sys ?Te".
        /// </summary>
        public double GetEnclosureTemp()
        {
            double tempC = 0.0;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                tempC = (double)GetSimEnclosureTemp().Value;
            }
            else
            {
                string response;
                if (_spi.SendReceiveLogSPICommand("sys ?Te", out response, 2000))
                {
                    if (parseDoubleCommandResponse(response, out tempC) != CommandResponse.Data)
                    {
                        throw new CoreException(ErrorCode.InstrumentPcPowerControl, SubsystemCode.InstrumentController,
                            String.Format("GetEnclosureTemp commmand returned unexpected response {0}", response), EventIDs.Critical);
                    }
                }
                else
                {
                    throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                        "Failed to send GetEnclosureTemp commmand", EventIDs.Critical);
                }
            }
            return tempC;
        }

        /// <summary>
        /// Same pattern as GetSystemBoardTemp, but reads the battery voltage with "sys ?Bv".
        /// </summary>
        public double GetBatteryVoltage()
        {
            double voltage = 0.0;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                voltage = (double)GetSimBatteryVoltage().Value;
            }
            else
            {
                string response;
                if (_spi.SendReceiveLogSPICommand("sys ?Bv", out response, 2000))
                {
                    if (parseDoubleCommandResponse(response, out voltage) != CommandResponse.Data)
                    {
                        throw new CoreException(ErrorCode.InstrumentPcPowerControl, SubsystemCode.InstrumentController,
                            String.Format("GetBatteryVoltage commmand returned unexpected response {0}", response), EventIDs.Critical);
                    }
                }
                else
                {
                    throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                        "Failed to send GetBatteryVoltage commmand", EventIDs.Critical);
                }
            }
            return voltage;
        }

        // Returns whether the PC power is on or not

        public bool GetPcPowerOn()
        {
            // The stubbed board always reports the PC as powered.
            bool status = false;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                status = true;
            }
            else
            {
                string response;
                if (_spi.SendReceiveLogSPICommand("sys ?PC", out response, 2000))
                {
                    int onOff;
                    if (parseIntegerCommandResponse(response, out onOff) == CommandResponse.Data)
                    {
                        // Only a reply of 1 counts as on; any other integer counts as off.
                        status = (onOff == 1);
                    }
                    else
                    {
                        throw new CoreException(ErrorCode.InstrumentPcPowerControl, SubsystemCode.InstrumentController,
                            String.Format("GetBatteryVoltage commmand returned unexpected response {0}", response), EventIDs.Critical);
                    }
                }
                else
                {
                    throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                        "Failed to send GetBatteryVoltage commmand", EventIDs.Critical);
                }
            }
            return status;
        }

        // Returns the "Emo" state of the system. Emo indicates "Emergency Operational Stop"

        public bool GetIsEstopActuated()
        {
            bool emoActive = false;
            Mirovex.Core.Interface.Data.SystemBoard systemBoard;
            if (SystemBoardIsStubbed(out systemBoard))
            {
                // In simulation, a configured ESTOP digital input takes priority, with an input
                // state of 1 meaning actuated. Without that input, the simulated EMO state is
                // used.
                IOPort ioPort = ConfigController.GetIOPort(IONode.DigitalInputNames.ESTOP.ToString());
                if (ioPort != null)
                {
                    // if ESTOP IO is configured, then use that
                    emoActive = (GetDigitalInState(IONode.DigitalInputNames.ESTOP.ToString()) == 1);
                }
                else
                {
                    // ESTOP is not configured, just go get the simulated EMO state
                    emoActive = (bool)GetSimEstopActuated().Value;
                }
            }
            else
            {
                string cmd = "sys ?E";
                string response;
                if (_spi.SendReceiveLogSPICommand(cmd, out response, 2000))
                {
                    int activeState;
                    // The integer parse here receives an extra argument of 1, which the other
                    // integer queries in this file do not pass.
                    if (parseIntegerCommandResponse(response, out activeState, 1) == CommandResponse.Data)
                    {
                        emoActive = (activeState == 1);
                    }
                    else
                    {
                        throw new CoreException(ErrorCode.InstrumentPcPowerControl, SubsystemCode.InstrumentController,
                            String.Format("GetIsEstopActuated commmand returned unexpected response {0}", response), EventIDs.Critical);
                    }
                }
                else
                {
                    throw new CoreException(ErrorCode.InstrumentSpi, SubsystemCode.InstrumentController,
                        "Failed to send GetIsEstopActuated commmand", EventIDs.Critical);
                }
            }
            // The shared static flag is updated only when a state was read; every error path above
            // throws before reaching this line.
            EmoIsActive = emoActive;
            return emoActive;
        }

        #endregion
    }
}
