/*
 * Waits for, queries, stops and configures stepper axes over CAN. It sends short text commands to
 * the controller board and, for waits, listens on a registered SPI message queue for "M <bus>
 * <node> cc" completion events. The wait methods share one pattern: register an event queue (plus
 * EMO events) before asking the board for motion status, wait on the queue only if the reply says
 * the axis is still pending, and deregister in a finally block. A timed-out wait goes through
 * MotionCompletionFailure, which resets a board node and then throws. WriteAxisParametersToBoard
 * pushes an axis's configuration as a fixed command sequence, using ConvertPositionToSteps for
 * millimetre-to-microstep conversions, while simulation mode and stubbed axes short-circuit most
 * methods with a short sleep and a default result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Mirovex.Core.Daq;
using Mirovex.Core.Hardware;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using static Mirovex.Core.Instrument.ConfigController;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        /// <summary>
        /// Blocks until every axis named in axesOfInterest has reported completion, then checks
        /// encoder positions for axes whose completion arrived during the wait. The ~A reply gives
        /// one bit word per CAN bus, indexed by CanBusIndex, with one bit per node ID. Only the
        /// bits for requested axes are kept, and each completion event clears one bit until both
        /// words are zero. ret never changes, so any return is true; failures surface as exceptions
        /// passed through ThrowMotionException.
        /// </summary>
        public bool MotionWaitForGivenAxes(List<string> axesOfInterest, int msTimeout = 0)
        {
            bool ret = true;
            // bit is declared outside the loop so its last parsed value can still be logged when a
            // non-motion message arrives.
            int bit = 0;
            SpiMessageQueue msgList = null;

            // In simulation the method returns before any queue is registered, so the finally
            // block below never runs for it.
            if (ConfigController.Simulation)
            {
                Thread.Sleep(100);
                return ret;
            }

            try
            {
                // A zero or negative timeout means use DEFAULT_MOTIONWAIT_TIMEOUT_MS; msTimeout
                // limits each single message wait, not the whole method.
                if (Double.IsNaN(msTimeout) || msTimeout <= 0)
                {
                    msTimeout = DEFAULT_MOTIONWAIT_TIMEOUT_MS;
                }

                string tempResponse = string.Empty;

                // The filter takes completion events for every bus and node, so events for axes
                // outside axesOfInterest also land in the queue; the mask logic below decides
                // which ones count.
                string filter = "M .+ cc";
                // Registering before the ~A query means a completion event raised after the mask
                // is read is already queued and cannot be missed.
                msgList = _spi.RegisterForEvent(filter);
                // EMO events share this queue so the wait loop can see them and turn them into
                // exceptions through ThrowIfIsEMOEvent.
                RegisterForEmoEvent(msgList);

                CommandResponse cmdStatus = CommandResponse.Invalid;
                // Counts attempts made so far, 1 after the first pass; it is used only in log
                // text.
                int remainingTries = 0;

                // A Stopwatch instance is used instead of a remaining timeout duration because reporting the error
                // below while a request is in flight is not practical, at least, with some of the current code
                // in the call-chain.
                var requestTimer = new Stopwatch();
                requestTimer.Start();

                // Each ~A attempt waits up to 500 ms, and a new attempt starts only while less
                // than 2500 ms have passed since requestTimer started. A non-success reply without
                // an exception also loops.
                int maxRetryTimeMilliseconds = 2500;
                do
                {
                    remainingTries++;
                    try
                    {
                        cmdStatus = SendReceiveNonTclCommand("~A", out tempResponse, 500);
                    }
                    catch (Exception ex)
                    {
                        // An exception is logged as a warning and retried while time remains; once
                        // the 2500 ms budget is spent it is logged as an error and rethrown to the
                        // outer catch.
                        if (requestTimer.ElapsedMilliseconds >= maxRetryTimeMilliseconds)
                        {
                            // Give up; the time limit set for reporting this motion completion wait error has expired.
                            // Any existing MotionGoneWild implementation will find the error and trigger an EMO sequence.
                            CoreLogger.WriteToLog(
                                LogLevel.Error,
                                EventIDs.MOTION_EVENT_LOG,
                                $"Error retrieving motion complete mask: {ex.Message}" +
                                $", attempt # {remainingTries}. Max retry time has expired.");
                            throw;
                        }
                        else
                        {
                            CoreLogger.WriteToLog(
                                LogLevel.Warn,
                                EventIDs.MOTION_EVENT_LOG,
                                $"Error retrieving motion complete mask: {ex.Message}" +
                                $", attempt # {remainingTries}. Operation will be retried.");
                        }
                    }
                }
                while (cmdStatus != CommandResponse.Success && requestTimer.ElapsedMilliseconds < maxRetryTimeMilliseconds);

                // Reached when time ran out on non-success replies that raised no exception;
                // tempResponse holds the last reply for the message.
                if (cmdStatus != CommandResponse.Success)
                {
                    throw new CoreException(ErrorCode.CDC_CAN_COMMUNICATION_ERROR, SubsystemCode.CDC, "Error retrieving motion complete mask: " + tempResponse, EventIDs.MOTION_EVENT_LOG);
                }

                // A success on attempt 2 or later is logged as a recovery, so intermittent link
                // problems stay visible in the log.
                if (remainingTries > 1)
                {
                    CoreLogger.WriteToLog(
                        LogLevel.Warn,
                        EventIDs.MOTION_EVENT_LOG,
                        $"Retrieving motion complete mask recovered after {remainingTries} tries.");
                }

                // Index 0 and 1 are the two CAN buses, the same indices as CanBusIndex used below.
                int[] masks = new int[2];
                // A reply that cannot be parsed into both words throws CDC_CMDEXEC_ERROR, distinct
                // from the communication error raised above.
                if (parseTwoIntegerCommandResponse(tempResponse, out masks[0], out masks[1], 1) != CommandResponse.Success)
                {
                    throw new CoreException(ErrorCode.CDC_CMDEXEC_ERROR, SubsystemCode.CDC, "Error parsing motion completion mask: " + tempResponse, EventIDs.MOTION_EVENT_LOG);
                }

                // Setup take off bit masks from command response
                int[] notCompletedMask = new int[2];
                // GetAddressByName maps each axis name to its bus and node, and each axis sets bit
                // NodeId in the word for its bus. Example: axes at bus 0 node 3 and bus 1 node 5
                // give notCompletedMask {8, 32}.
                foreach (string axisName in axesOfInterest)
                {
                    NodeAddress addr = ConfigController.AxisParameters.GetAddressByName(axisName);
                    notCompletedMask[addr.CanBusIndex] |= 1 << addr.NodeId;  // If motion complete, corresponding masks should be the same as notCompletedMask
                }

                List<int[]> completedEvents = new List<int[]>();
                // After the AND a bit stays set only if the axis was requested and the board's
                // reply had that bit set. Example: reply {0x0C, 0x20} with notCompletedMask {8,
                // 32} leaves {8, 32}; "M 0 3 cc" then clears 8, and the loop ends once "M 1 5 cc"
                // clears 32. Axes whose bits are already clear here are never added to
                // completedEvents.
                masks[0] &= notCompletedMask[0];
                masks[1] &= notCompletedMask[1];
                // Each pass consumes one queued message, and the loop runs until neither bus word
                // has an awaited bit left.
                while (masks[0] > 0 || masks[1] > 0)
                {
                    // msTimeout applies to each message separately, so the total wait can exceed
                    // it when several axes finish one after another.
                    SpiMessage msg = _spi.WaitForMessage(msgList, msTimeout, filter, true);

                    // MotionCompletionFailure always throws, so a null msg never reaches the
                    // parsing below.
                    if (msg == null)
                    {
                        MotionCompletionFailure($"Timeout waiting for given axes to complete - CAN1: {masks[0]} CAN2: {masks[1]}");
                    }

                    // The bus index and node bit are both read from the event text; canIdx < 2
                    // keeps the index inside the two-element masks array. Events for nodes whose
                    // bit is already clear are still recorded but leave the masks unchanged.
                    if (ParseIntegerEventMessage(msg.message, "M {0} {1} cc", 1, out int canIdx) && ParseIntegerEventMessage(msg.message, "M {0} {1} cc", 2, out bit) && canIdx < 2)
                    {
                        completedEvents.Add(new int[] { canIdx, bit });
                        masks[canIdx] &= ~(1 << bit);
                        continue;
                    }
                    // A message that is not a completion event is checked for EMO; if it is not
                    // one either, it is logged and ignored while the wait continues.
                    ThrowIfIsEMOEvent(msg.message, SubsystemCode.CDC);
                    Logger.WriteErrorNonBlocking(EventIDs.MOTION_EVENT_LOG, string.Empty, string.Empty, bit.ToString(), "Not a motion event!");
                }

                // Only axes whose completion arrived during the wait are checked here. Stubbed
                // addresses are skipped, and positions are validated only for axes with an
                // encoder.
                foreach (int[] idAndBit in completedEvents)
                {
                    if (AxisIsStubbedByCanAddress(idAndBit[0], idAndBit[1], out Axis axis))
                    {
                        continue;
                    }
                    if (HasEncoder(axis))
                    {
                        ValidateAxisPosition(axis);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from the try block, including the CoreExceptions thrown above,
                // goes through ThrowMotionException with the method name for context.
                ThrowMotionException("MotionWaitForGivenAxes", ex, "");
            }
            finally
            {
                // Runs on both success and failure, so the subscription never outlives the call.
                _spi.DeregisterForEvent(msgList);
            }

            return ret;
        }

        /// <summary>
        /// Asks the board with ~C whether one axis is still moving; a parsed reply of zero or less
        /// means complete. A stubbed axis, simulation mode, or a ~C command that does not succeed
        /// all give true.
        /// </summary>
        public bool IsMotionCompleteGivenAxis(string axisName)
        {
            bool ret = true;
            int mask = 0;
            if (AxisIsStubbedEx(axisName, out Axis axis) == false)
            {
                string motionComplete;
                if (ConfigController.Simulation)
                {
                    Thread.Sleep(100);
                    return ret;
                }

                // The command is ~C followed by bus index and node ID, for example "~C0 3".
                string cmd = String.Format("~C{0} {1}", axis.CanBusIndex, axis.ID);
                if (SendReceiveNonTclCommand(cmd, out motionComplete) == CommandResponse.Success)
                {
                    parseIntegerCommandResponse(motionComplete, out mask, 1);
                    // Any positive value counts as still moving, matching
                    // MotionWaitCompleteGivenAxis, which waits only when the same reply is greater
                    // than zero.
                    ret = mask <= 0;
                }
            }
            return ret;
        }
        /// <summary>
        /// Waits for one axis's completion event, using ~F rather than ~C as the status query.
        /// Unlike the ~C methods, it waits only when the parsed reply is exactly 0; any other
        /// value, or a failed ~F command, returns true at once. No catch wraps the body, so
        /// exceptions from the timeout path reach the caller directly.
        /// </summary>
        public bool MotionWaitEventGivenAxis(string axisName, int timeoutInMs)
        {
            bool ret = true;
            if (AxisIsStubbedEx(axisName, out Axis axis) == false)
            {
                string motionComplete = String.Empty;
                string cmdEvent = String.Format("~F{0} {1}", axis.CanBusIndex, axis.ID);
                int mask = 0;
                SpiMessageQueue msgList = null;
                Stopwatch stopwatch = new Stopwatch();

                if (ConfigController.Simulation)
                {
                    Thread.Sleep(100);
                    return ret;
                }

                try
                {
                    string tempResponse;
                    // The filter names this exact bus and node, so only this axis's completion or
                    // an EMO event ends the wait.
                    string eventFilter = String.Format("M {0} {1} cc", axis.CanBusIndex, axis.ID);
                    // The queue is registered before ~F is sent, so an event arriving between the
                    // query and WaitForMessage is kept.
                    msgList = _spi.RegisterForEvent(eventFilter);
                    RegisterForEmoEvent(msgList);
                    if (SendReceiveNonTclCommand(cmdEvent, out motionComplete) == CommandResponse.Success)
                    {
                        parseIntegerCommandResponse(motionComplete, out mask, 1);
                        if (mask == 0)
                        {
                            SpiMessage msg = _spi.WaitForMessage(msgList, timeoutInMs, eventFilter, true);
                            if (msg == null)
                            {
                                MotionCompletionFailure("Timeout waiting for axis EVENT to complete: " + axis.ToString());
                            }
                            else
                            {
                                // A message that passes this check is taken as the completion
                                // event, and the method falls through to return true.
                                ThrowIfIsEMOEvent(msg.message, SubsystemCode.CDC);
                            }
                        }
                    }
                }
                finally
                {
                    _spi.DeregisterForEvent(msgList);
                }
            }
            return ret;
        }
        /// <summary>
        /// Handles a motion wait that timed out: it resets the node at bus 1, Trinamic board, ID 0,
        /// then always throws. With EMO active the error is an emergency off error of severity
        /// Error; otherwise it is a CAN communication error. Callers rely on this throw to end
        /// their own control flow.
        /// </summary>
        public void MotionCompletionFailure(string message)
        {
            // The reset comes before the EMO check, so it runs in both branches.
            ResetNode(new NodeAddress(CanBusID.Bus1, NodeType.TrinamicBoard, 0), false);
            if (EmoIsActive)
            {
                throw new CoreException(ErrorCode.EMERGENCY_OFF_ERROR, SubsystemCode.CDC, $"Emergency off error: {message}", ErrorSeverity.Error);
            }
            else
            {
                throw new CoreException(ErrorCode.CDC_CAN_COMMUNICATION_ERROR, SubsystemCode.CDC, message);
            }
        }
        /// <summary>
        /// Waits for one axis only if ~C reports it still moving (reply greater than zero). A reply
        /// of zero or less, or a ~C command that does not succeed, returns true without waiting;
        /// timeout is passed straight to WaitForMessage.
        /// </summary>
        public bool MotionWaitCompleteGivenAxis(string axisName, int timeout)
        {
            bool ret = true;
            if (AxisIsStubbedEx(axisName, out Axis axis) == false)
            {

                string motionStatusCommand = String.Format("~C{0} {1}", axis.CanBusIndex, axis.ID);
                string motionComplete = string.Empty;
                int motionCompleteMask = 0;
                SpiMessageQueue msgList = null;
                Stopwatch stopwatch = new Stopwatch();

                if (ConfigController.Simulation)
                {
                    Thread.Sleep(100);
                    return ret;
                }

                try
                {
                    string tempResponse;
                    string eventFilter = String.Format("M {0} {1} cc", axis.CanBusIndex, axis.ID);
                    // Subscribing before the status query closes the gap in which the axis could
                    // finish between ~C and the wait.
                    msgList = _spi.RegisterForEvent(eventFilter);
                    RegisterForEmoEvent(msgList);
                    if (SendReceiveNonTclCommand(motionStatusCommand, out motionComplete) == CommandResponse.Success)
                    {
                        parseIntegerCommandResponse(motionComplete, out motionCompleteMask, 1);
                        if (motionCompleteMask > 0)
                        {
                            SpiMessage msg = _spi.WaitForMessage(msgList, timeout, eventFilter, true);
                            if (msg == null)
                            {
                                // MotionCompletionFailure throws, so after a timeout control
                                // leaves the method through the finally block.
                                MotionCompletionFailure($"Timeout waiting for Axis {axis.ToString()} to complete");
                            }
                            else
                            {
                                ThrowIfIsEMOEvent(msg.message, SubsystemCode.CDC);
                            }
                        }
                    }
                }
                finally
                {
                    _spi.DeregisterForEvent(msgList);
                }
            }
            return ret;
        }
        /// <summary>
        /// Reads the count reported by ~S for one axis. Returns -1 for a stubbed axis after a 100
        /// ms sleep and -1 when the command does not succeed; otherwise it returns the parsed
        /// value.
        /// </summary>
        private int GetNumberOfSegCompleteEventsForAxis(string axisName)
        {
            string response = string.Empty;
            int segCompleted = -1;
            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                Thread.Sleep(100);
                return segCompleted;
            }

            string segCompletedCommand = String.Format("~S{0} {1}", axis.CanBusIndex, axis.ID);

            if (SendReceiveNonTclCommand(segCompletedCommand, out response) == CommandResponse.Success)
            {
                parseIntegerCommandResponse(response, out segCompleted, 1);
            }

            return segCompleted;
        }
        /// <summary>
        /// Stops all axes.
        /// </summary>
        /// <returns>true</returns>
        public bool MotionStop()
        {
            bool ret = true;
            string strRetVal = string.Empty;
            // Maps each sent message ID to its command text, which is needed again to match the
            // reply and to report errors.
            Dictionary<int, string> msgIdList = new Dictionary<int, string>();
            SpiMessageQueue msgList = null;
            // Holds the node ID of the axis being sent to; after the send loop it keeps the last
            // axis's ID, so an error while collecting replies is reported with that ID.
            int currAxis = 0;

            if (ConfigController.Simulation)
            {
                Thread.Sleep(100);
                return ret;
            }

            // Send command to stop for all axes
            try
            {
                string cmd = string.Empty;
                foreach (Axis axis in ConfigController.AxisParameters.Axes)
                {
                    if (axis.Stubbed == false)
                    {
                        currAxis = axis.ID;
                        cmd = String.Format("can {0} {1} XC", axis.CanBusIndex, axis.ID);
                        int id;
                        // msgList is passed by reference to each send and then to every receive,
                        // so all replies are collected from one queue.
                        if (SendMotionCommandDoNotWaitForResponse(cmd, out id, ref msgList))
                        {
                            msgIdList.Add(id, cmd);
                        }
                        else
                        {
                            // A send failure throws at once, before any reply is collected for the
                            // commands already sent.
                            throw new CoreException(ErrorCode.CDC_CMD_SEND_ERROR, SubsystemCode.CDC, "Failed to send command - " + cmd, EventIDs.MOTION_EVENT_LOG);
                        }
                    }
                }

                // Wait to receive responses for sent messages
                foreach (int msgID in msgIdList.Keys)
                {
                    // A reply must both arrive and parse as Success; failing either check throws
                    // with the reply text.
                    if (_spi.ReceiveSPIResponse(SpiDeviceId.CDC, msgIdList[msgID], msgID, msgList, out strRetVal) &&
                        GetCommandStatusResponse(strRetVal) == CommandResponse.Success)
                    {
                        continue;
                    }
                    throw new CoreException(ErrorCode.CDC_CMDEXEC_ERROR, SubsystemCode.CDC, "Command Error - " + strRetVal, EventIDs.MOTION_EVENT_LOG);
                }
            }
            catch (Exception ex)
            {
                ThrowMotionException("MotionStop", ex, currAxis.ToString());
            }
            return ret;
        }

        #region Hardware Configuration
        /// <summary>
        /// Pushes one axis's configuration to its board as a fixed sequence of "can &lt;bus&gt;
        /// &lt;node&gt; ..." commands, each waiting for its reply, then marks the node as
        /// configured. parameter always holds the command being sent, so a failure reports which
        /// setting failed. A stubbed axis is skipped and the method returns true.
        /// </summary>
        public bool WriteAxisParametersToBoard(string axisName)
        {
            bool ret = true;
            string parameter = string.Empty;
            if (AxisIsStubbedEx(axisName, out Axis axis) == false)
            {
                try
                {
                    // The board takes microsteps per step as a code; MicrostepsToMicrostepCode
                    // decides how unsupported values are mapped.
                    int curMicrostepCode = MicrostepsToMicrostepCode(axis.MicrostepsPerStep);
                    parameter = string.Format("can {0} {1} Pm{2}", axis.CanBusIndex, axis.ID, curMicrostepCode);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Set the direction parameter according to the axis configuration
                    if (axis.PositiveClockwiseDirection)
                    {
                        // Pd1 or Pd0 sets the direction sense from PositiveClockwiseDirection.
                        parameter = string.Format("can {0} {1} Pd{2}", axis.CanBusIndex, axis.ID, 1);
                    }
                    else
                    {
                        parameter = string.Format("can {0} {1} Pd{2}", axis.CanBusIndex, axis.ID, 0);
                    }
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Set the recommended Trinamic registers
                    if (axis.MotorDriver == MotorDriverModel.TMC2209)
                    {
                        // DRVCONF register recommended setting 12/7/22 by Trinamic:
                        //  "VSENSE set to 1, easy for tuning and offering more headroom even when Sense resistors are 0.22 Ohms".
                        // Instrument testing shows only a small difference in motor current measured at the motor.
                        // Motor current changes more with a power supply with a larger supply voltage.
                        // Moreover, this setting of this register will take more resources to change new sense resistors in the future.
                        // Thus, keeping the Configurator code using the the default setting of the DRVCONF register for now.
                        parameter = string.Format("can {0} {1} DS{2:X}", axis.CanBusIndex, axis.ID, axis.DRVCONF);
                        // The four TMC2209 registers are written in the order DRVCONF, SGCSCONF,
                        // CHOPCONF, SMARTEN, all with the same DS command and only for that driver
                        // model.
                        SendMotionCommandWaitForResponse(axis, parameter);

                        parameter = string.Format("can {0} {1} DS{2:X}", axis.CanBusIndex, axis.ID, axis.SGCSCONF);
                        SendMotionCommandWaitForResponse(axis, parameter);

                        // recommended setting is auto TOFF
                        // Refer to the TMC2209 datasheet for more details
                        parameter = string.Format("can {0} {1} DS{2:X}", axis.CanBusIndex, axis.ID, axis.CHOPCONF);
                        SendMotionCommandWaitForResponse(axis, parameter);

                        parameter = string.Format("can {0} {1} DS{2:X}", axis.CanBusIndex, axis.ID, axis.SMARTEN);
                        SendMotionCommandWaitForResponse(axis, parameter);

                    }

                    // The axis' default trajectory velocity will not exceed the Big Freaking Brute's physical limits. Passing
                    // the axis' maximum possible value may exceed some lower limit, causing a command error. Too high a limit
                    // may trigger an E-stop as the trajectory advances.
                    // Limits are specified in 'steps'; steps per unit of time.
                    int intLimit = (int)(axis.DefaultVelocity * axis.MicrostepsPerMM);
                    // Velocity is converted from millimetres to microsteps and truncated toward
                    // zero. For example, DefaultVelocity 12.5 with MicrostepsPerMM 800 gives
                    // T10000, sent in decimal.
                    parameter = string.Format("can {0} {1} T{2}", axis.CanBusIndex, axis.ID, intLimit);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Respectively, the axis' maximum acceleration and deceleration.
                    // Limits are specified in 'steps'; steps per unit of time squared.
                    parameter = string.Format("can {0} {1} A{2:X}", axis.CanBusIndex, axis.ID, (int)(axis.DefaultAcceleration * axis.MicrostepsPerMM));
                    // Acceleration and deceleration use the same conversion but {2:X} writes them
                    // in hex: 50 × 800 = 40000 is sent as A9C40. Lowercase a is the deceleration
                    // command.
                    SendMotionCommandWaitForResponse(axis, parameter);
                    parameter = string.Format("can {0} {1} a{2:X}", axis.CanBusIndex, axis.ID, (int)(axis.DefaultDeceleration * axis.MicrostepsPerMM));
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Current settings will change, replacing prescribed limits established in the default .ini data files.
                    parameter = string.Format("can {0} {1} Ph{2}", axis.CanBusIndex, axis.ID, axis.HoldCurrent);
                    // Hold current (Ph) and travel current (Pc) are sent as stored in the axis,
                    // without conversion.
                    SendMotionCommandWaitForResponse(axis, parameter);
                    parameter = string.Format("can {0} {1} Pc{2}", axis.CanBusIndex, axis.ID, axis.TravelCurrent);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Set stall guard parameters important for accurate homing
                    // Setting this parameter according to axis data. Homing will be automatic after v11.10 to utilize different axis params
                    parameter = string.Format("can {0} {1} DTa{2}", axis.CanBusIndex, axis.ID, axis.stallGuardAcceleration);
                    // DTa is sent for every driver model; DTv and DTh only for TMC2209.
                    SendMotionCommandWaitForResponse(axis, parameter);
                    if (axis.MotorDriver == MotorDriverModel.TMC2209)
                    {
                        parameter = string.Format("can {0} {1} DTv{2}", axis.CanBusIndex, axis.ID, axis.stallGuardVelocity);
                        SendMotionCommandWaitForResponse(axis, parameter);
                        // 'h' is inserted as a character, so the command reads DTh followed by
                        // stallGuardHome.
                        parameter = string.Format("can {0} {1} DT{2}{3}", axis.CanBusIndex, axis.ID, 'h', axis.stallGuardHome);
                        SendMotionCommandWaitForResponse(axis, parameter);
                    }

                    double dCommandPos = 0;
                    // Backlash is stored in micrometres; dividing by 1000.0 gives millimetres, and
                    // ConvertPositionToSteps with no teachpoint name turns that into microsteps.
                    // For example, 25 µm at 800 microsteps per mm gives Pbc20.
                    int intSteps = ConvertPositionToSteps(axis, axis.BacklashCompensationUM / 1000.0, "", ref dCommandPos);
                    parameter = string.Format("can {0} {1} Pbc{2}", axis.CanBusIndex, axis.ID, intSteps);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Unlike the other limits, travel is divided by MicrostepsPerStep, giving full
                    // steps: 100 mm × 800 / 16 = 5000, sent as Pl5000.
                    int intLimit_steps = (int)((axis.MicrostepsPerMM * axis.MaximumTravel) / axis.MicrostepsPerStep);
                    parameter = string.Format("can {0} {1} Pl{2}", axis.CanBusIndex, axis.ID, intLimit_steps);
                    SendMotionCommandWaitForResponse(axis, parameter);
                    // PL (uppercase) sends the home sensor enum as its integer value; Pl
                    // (lowercase) above is the travel limit.
                    int limitSw = (int)axis.DefaultHomeSensor;
                    parameter = string.Format("can {0} {1} PL{2}", axis.CanBusIndex, axis.ID, limitSw);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Over-travel stays in microsteps with no division by MicrostepsPerStep: 2 mm
                    // × 800 gives Po1600.
                    int intLimitOver_steps = (int)(axis.MicrostepsPerMM * axis.OverTravel);
                    parameter = string.Format("can {0} {1} Po{2}", axis.CanBusIndex, axis.ID, intLimitOver_steps);
                    SendMotionCommandWaitForResponse(axis, parameter);
                    double tempPosition = 0.0;
                    // Home back-travel uses the rounded conversion in ConvertPositionToSteps,
                    // while the neighbouring limits are truncated by (int) casts.
                    int intBacktravelDistance = ConvertPositionToSteps(axis, axis.MaxHomeBacktravelMM, "", ref tempPosition);
                    parameter = string.Format("can {0} {1} Pk{2}", axis.CanBusIndex, axis.ID, intBacktravelDistance);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // The coarse (Ps) and fine (Pf) homing velocities reuse intLimit and the same
                    // truncating microsteps-per-mm conversion as T above.
                    intLimit = (int)(axis.HomeVelocity * axis.MicrostepsPerMM);
                    parameter = string.Format("can {0} {1} Ps{2}", axis.CanBusIndex, axis.ID, intLimit);
                    SendMotionCommandWaitForResponse(axis, parameter);
                    intLimit = (int)(axis.HomeFineVelocity * axis.MicrostepsPerMM);
                    parameter = string.Format("can {0} {1} Pf{2}", axis.CanBusIndex, axis.ID, intLimit);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // The encoder setting is sent as its enum integer value on every call, whether
                    // or not the axis has an encoder.
                    parameter = string.Format("can {0} {1} c{2}", axis.CanBusIndex, axis.ID, (int)axis.Encoder);
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // If the axis has an encoder, initialize the home offset, a reference the encoder's 0 position.
                    if (axis.HasEncoder)
                    {
                        // If the axis has an absolute location where the encoder can be anchored, use it.
                        if (!double.IsNaN(axis.AbsoluteHomeLocation))
                        {
                            // An absolute home location replaces any stored offset each time
                            // parameters are written; it is converted into the units of this
                            // axis's encoder.
                            _AxisEncoderHomeOffset[axisName] = EncoderUtil.ToEncoderUnits(
                                axis.Encoder,  // The encoder on which the axis reference depends.
                                axis.AbsoluteHomeLocation);

                            Logger.WriteTraceNonBlocking(EventIDs.MOTION_EVENT_LOG, $"{axisName}: 0 reference set to {_AxisEncoderHomeOffset[axisName]}");
                        }
                        // The value now stored may be intended; either for updating or reestablishment, non-volatilely, at home completion.
                        else if (!_AxisEncoderHomeOffset.ContainsKey(axis.Name))
                        {
                            // Without a stored offset the encoder is not used until homing
                            // supplies one.
                            Logger.WriteWarningNonBlocking($"{EventIDs.MOTION_EVENT_LOG}", $"{axisName} has been assigned an encoder but no offset is defined. Home required first for encoder to be used.");
                        }
                        else
                        {
                            Logger.WriteTraceNonBlocking(EventIDs.MOTION_EVENT_LOG, $"{axisName}: 0 reference already defined as {_AxisEncoderHomeOffset[axisName]}");
                        }
                    }
                    else
                    {
                        // An axis without an encoder loses any offset stored under its name, so no
                        // stale value remains.
                        _AxisEncoderHomeOffset.Remove(axisName);
                    }

                    // Always, lastly, enable the axis as configured and confirm the device is available.
                    parameter = string.Format("can {0} {1} Pp{2}", axis.CanBusIndex, axis.ID, 1);
                    // Pp1 and SetNodeConfigured are reached only if no earlier step threw.
                    SendMotionCommandWaitForResponse(axis, parameter);

                    // Update the device-locked configuration status.
                    SetNodeConfigured(axis.Address);
                }
                catch (Exception ex)
                {
                    // parameter names the command being sent when the exception occurred.
                    ThrowMotionException($"WriteAxisParametersToBoard parameter {parameter}", ex, axisName);
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps microsteps per step to the value sent with Pm. The values 1, 2, 4, 8, 16 and 32 map
        /// to themselves; anything else, such as 64 or 0, falls back to 1. The initial 8 is always
        /// overwritten by the switch.
        /// </summary>
        private int MicrostepsToMicrostepCode(int microsteps)
        {
            // in:  MicrostepsPerStep 
            // out: CodeForMicrosteps
            int CodeForMicrosteps = 8;
            switch (microsteps)
            {
                case 32:
                    CodeForMicrosteps = 32;
                    break;
                case 16:
                    CodeForMicrosteps = 16;
                    break;
                case 8:
                    CodeForMicrosteps = 8;
                    break;
                case 4:
                    CodeForMicrosteps = 4;
                    break;
                case 2:
                    CodeForMicrosteps = 2;
                    break;
                case 1:
                    CodeForMicrosteps = 1;
                    break;
                default:
                    CodeForMicrosteps = 1;
                    break;
            }
            return CodeForMicrosteps;
        }
        #endregion Hardware Configuration

        #region Trinamic Register State
        /// <summary>
        /// Reads one TMC2209 register by number with D?R and returns the reply parsed as hex; for
        /// example, a reply value "1F" gives 31. A stubbed axis sleeps one IO poll interval and
        /// returns 0, and other driver models log a warning and return 0.
        /// </summary>
        public uint GetTrinamicRegisterState(string axisName, int whichRegister)
        {
            uint rslt = 0;
            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS);
                return rslt;
            }
            else if (axis.MotorDriver == MotorDriverModel.TMC2209)
            {
                try
                {
                    bool fCriticalFailure = false;
                    string info = string.Empty;
                    string tempResponse = string.Empty;
                    string commandString = string.Format("can {0} {1} D?R{2}", axis.CanBusIndex, axis.ID, whichRegister);
                    tempResponse = SendReceiveMotorCommand(axis.Address, "can {0} {1} D?R{2}", whichRegister);
                    // Only a Success parse returns a value; anything else reaches the throw below,
                    // which the catch passes to ThrowMotionException like any other failure.
                    if (parseCommandResponse(tempResponse, out info, 1) == CommandResponse.Success)
                    {
                        Logger.WriteTraceNonBlocking(EventIDs.MOTION_EVENT_LOG, info);
                        // UInt32.Parse with HexNumber accepts bare hex digits without a 0x prefix
                        // and throws on anything else, which also ends in ThrowMotionException.
                        rslt = UInt32.Parse(info, System.Globalization.NumberStyles.HexNumber);
                        return rslt;
                    }
                    throw new CoreException(fCriticalFailure ? ErrorCode.CDC_CMDEXEC_FAILURE : ErrorCode.CDC_CMD_SEND_ERROR, SubsystemCode.CDC, "Failure message receieved", EventIDs.MOTION_EVENT_LOG);
                }
                catch (Exception ex)
                {
                    ThrowMotionException("GetTrinamicRegisterState", ex, axisName);
                }
            }
            else
            {
                Logger.WriteWarning("", "Trinamic not supported");
            }
            return rslt;
        }
        /// <summary>
        /// Writes a register value to a TMC2209 with the DS command. A stubbed axis sleeps one poll
        /// interval and returns true, and other driver models log two warnings.
        /// </summary>
        public bool SendTrinamicRegisterState(string axisName, string value)
        {
            bool rslt = false;
            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS);
                rslt = true;
                return rslt;
            }
            else if (axis.MotorDriver == MotorDriverModel.TMC2209)
            {
                try
                {
                    // value is a string, so the X format specifier has no effect and the text is
                    // inserted unchanged; command is built only for the trace log.
                    string command = string.Format("can {0} {1} DS{2:X}",
                        axis.CanBusIndex,
                        axis.ID,
                        value);
                    string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} DS{2:X}", value);
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_EVENT_LOG, command);
                }
                catch (Exception ex)
                {
                    ThrowMotionException("SendTrinamicRegisterState", ex, axisName);
                }
            }
            else
            {
                Logger.WriteWarning("", "Trinamic not supported");
                Logger.WriteWarningNonBlocking($"{EventIDs.MOTION_EVENT_LOG}",
                    $"Axis {axis.Name} is not configured for using motor driver model {MotorDriverModel.TMC2209}");
            }
            return rslt;
        }
        #endregion Trinamic Register State
        #region Utilities
        /// <summary>
        /// Reads the D?? reply from a TMC2209 and returns it parsed as hex. Stubbed axes and other
        /// driver models give 0, the latter with a warning.
        /// </summary>
        public uint ReadTrinamic(string axisName)
        {
            uint rslt = 0;
            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS);
                return rslt;
            }
            else if (axis.MotorDriver == MotorDriverModel.TMC2209)
            {
                try
                {
                    string tempResponse = SendReceiveMotorCommand(axis.Address, "can {0} {1} D??");
                    string info;
                    // A failed parse throws CDC_CMDEXEC_ERROR carrying the raw reply, which the
                    // catch then wraps.
                    if (parseCommandResponse(tempResponse, out info, 1) != CommandResponse.Success)
                        throw new CoreException(ErrorCode.CDC_CMDEXEC_ERROR, SubsystemCode.CDC, tempResponse, EventIDs.MOTION_EVENT_LOG);
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_EVENT_LOG, info);
                    rslt = UInt32.Parse(info, System.Globalization.NumberStyles.HexNumber);
                }
                catch (Exception ex)
                {
                    ThrowMotionException("ReadTrinamic", ex, axisName);
                }
            }
            else
            {
                Logger.WriteWarning("", "Trinamic not supported");
            }
            return rslt;
        }
        #endregion Utilities

        #region ConvertPositionToSteps
        /// <summary>
        /// Translates a distance given in millimeters into motor steps to move that far,
        /// optionally relative a named teachpoint.
        /// If a named teachpoint is given, its location for the axis will be calculated,
        /// and then added to the passed distance.
        /// </summary>
        /// <param name="axis">the axis to calculate for</param>
        /// <param name="positionMM">the distance in millimeters</param>
        /// <param name="relativeNamedPos">the teachpoint name or "" if not used for this calculation</param>
        /// <returns>distance in steps, adjusted for relative teachpoint</returns>
        private int ConvertPositionToSteps(
            Axis axis,
            double positionMM,
            string relativeNamedPos,
            ref double commandPositionMM,
            bool suppressNoAxLocException = false)
        {
            // commandPositionMM receives the absolute target in millimetres, teachpoint included.
            // With suppressNoAxLocException set, a teachpoint that has no location for this axis
            // counts as location 0 instead of throwing.
            int intSteps = 0;
            if (!String.IsNullOrEmpty(relativeNamedPos))
            {
                Teachpoint tp = null;
                double teachpointLocation = Double.NaN;

                tp = ConfigurationController.GetTeachpoint(relativeNamedPos);
                if (tp == null)
                    throw new CoreException(ErrorCode.CONFIGFILE_ERROR, SubsystemCode.CONFIGFILE, "Unable to find teachpoint: " + relativeNamedPos);

                // find what this teachpoint moves the axis to
                teachpointLocation = tp.GetLocationForAxis(axis.Name);
                // A teachpoint with no entry for this axis throws unless suppressNoAxLocException
                // is set, in which case positionMM is applied relative to 0.
                if (Double.IsNaN(teachpointLocation))
                {
                    if (suppressNoAxLocException == false)
                    {
                        throw new CoreException(ErrorCode.CONFIGFILE_ERROR, SubsystemCode.CONFIGFILE, "Teachpoint " + relativeNamedPos + " does not contain a location for axis " + axis.Name);
                    }
                    else
                    {
                        teachpointLocation = 0;
                    }
                }

                // Add to or substract from the teachpoint the provided position, depending on the direction defined in the configuration
                if (axis.PositiveOffsetDirection)
                {
                    // Example: a teachpoint at 50 mm and positionMM 2 give 52 with
                    // PositiveOffsetDirection set and 48 without.
                    commandPositionMM = teachpointLocation + positionMM;
                }
                else
                {
                    commandPositionMM = teachpointLocation - positionMM;
                }
            }
            else
            {
                commandPositionMM = positionMM;
            }

            // Ties round to even, so 2.5 microsteps becomes 2 and 3.5 becomes 4; for example, 48
            // mm at 800 microsteps per mm gives 38400.
            intSteps = (int)Math.Round(axis.MicrostepsPerMM * commandPositionMM, 0, MidpointRounding.ToEven);
            return intSteps;
        }
        #endregion ConvertPositionToSteps

    }
}
