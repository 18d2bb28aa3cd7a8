/*
 * Drives stored motion profiles on the axis boards and runs multi-axis paths built from them. The
 * profile setters turn millimetre values into microstep counts and send them as "can <bus> <id>
 * S..." text commands, and WriteMotionProfileToBoard chains them after selecting and clearing a
 * profile slot. The S? queries read slot details back, and simulation mode returns fixed values
 * without contacting hardware. ExecuteAxisMotionProfile and KickAxisMotionProfile start a stored
 * profile and update _AxisCommandedPosition. Named or XML path definitions are checked by
 * preparePathAndExecute and run on a separate thread by executePathDefinition, which moves each
 * waypoint's axes, waits for their completion events and reports the outcome through
 * EventSystem.SendPathStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using Mirovex.Core.Script;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        #region "ICmdCoreServer methods"

        /// <summary>
        /// Converts a velocity in millimetre units to a whole microstep count and sends it to the
        /// axis board in hex as an "SV" command. Returns true when the command is sent. Lookup or
        /// send failures are rethrown as a CoreException that carries the original message.
        /// </summary>
        private Boolean SetSegmentVelocity(String axisName, Double vel)
        {
            Boolean rslt = true;
            try
            {
                // generate data string
                var mAxis = ConfigController.GetAxis(axisName);
                // The cast truncates toward zero, so fractions of a microstep are dropped. For
                // example, 12.5 with 400 microsteps per mm gives 5000, which is sent as "SV1388".
                Int32 ival = (Int32)(vel * mAxis.MicrostepsPerMM);

                // The command text is "can <bus index> <node id> SV<hex>", the form all the
                // setters here share. {2:X} writes the Int32 in upper-case hex, so a negative
                // count appears in two's complement, e.g. -1 as FFFFFFFF.
                String serialCommand = String.Format("can {0} {1} SV{2:X}",
                                          mAxis.CanBusIndex,
                                          mAxis.ID,
                                          ival);

                // Waits for the board's response, so segment values reach the board one command at
                // a time, in call order.
                SendMotionCommandWaitForResponse(mAxis, serialCommand);
            }
            catch (Exception err)
            {
                rslt = false;
                // Any failure, including an unknown axis name or a failed send, becomes a
                // CoreException with SPIEndpointError, so callers see one error type.
                throw new CoreException(ErrorCode.SPIEndpointError, SubsystemCode.InstrumentController, "Error setting segment velocity: " + err.Message, EventIDs.PrimaryHardware);
            }
            return rslt;
        }

        /// <summary>
        /// Uses the same conversion as SetSegmentVelocity but sends "ST".
        /// WriteMotionProfileSegmentToBoard passes a segment's end position here, so the trigger is
        /// a position in microsteps: 50 mm at 400 per mm becomes 20000, sent as "ST4E20".
        /// </summary>
        private Boolean SetSegmentTrigger(String axisName, Double trig)
        {
            Boolean rslt = true;
            try
            {
                // generate data string
                var mAxis = ConfigController.GetAxis(axisName);
                Int32 ival = (Int32)(trig * mAxis.MicrostepsPerMM);

                String serialCommand = String.Format("can {0} {1} ST{2:X}",
                                          mAxis.CanBusIndex,
                                          mAxis.ID,
                                          ival);

                SendMotionCommandWaitForResponse(mAxis, serialCommand);
            }
            catch (Exception err)
            {
                rslt = false;
                throw new CoreException(ErrorCode.SPIEndpointError, SubsystemCode.InstrumentController, "Error setting segment trigger: " + err.Message, EventIDs.PrimaryHardware);
            }

            return rslt;
        }

        /// <summary>
        /// Writes an end position with "SE", using the same millimetre-to-microstep hex conversion.
        /// WriteMotionProfileToBoard calls it only for the final segment, after the earlier
        /// segments were written with ST triggers.
        /// </summary>
        private Boolean SetEndSegment(String axisName, Double endPos)
        {
            Boolean rslt = true;
            try
            {
                // generate data string
                var mAxis = ConfigController.GetAxis(axisName);
                Int32 ival = (Int32)(endPos * mAxis.MicrostepsPerMM);

                String serialCommand = String.Format("can {0} {1} SE{2:X}",
                                          mAxis.CanBusIndex,
                                          mAxis.ID,
                                          ival);

                SendMotionCommandWaitForResponse(mAxis, serialCommand);
            }
            catch (Exception err)
            {
                rslt = false;
                throw new CoreException(ErrorCode.SPIEndpointError, SubsystemCode.InstrumentController, "Error assigning end segment: " + err.Message, EventIDs.PrimaryHardware);
            }

            return rslt;
        }

        /// <summary>
        /// Sends the direction in decimal rather than hex, so a value of 1 goes out as "SD1". The
        /// value is passed through as given, with no range check.
        /// </summary>
        private Boolean SetProfileDirection(String axisName, Int32 dir)
        {
            Boolean rslt = true;
            try
            {
                var mAxis = ConfigController.GetAxis(axisName);
                String serialCommand = String.Format("can {0} {1} SD{2}",
                                          mAxis.CanBusIndex,
                                          mAxis.ID,
                                          dir);

                SendMotionCommandWaitForResponse(mAxis, serialCommand);
            }
            catch (Exception err)
            {
                rslt = false;
                throw new CoreException(ErrorCode.SPIEndpointError, SubsystemCode.InstrumentController, "Error assigning profile direction: " + err.Message, EventIDs.PrimaryHardware);
            }
            return rslt;
        }

        /// <summary>
        /// Sends "SC" with no argument. WriteMotionProfileToBoard calls it after
        /// SwitchToProfileNum, so it acts on whichever profile slot was just selected.
        /// </summary>
        private Boolean ClearProfile(String axisName)
        {
            Boolean rslt = true;
            try
            {
                var mAxis = ConfigController.GetAxis(axisName);
                String serialCommand = String.Format("can {0} {1} SC",
                                          mAxis.CanBusIndex,
                                          mAxis.ID);

                SendMotionCommandWaitForResponse(mAxis, serialCommand);
            }
            catch (Exception err)
            {
                rslt = false;
                throw new CoreException(ErrorCode.SPIEndpointError, SubsystemCode.InstrumentController, "Error clearing profile: " + err.Message, EventIDs.PrimaryHardware);
            }
            return rslt;
        }

        /// <summary>
        /// Writes one intermediate segment as three commands in a fixed order: acceleration,
        /// velocity, then an ST trigger at the segment's end position. Each setter either returns
        /// true or throws, so a failure stops the sequence before the later values reach the board.
        /// </summary>
        private bool WriteMotionProfileSegmentToBoard(String axisName, MotionProfileSegment seg)
        {
            Boolean rslt = false;

            // assign acceleration
            rslt = SetSegmentAcceleration(axisName, seg.Acceleration);
            if (!rslt)
                throw new CoreException(ErrorCode.None, SubsystemCode.Pathing, "Error writing segment acceleration");

            // assign velocity
            rslt = SetSegmentVelocity(axisName, seg.Velocity);
            if (!rslt)
                throw new CoreException(ErrorCode.None, SubsystemCode.Pathing, "Error writing segment velocity");

            // assign trigger
            rslt = SetSegmentTrigger(axisName, seg.EndPositionMM);
            if (!rslt)
                throw new CoreException(ErrorCode.None, SubsystemCode.Pathing, "Error writing segment position");

            return rslt;
        }

        /// <summary>
        /// expect one motion profile xml section formatted from the command line.
        /// </summary>
        public Boolean WriteMotionProfileToBoardFromXml(String axisName, String motionProfileXml)
        {
            // Deserialization happens before any command is sent, so a profile that cannot be read
            // leaves the board untouched.
            var profile = ConfigController.FromXMLString<MotionProfile>(motionProfileXml);
            return WriteMotionProfileToBoard(axisName, profile);
        }

        /// <summary>
        /// Writes a complete profile: it selects the slot given by PathNumber, clears it, sets the
        /// direction, then writes the segments. Every segment except the last goes through
        /// WriteMotionProfileSegmentToBoard. The last one gets velocity, acceleration and an SE end
        /// position instead of a trigger. A failure at any step is passed to ThrowPathingException.
        /// </summary>
        public Boolean WriteMotionProfileToBoard(String axisName, MotionProfile profile)
        {
            Boolean rslt = true;
            try
            {
                // select the card and axis
                var axisObj = ConfigController.GetAxis(axisName);

                // select the motion profile
                SwitchToProfileNum(axisObj, profile.PathNumber);

                // clear current motion profile
                ClearProfile(axisName);

                // write the direction
                SetProfileDirection(axisName, profile.Direction);

                // write the segments
                int maxSegments = profile.MotionSegments.Count - 1;
                // maxSegments is the index of the last segment, so the loop covers all the others.
                // With 3 segments it is 2: the loop writes indexes 0 and 1, and index 2 is written
                // below. With one segment the loop does nothing and only the end-segment writes
                // run. With an empty list the index is -1, and the lookup below throws into the
                // catch block.
                for (int i = 0; i < maxSegments; i++)
                {
                    WriteMotionProfileSegmentToBoard(axisName, profile.MotionSegments[i]);
                }

                // set end segment and last velocity and acceleration
                SetSegmentVelocity(axisName, profile.MotionSegments[maxSegments].Velocity);
                SetSegmentAcceleration(axisName, profile.MotionSegments[maxSegments].Acceleration);
                SetEndSegment(axisName, profile.MotionSegments[maxSegments].EndPositionMM);
            }
            catch (Exception err)
            {
                // Errors from any step go through ThrowPathingException, with the method name as
                // context.
                ThrowPathingException("WriteMotionProfileToBoard", err);
            }
            return rslt;
        }

        /// <summary>
        /// Reads the stored direction of slot pathNum with "S?D&lt;pathNum&gt;". In simulation it
        /// returns 1 without contacting hardware. If the query reports no response, the result
        /// stays 0. Unlike GetPathLength, it does not select the slot first and passes the slot
        /// number in the query itself.
        /// </summary>
        public Int32 GetPathDirection(String axisName, Int32 pathNum)
        {
            Int32 direction = 0;

            if (ConfigController.Simulation)
            {
                direction = 1;
            }
            else
            {
                try
                {
                    string value = string.Empty;
                    var mAxis = ConfigController.GetAxis(axisName);
                    String serialCommand = String.Format("can {0} {1} S?D{2}", mAxis.CanBusIndex, mAxis.ID, pathNum);
                    if (QueryMotionDataCommandWaitForResponse(serialCommand, out value))
                    {
                        parseIntegerCommandResponse(value, out direction);
                    }
                }
                catch (Exception err)
                {
                    ThrowPathingException("GetPathDirection", err);
                }
            }

            return direction;
        }

        /// <summary>
        /// Selects slot pathNum, queries its length with "S?L&lt;pathNum&gt;" and converts the
        /// microstep reply to millimetres by dividing by MicrostepsPerMM. For example, a reply
        /// parsed as 20000 with 400 microsteps per mm yields 50. In simulation, or when the query
        /// reports no response, it returns 0.
        /// </summary>
        public Double GetPathLength(String axisName, Int32 pathNum)
        {
            Int32 temp = 0;
            Double rtn = 0;

            if (ConfigController.Simulation)
            {
                temp = 0;
            }
            else
            {
                try
                {
                    string val = string.Empty;

                    // get object for axis
                    Axis mAxis = ConfigController.GetAxis(axisName);
                    // A null axis becomes ConfigAxisNameNotFoundForCard, which the catch below
                    // passes on together with the axis name.
                    if (mAxis == null) throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.InstrumentController, String.Format("Axis {0} not found.", axisName), EventIDs.InstrumentCommand);

                    // select path profile
                    SwitchToProfileNum(mAxis, pathNum);

                    // query length
                    String serialCommand = String.Format("can {0} {1} S?L{2}",
                                      mAxis.CanBusIndex,
                                      mAxis.ID,
                                      pathNum);

                    if (QueryMotionDataCommandWaitForResponse(serialCommand, out val))
                    {
                        // The setters send microsteps in hex, and this reply is read with
                        // parseHexCommandResponse rather than the integer parser the other queries
                        // use.
                        parseHexCommandResponse(val, out temp);
                        rtn = temp / mAxis.MicrostepsPerMM;
                    }
                }
                catch (Exception err)
                {
                    ThrowPathingException("GetPathLength", err, axisName);
                }
            }
            return rtn;
        }

        /// <summary>
        /// Asks the board with "S?P" how many profile slots it can store. Simulation returns 0. An
        /// empty reply is treated as a parse error and handed to ThrowPathingException by the
        /// catch. A query that reports no response leaves the result at 0.
        /// </summary>
        public Int32 GetMaxStorablePaths(String axisName)
        {
            Int32 maxPaths = 0;

            if (ConfigController.Simulation)
            {
                return maxPaths;
            }
            else
            {
                try
                {
                    string val = string.Empty;

                    // get object for axis
                    Axis mAxis = ConfigController.GetAxis(axisName);
                    if (mAxis == null) throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.InstrumentController, String.Format("Axis {0} not found.", axisName), EventIDs.InstrumentCommand);

                    String serialCommand = String.Format("can {0} {1} S?P",
                                      mAxis.CanBusIndex,
                                      mAxis.ID);
                    if (QueryMotionDataCommandWaitForResponse(serialCommand, out val))
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            parseIntegerCommandResponse(val, out maxPaths);
                        }
                        else
                        {
                            throw new CoreException(ErrorCode.CommandParseError, SubsystemCode.InstrumentController, "Command Error - empty response", EventIDs.InstrumentCommand);
                        }
                    }
                }
                catch (Exception err)
                {
                    ThrowPathingException("GetMaxStorablePaths", err, axisName);
                }

                return maxPaths;
            }
        }

        /// <summary>
        /// Queries the board's per-profile segment limit with "S?M". Simulation and a missing
        /// response both give 0.
        /// </summary>
        public Int32 GetMaxPathSegments(String axisName)
        {
            Int32 maxSeg = 0;

            if (ConfigController.Simulation)
            {
                return maxSeg;
            }
            else
            {
                try
                {
                    string val = string.Empty;

                    // get object for axis
                    Axis mAxis = ConfigController.GetAxis(axisName);
                    if (mAxis == null) throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.InstrumentController, String.Format("Axis {0} not found.", axisName), EventIDs.InstrumentCommand);

                    // query max segments
                    String serialCommand = String.Format("can {0} {1} S?M",
                                      mAxis.CanBusIndex,
                                      mAxis.ID);
                    if (QueryMotionDataCommandWaitForResponse(serialCommand, out val))
                    {
                        parseIntegerCommandResponse(val, out maxSeg);
                    }
                }
                catch (Exception err)
                {
                    ThrowPathingException("GetMaxPathSegments", err, axisName);
                }

                return maxSeg;
            }
        }

        /// <summary>
        /// Reads the ready flag of slot pathNum as an integer with "S?R&lt;pathNum&gt;". It returns
        /// 0 in simulation or when no response arrives, so a 0 alone does not tell a not-ready slot
        /// apart from no answer.
        /// </summary>
        public Int32 GetPathReadyStatus(String axisName, Int32 pathNum)
        {
            Int32 ready = 0;

            if (ConfigController.Simulation)
            {
                return ready;
            }
            else
            {
                try
                {
                    string val = string.Empty;

                    // get object for axis
                    Axis mAxis = ConfigController.GetAxis(axisName);
                    if (mAxis == null) throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.InstrumentController, String.Format("Axis {0} not found.", axisName), EventIDs.InstrumentCommand);

                    String serialCommand = String.Format("can {0} {1} S?R{2}",
                                      mAxis.CanBusIndex,
                                      mAxis.ID,
                                      pathNum);
                    if (QueryMotionDataCommandWaitForResponse(serialCommand, out val))
                    {
                        parseIntegerCommandResponse(val, out ready);
                    }
                }
                catch (Exception err)
                {
                    ThrowPathingException("GetPathReadyStatus", err, axisName);
                }

                return ready;
            }
        }

        /// <summary>
        /// Reads the number of the segment the axis is currently on with "S?S". It gives 0 in
        /// simulation or when there is no response.
        /// </summary>
        public Int32 GetCurrentSegmentNumber(String axisName)
        {
            Int32 segNum = 0;

            if (ConfigController.Simulation)
            {
                return segNum;
            }
            else
            {
                try
                {
                    string val = string.Empty;

                    // get object for axis
                    Axis mAxis = ConfigController.GetAxis(axisName);
                    if (mAxis == null) throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.InstrumentController, String.Format("Axis {0} not found.", axisName), EventIDs.InstrumentCommand);

                    String serialCommand = String.Format("can {0} {1} S?S",
                                      mAxis.CanBusIndex,
                                      mAxis.ID);
                    if (QueryMotionDataCommandWaitForResponse(serialCommand, out val))
                    {
                        parseIntegerCommandResponse(val, out segNum);
                    }
                }
                catch (Exception err)
                {
                    ThrowPathingException("GetCurrentSegmentNumber", err, axisName);
                }

                return segNum;
            }
        }

        /// <summary>
        /// Reads the current path number with "S?W". It gives 0 in simulation or when there is no
        /// response.
        /// </summary>
        public Int32 GetCurrentPathNumber(String axisName)
        {
            Int32 pathNum = 0;
            if (ConfigController.Simulation)
            {
                return pathNum;
            }
            else
            {
                try
                {
                    string val = string.Empty;

                    // get object for axis
                    Axis mAxis = ConfigController.GetAxis(axisName);
                    if (mAxis == null) throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.InstrumentController, String.Format("Axis {0} not found.", axisName), EventIDs.InstrumentCommand);

                    String serialCommand = String.Format("can {0} {1} S?W",
                                      mAxis.CanBusIndex,
                                      mAxis.ID);
                    if (QueryMotionDataCommandWaitForResponse(serialCommand, out val))
                    {
                        parseIntegerCommandResponse(val, out pathNum);
                    }
                }
                catch (Exception err)
                {
                    ThrowPathingException("GetCurrentPathNumber", err, axisName);
                }

                return pathNum;
            }
        }

        /// <summary>
        /// Starts stored profile pathNum with "MvProfile &lt;bus&gt; &lt;id&gt; &lt;path&gt;" after
        /// checking the profile's length, then adds that length to the axis's commanded position.
        /// When blocking, SendMotionCommand gets DEFAULT_MOTION_TIMEOUT; otherwise it gets a
        /// timeout of 0. The method returns true once the command has been sent and the position
        /// updated. Errors go to ThrowPathingException together with the path number.
        /// </summary>
        public Boolean ExecuteAxisMotionProfile(String axisName, Int32 pathNum, Boolean blocking)
        {
            Boolean rslt = false;
            double pathLength = 0;
            try
            {
                Axis mAxis = ConfigController.GetAxis(axisName);
                if (mAxis == null)
                {
                    throw new CoreException(ErrorCode.None, SubsystemCode.Core, String.Format("Axis {0} not found.", axisName));
                }

                // motion command
                String serialCommand = String.Format("MvProfile {0} {1} {2}", mAxis.CanBusIndex, mAxis.ID, pathNum);

                // get path length
                pathLength = GetPathLength(axisName, pathNum);
                // The length comes from GetPathLength, which also selects the slot on the board.
                // Profiles shorter than 1.0 mm or longer than the axis's MaximumTravel are refused
                // before any motion command is sent; for instance, a 50 mm path on an axis with 40
                // mm of travel is rejected.
                if (pathLength < 1.0 || pathLength > mAxis.MaximumTravel)
                {
                    throw new CoreException(ErrorCode.InstrumentPathOutOfBounds, SubsystemCode.InstrumentController, String.Format("Path length exceeds axis maximum.", pathNum, axisName), EventIDs.InstrumentCommand);
                }

                int timeoutMs;
                if (blocking)
                {
                    timeoutMs = DEFAULT_MOTION_TIMEOUT;
                }
                else
                {
                    timeoutMs = 0;
                }

                rslt = SendMotionCommand(mAxis, serialCommand, timeoutMs);

                // update motor position data
                if (!_AxisCommandedPosition.ContainsKey(axisName))
                {
                    // The first run for this axis starts the tally at the path length, and later
                    // runs add to it in the else branch, so two runs of a 50 mm path record 100.
                    _AxisCommandedPosition.Add(axisName, pathLength);
                }
                else
                {
                    _AxisCommandedPosition[axisName] += pathLength;
                }

                // check for done event
                if (rslt & blocking)
                {
                    // Logged only when the command succeeded and the caller waited for it.
                    Logger.WriteTraceNonBlocking(EventIDs.InstrumentCommand, "Motion Done" + Environment.NewLine);
                }
                rslt = true;
            }
            catch (Exception err)
            {
                ThrowPathingException(String.Format("ExecuteAxisMotionProfile path # {0}", pathNum), err, axisName);
            }
            return rslt;
        }

        /// <summary>
        /// Starts profile pathNum forward with MvProfile or backward with RvProfile, without the
        /// length check that ExecuteAxisMotionProfile does. It sets the axis's commanded position
        /// to 0 instead of adding a length. It then waits for the board's response through
        /// SendMotionCommandWaitForResponseVariableTimeout with a value of 2, and turns a false
        /// result into an SPIEndpointError.
        /// </summary>
        public Boolean KickAxisMotionProfile(String axisName, Int32 pathNum, Boolean reverse)
        {
            Boolean rslt = true;
            double pathLength = 0;
            string serialCommand = string.Empty;
            try
            {
                Axis mAxis = ConfigController.GetAxis(axisName);
                if (mAxis == null) throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.InstrumentController, "Axis not found.", EventIDs.InstrumentCommand);

                // pathLength is still 0 here, so the indexer sets the entry to 0, or creates it
                // with 0 if it did not exist.
                _AxisCommandedPosition[axisName] = pathLength;

                if (reverse)
                    serialCommand = String.Format("RvProfile {0} {1} {2}", mAxis.CanBusIndex, mAxis.ID, pathNum);
                else
                    serialCommand = String.Format("MvProfile {0} {1} {2}", mAxis.CanBusIndex, mAxis.ID, pathNum);

                if (!SendMotionCommandWaitForResponseVariableTimeout(mAxis, serialCommand, 2))
                {
                    throw new CoreException(ErrorCode.SPIEndpointError, SubsystemCode.InstrumentController, "Error sending motion command", EventIDs.InstrumentCommand);
                }
            }
            catch (Exception err)
            {
                ThrowPathingException("KickAxisMotionProfile", err, axisName);
            }

            return rslt;
        }

        /// <summary>
        /// Deserializes a PathDefinition from XML and hands it to preparePathAndExecute. The return
        /// value only tells whether the path thread was started, not whether the motion finished.
        /// </summary>
        public Boolean MovePathDefinitionFromXml(String pDefXml, Boolean isReverse, Boolean suppressNotifyEvents, bool attemptVerify = true, bool loadAllProfiles = true)
        {
            var pathDef = ConfigController.FromXMLString<PathDefinition>(pDefXml);
            return preparePathAndExecute(pathDef, isReverse, suppressNotifyEvents, attemptVerify, loadAllProfiles);
        }

        /// <summary>
        /// Looks the path up by Qualifier among the configured path definitions. Find yields null
        /// when nothing matches, and that null then fails inside preparePathAndExecute's try block,
        /// so it is reported like any other start error.
        /// </summary>
        public Boolean MovePathDefinitionByName(String pathName, Boolean reverse, Boolean suppressNotifyEvents, bool attemptVerify = true, bool loadAllProfiles = true)
        {
            var pathDef = ConfigController.PathParameters.PathDefinitions.Find(x => x.Qualifier == pathName);
            return preparePathAndExecute(pathDef, reverse, suppressNotifyEvents, attemptVerify, loadAllProfiles);
        }

        /// <summary>
        /// Checks the path and, if needed, verifies it. It then starts executePathDefinition on a
        /// new thread named "PathExecutionThread" and returns without waiting. The final outcome
        /// arrives later through EventSystem.SendPathStatus. A failure before the thread starts
        /// sends a status with PathComplete false and then goes to ThrowPathingException.
        /// </summary>
        private Boolean preparePathAndExecute(PathDefinition path, Boolean reverse, Boolean suppressNotify, bool attemptVerify = true, bool loadProfiles = true)
        {
            var success = true;
            PathDefinition definition = null;
            try
            {
                var teachParams = ConfigController.TeachpointParameters;
                var axisParams = ConfigController.AxisParameters;

                if (!path.IsVerified())
                {
                    // An unverified path is verified only when attemptVerify is true. With
                    // attemptVerify false, success becomes false and the path is refused with its
                    // formatted error string.
                    success = attemptVerify && path.Verify(teachParams, axisParams);
                    if (!success)
                    {
                        throw new CoreException(ErrorCode.None, SubsystemCode.Pathing, $"Path {path.Qualifier} could not be verified: {path.GetFormattedErrorString()}");
                    }
                }

                // The map is taken once here and passed to the worker thread, which uses it to
                // find each segment's Axis by name.
                var axisNameMap = axisParams.GetAxisNameMap();

                // executePathDefinition reverses the waypoint and profile lists of the object it
                // receives, so the worker is given this new PathDefinition built from path rather
                // than path itself.
                definition = new PathDefinition(path);

                Logger.WriteTraceNonBlocking(EventIDs.InstrumentCommand, $"Executing Path {path.Qualifier}");
                // The lambda captures definition, axisNameMap and the flags. The thread's Boolean
                // result is not collected; the outcome is reported through the status event.
                var pathThread = new Thread(() => executePathDefinition(definition, axisNameMap, reverse, suppressNotify, loadProfiles));
                pathThread.Name = "PathExecutionThread";
                pathThread.Start();
            }
            catch (Exception err)
            {
                success = false;

                // definition is still null if the failure happened before it was built, so the
                // message and the status then carry no path name.
                var errString = $"Error starting path {definition?.Qualifier}: {err.Message}";
                var errNotify = new PathStatusEventArgs()
                {
                    PathName = definition?.Qualifier,
                    PathComplete = false,
                    ErrorMessage = errString,
                };

                EventSystem.SendPathStatus(errNotify);
                ThrowPathingException($"preparePathAndExecute {definition?.Qualifier}", err);
            }

            return success;
        }

        /// <summary>
        /// Runs a path waypoint by waypoint on its own thread. For each waypoint it registers the
        /// completion event of every axis in it and starts each axis's motion. It then waits until
        /// every registered axis has reported before moving on to the next waypoint. Whether the
        /// path finishes or fails, it resets the axes it used to their default motion settings and
        /// sends one PathStatusEventArgs with the result.
        /// </summary>
        private Boolean executePathDefinition(PathDefinition path, Dictionary<String, Axis> map, bool reverse, bool suppressNotify, bool loadProfiles = true)
        {
            Boolean rslt = true;
            // The timeout applies to each single wait for a message, not to a whole waypoint.
            int timeout = 10000; // timeout in ms for event to occur
            Mirovex.Core.Hardware.SpiMessageQueue events = null;
            ProfileManager pman;
            Dictionary<String, Segment> profilesLoaded = null;
            HashSet<String> profilesComplete;

            var status = new PathStatusEventArgs();
            
            try
            {
                // If traveling in reverse, reverse the order of waypoints 
                // and profiles to iterate through the path backwards
                if (reverse)
                {
                    // The reversal happens before ProfileManager is built, so the manager receives
                    // the profiles in the order they will run.
                    path.Waypoints.Reverse();
                    path.Profiles.ForEach(p => p.MotionProfiles.Reverse());
                }

                // profilesLoaded remembers the last segment started on each axis. profilesComplete
                // holds the axes of the current waypoint that have not yet reported.
                pman = new ProfileManager(this, path.Profiles);
                profilesLoaded = new Dictionary<String, Segment>();
                profilesComplete = new HashSet<String>();

                foreach (WayPoint w in path.Waypoints)
                {
                    #region "set up data across segments"

                    // Each waypoint gets a fresh queue, so events registered for earlier waypoints
                    // are not read here.
                    events = new Mirovex.Core.Hardware.SpiMessageQueue();
                    // add emo event handler
                    RegisterForEmoEvent(events);

                    foreach (Segment x in w.Segments)
                    {
                        // The Dictionary indexer throws KeyNotFoundException for an axis name that
                        // is not in the map, which ends the path through the catch block.
                        Axis axis = map[x.AxisName];

                        // register events for this axis
                        profilesComplete.Add(x.AxisName);
                        // Continuous segments wait for the "pc" event and all others for "cc",
                        // each formatted with the axis's bus index and node id.
                        if (x.Continuous)
                            _spi.RegisterForEvent(String.Format("M {0} {1} pc", axis.CanBusIndex, axis.ID), ref events);
                        else
                            _spi.RegisterForEvent(String.Format("M {0} {1} cc", axis.CanBusIndex, axis.ID), ref events);

                        // execute the motion
                        bool motionSuccess = true;

                        // move to start if profile not loaded
                        if (!profilesLoaded.TryGetValue(x.AxisName, out var lastLoadedSegment))
                        {
                            // An axis with no segment started yet on this path is moved straight
                            // to the segment's location, using the segment's own speed and
                            // acceleration.
                            motionSuccess = MoveToAdvanced(x.AxisName, x.location, "", false, x.Speed, x.Acceleration, x.Acceleration);
                        }
                        // load next profile onto continuous path
                        else if (!lastLoadedSegment.Continuous)
                        {
                            // After a non-continuous segment, a continuous segment runs the axis's
                            // next stored profile through the ProfileManager.
                            if (x.Continuous)
                            {
                                motionSuccess = pman.ExecuteNextProfileForAxis(x.AxisName, reverse);
                            }
                            // shouldn't happen
                            else if (reverse)
                            {
                                // In reverse, this move uses the speed and acceleration of the
                                // previously loaded segment rather than this segment's values.
                                motionSuccess = MoveToAdvanced(x.AxisName, x.location, "", false, lastLoadedSegment.Speed, lastLoadedSegment.Acceleration, lastLoadedSegment.Acceleration);
                            }
                            // move to waypoint start if profile was not found
                            else
                            {
                                motionSuccess = MoveToAdvanced(x.AxisName, x.location, "", false, x.Speed, x.Acceleration, x.Acceleration);
                            }
                        }

                        // If the previous segment on this axis was continuous, none of the
                        // branches above ran and motionSuccess is still true. No command is sent
                        // for this segment in that case, and only its event is awaited.
                        if (!motionSuccess)
                        {
                            throw new CoreException(ErrorCode.FailedRequestedMove, SubsystemCode.InstrumentController, "Failed to execute motion for axis " + x.AxisName);
                        }

                        // update profiles loaded for this axis
                        profilesLoaded[x.AxisName] = x;

                        // A stubbed axis has no board to send its event, so it is delivered here.
                        if (AxisIsStubbed(axis))
                            _spi.DeliverEvent(axis.Address.SpiDeviceId, String.Format(x.Continuous ? "M {0} {1} pc" : "M {0} {1} cc", axis.CanBusIndex, axis.ID), null);
                    }
                    #endregion

                    #region "wait for profile events"
                    // Each message removes at most one axis, so the loop runs until every axis of
                    // this waypoint has reported. A single wait that times out ends the path with
                    // FailedRequestedMove.
                    while (profilesComplete.Any())
                    {
                        Hardware.SpiMessage eventMessage = _spi.WaitForMessage(events, timeout, String.Empty);
                        if (eventMessage == null)
                        {
                            throw new CoreException(ErrorCode.FailedRequestedMove, SubsystemCode.InstrumentController, $"Timeout waiting for motion event on Waypoint {w.TeachpointName}");
                        }
                        ThrowIfIsEMOEvent(eventMessage.message, SubsystemCode.Pathing);

                        NodeAddress nodeAddress;
                        // A message that does not parse into a motor node address fails the path
                        // rather than being skipped.
                        if (!ParseNodeAddressEventMessage(eventMessage.deviceId, eventMessage.message, "M {0} {1} cc", 1, NodeType.Motor, out nodeAddress))
                        {
                            throw new CoreException(ErrorCode.FailedRequestedMove, SubsystemCode.InstrumentController, $"Failed to parse event: {eventMessage.message}");
                        }

                        // check if we are actually concerned by this event yet
                        var axis = ConfigController.GetAxisByAddress(nodeAddress);
                        // Events from axes outside this waypoint, and repeats from an axis already
                        // removed, are ignored and the wait goes on.
                        if (axis == null || !profilesComplete.Contains(axis.Name)) continue;
                        profilesComplete.Remove(axis.Name);

                        // lookup which profile this event corresponds to
                        Segment recieved = profilesLoaded[axis.Name];

                        // For a continuous segment, the ProfileManager is told that this axis has
                        // finished its current segment.
                        if (recieved.Continuous) pman.UpdateSegComplete(axis.Name);

                        // generate events from this running path
                        if (!suppressNotify)
                        {
                            if (!String.IsNullOrWhiteSpace(recieved.EventScript))
                            {
                                GenerateEvent("Pathing", recieved.EventScript);
                            }

                            if (!String.IsNullOrWhiteSpace(recieved.Notify))
                            {
                                // The notify is sent on a task so the wait loop keeps reading
                                // events. recieved is declared inside the loop, so each task sends
                                // the notify of its own segment.
                                Task.Run(() => EventSystem.SendPathNotify(new PathNotifyEventArgs() { NotifyString = recieved.Notify }));
                            }
                        }
                    }
                    #endregion
                    // remove the event handlers
                    _spi.DeregisterForEvent(events);
                }
            }
            catch (Exception err)
            {
                // Stop all motion if a path fails
                try 
                {
                    // A failing path stops all motion. Exceptions from the stop itself are
                    // swallowed so that the path's own error is the one reported.
                    MotionStop();
                }
                catch
                {
                    // If the stop command times out, the controller is not operating in an automated way
                    // so there is nothing that pc should do at this point
                }
                rslt = false;
                // LogPathingException returns the CoreException whose message goes into the
                // status. The error is reported through the status event rather than rethrown.
                var coreError = LogPathingException($"executePathDefinition {path?.Qualifier}", err);
                status.ErrorMessage = coreError.Message;
            }
            finally
            {
                // remove the event handlers
                if (events != null) _spi.DeregisterForEvent(events);

                // profilesLoaded is null only if the failure came before it was created. Otherwise
                // every axis that started a segment gets its DefaultVelocity and
                // DefaultAcceleration back, whether the path finished or failed.
                if(profilesLoaded != null)
                {
                    // Reset all axes to their default velocity and acceleration
                    foreach (var axisName in profilesLoaded.Keys.ToList())
                    {
                        var axis = ConfigController.GetAxis(axisName);
                        SetAxisMotion(axis, axis.DefaultVelocity, axis.DefaultAcceleration);
                    }
                }

                // The status is sent once per run, from here. PathComplete is false whenever the
                // catch block ran, and ErrorMessage holds the message it set.
                status.PathName = path?.Qualifier;
                status.PathComplete = rslt;
                EventSystem.SendPathStatus(status);
                Logger.WriteTrace(EventIDs.InstrumentCommand, $"Path {status.PathName} done");
            }

            return rslt;
        }

        #endregion
    }
}
