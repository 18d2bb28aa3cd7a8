/*
 * Builds and sends text commands for axes on a CAN bus to set up position-based motion events,
 * configure and read encoders, find which teachpoints match the current axis positions, and switch
 * path profiles. Most public methods look up the axis by name and return early or use simulated
 * counters when it is stubbed. They then convert millimetres or microns to microsteps and send a
 * "can {bus} {id} <cmd>" string through SendMotionCommandWaitForResponse or
 * SendReceiveMotorCommand. Most failures, thrown or caught, end in ThrowMotionException. Two
 * pieces of shared state link the methods. WriteMotionEvent and the clear and reset methods keep
 * simulatedTriggerAxisName and its two counters, which the trigger-count queries read back.
 * HasEncoder and UsingEncoder fill _AxisEncoderHomeOffset, which must hold an entry for the axis
 * before any encoder reading can be converted to axis reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using EventIDs = Mirovex.Core.NLog.EventIDs;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController
    {
        #region Motion Triggers Section

        // Event Handling Commands 
        public bool AddMotionTrigger(string axisName, double triggerPositionInMicrons, string relativeNamedPos)
        {
            // Converts microns to millimetres and then to steps through ConvertPositionToSteps,
            // relative to the named position. A false result from WriteMotionEvent becomes a
            // CoreException, and that exception, like any other error here, is passed on to
            // ThrowMotionException.
            bool bRet = true;
            double destPosInCount = 0.0;
            int posInSteps = 0;
            try
            {
                Axis axis = ConfigController.GetAxis(axisName);
                // For example, 2500 microns becomes 2.5 mm.
                double destPos = triggerPositionInMicrons / 1000.0;

                posInSteps = ConvertPositionToSteps(axis, destPos, relativeNamedPos, ref destPosInCount, false);
                bRet = WriteMotionEvent(axisName, posInSteps);
                if (!bRet)
                {
                    throw new CoreException(ErrorCode.motionTriggerError, SubsystemCode.motion, "Failed to write motion event location " +
                        $"{posInSteps} steps {triggerPositionInMicrons} um", EventIDs.uiEvent, ErrorSeverity.recoverable);
                }

            }
            catch (Exception ex)
            {
                ThrowMotionException("AddMotionTrigger", ex, axisName);
            }
            return bRet;
        }


        /// <summary>
        /// Returns how many motion events are set on the axis. For a stubbed axis this is the
        /// simulated count, but only when the axis is the one WriteMotionEvent last tracked; any
        /// other stubbed axis reads 0. A real axis is queried with "?I", and any reply other than
        /// ackData is raised as a send error.
        /// </summary>
        public int GetTotalMotionTriggers(string axisName)
        {
            int retValue = 0; // num of events for an axis

            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                if (axisName == this.simulatedTriggerAxisName)
                    retValue = this.numSimulatedMotionTriggersSet;
            }
            else
            {
                try
                {
                    // The template's {0} and {1} placeholders are handed to
                    // SendReceiveMotorCommand together with axis.Address.
                    string strReceived = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?I");

                    var respType = parseIntegerCommandResponse(strReceived, out retValue, 1);
                    if (respType != CommandResponse.ackData)
                        throw new CoreException(ErrorCode.motionSendError, SubsystemCode.motion, strReceived);
                }
                catch (Exception ex)
                {
                    ThrowMotionException("GetTotalMotionTriggers", ex, axisName);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Same pattern as GetTotalMotionTriggers, but with the "?N" query and the simulated
        /// triggered count. WriteMotionEvent resets that count to zero on every write, and nothing
        /// in these methods increments it.
        /// </summary>
        public int GetTotalMotionEventsTriggered(string axisName)
        {
            int retValue = 0; // num of events for an axis

            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                if (axisName == this.simulatedTriggerAxisName)
                    retValue = this.numSimulatedMotionTriggersTriggered;
            }
            else
            {
                try
                {
                    string strReceived = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?N");

                    var respType = parseIntegerCommandResponse(strReceived, out retValue, 1);
                    if (respType != CommandResponse.ackData)
                        throw new CoreException(ErrorCode.motionSendError, SubsystemCode.motion, strReceived);
                }
                catch (Exception ex)
                {
                    ThrowMotionException("GetTotalMotionEventsTriggered", ex, axisName);
                }
            }
            return retValue;
        }

        // Set C8 events at given positions, with the start position at triggerPositionInMicrons[0] and final position
        //   at triggerPosition[length - 1]
        // Calling this function will clear all previously set C8 event triggers.
        private bool SetMotionTriggers(string axisName, double[] triggerPositionsInMicrons)
        {
            // Each micron value is divided by 1000 and scaled by MicrostepsPerMM, and the (int)
            // cast truncates toward zero. With 400 microsteps per mm, 1234 microns gives 493.6,
            // which becomes 493. An empty array writes nothing and returns true.
            bool ret = true;

            int steps = 0;
            try
            {
                Axis axis = ConfigController.GetAxis(axisName);

                foreach (var triggerPos in triggerPositionsInMicrons)
                {
                    steps = (int)(axis.MicrostepsPerMM * (triggerPos / 1000.0));
                    ret = WriteMotionEvent(axisName, steps);
                    if (!ret)
                    {
                        throw new CoreException(ErrorCode.motionTriggerError, SubsystemCode.motion, "Failed to write motion event location in steps: " + steps, EventIDs.uiEvent, ErrorSeverity.recoverable);
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowMotionException("SetMotionTriggers", ex, axisName);
            }
            return ret;
        }

        /// <summary>
        /// Set a sequence of exact positions that will generate events on particular places.
        /// This is essentially setting a continuous set of motion triggers at the specified positions and will generate exactly one edge on
        /// every motion trigger position.
        /// </summary>
        public bool SetExactMotionEvents(string axisName, double startPosMM, double stopPosMM, double intervalMM)
        {
            // Returns false without sending anything for a stubbed axis, a non-positive interval
            // or a non-positive scale. Because of the short-circuit, the stubbed check runs before
            // axis.MicrostepsPerMM is read.
            bool good = true;
            if (AxisIsStubbedEx(axisName, out Axis axis) || intervalMM <= 0 || axis.MicrostepsPerMM <= 0)
                return false;
            try
            {
                double scale = axis.MicrostepsPerMM;

                // The position is kept in millimetres and turned into steps again after each
                // increment, so step rounding does not build up over many events. Convert.ToInt32
                // rounds to the nearest step, unlike the truncating casts in SetMotionEvents.
                double value = startPosMM;
                int pos = Convert.ToInt32(scale * startPosMM);
                int stopPos = Convert.ToInt32(scale * stopPosMM);

                // Equal start and stop write exactly one event.
                if (startPosMM == stopPosMM)
                {
                    bool result = WriteMotionEvent(axisName, pos);
                    if (!result) throw new CoreException(ErrorCode.motionTriggerError, SubsystemCode.motion, "Failed to write motion event location in steps: " + pos, EventIDs.uiEvent, ErrorSeverity.recoverable);
                }
                else
                {             // Write all motion events
                    // Negating the interval for a descending range keeps the failsafe count
                    // positive and selects the ">=" loop test.
                    if (startPosMM > stopPosMM) intervalMM *= -1;
                    // The limit is 1.5 times the expected event count. With scale 400, start 0,
                    // stop 1 and interval 0.25, it is 6, and the loop writes steps 0, 100, 200,
                    // 300 and 400. Because of the post-decrement, the throw would come only on an
                    // eighth write.
                    int failsafe = (int)((stopPosMM - startPosMM) / intervalMM * 1.5);

                    while (intervalMM < 0 ? pos >= stopPos : pos <= stopPos)
                    {
                        good = WriteMotionEvent(axisName, pos);
                        value += intervalMM;
                        pos = Convert.ToInt32(scale * value);
                        if (!good || (failsafe--) < 0)
                            throw new CoreException(ErrorCode.motionTriggerError, SubsystemCode.motion, "Failed to write motion event location in steps: " + pos, EventIDs.uiEvent, ErrorSeverity.recoverable);
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowMotionException("SetExactMotionEvents", ex, axisName);
            }
            return good;
        }

        /// <summary>
        /// Set multiple C8 events starting at startInMillimeters, incrementing by intervalMillimeters and ending at stopInMillimeters 
        /// </summary>
        /// <param name="startInMillimeters">Trigger start position in millimeters</param>
        /// <param name="stopInMillimeters">Trigger end position in millimeters</param>
        /// <param name="intervalMillimeters">Distance between triggers in millimeters</param>
        public bool SetMotionEvents(string axisName, double startInMillimeters, double stopInMillimeters, double intervalMillimeters)
        {
            // A stubbed axis returns true at once and, unlike WriteMotionEvent, leaves the
            // simulated counters untouched.
            bool ret = true;
            int triggerPos;
            if (AxisIsStubbedEx(axisName, out Axis axis))
                return ret;

            try
            {
                // The casts truncate toward zero. With 1000 steps per mm, 0.2999 mm gives an
                // interval of 299 steps.
                int startPos = (int)(axis.MicrostepsPerMM * startInMillimeters);
                int stopPos = (int)(axis.MicrostepsPerMM * stopInMillimeters);
                int interval = (int)(axis.MicrostepsPerMM * intervalMillimeters);
                // An ascending range is set with one start event plus a repeat distance (ES) and a
                // count (EN). A false result from any of these three writes skips the rest and is
                // returned as false, with no exception.
                if (startPos < stopPos)
                {
                    // Integer division sets the count. For start 0, stop 1000 and interval 300 it
                    // is 3 + 1 = 4 events, at 0, 300, 600 and 900. An interval that truncates to
                    // zero steps throws DivideByZeroException here, which reaches
                    // ThrowMotionException.
                    int numEvents = ((stopPos - startPos) / interval) + 1;

                    ret = WriteMotionEvent(axisName, startPos);
                    if (ret)
                    {
                        ret = WriteEventDistance(axis, interval);
                        if (ret)
                        {
                            ret = WriteNumberOfMotionEvents(axis, numEvents);
                        }
                    }
                }
                else // descending
                {
                    // The descending loop writes the start first and then each interval below it,
                    // down to and including the stop; equal start and stop write a single event.
                    if (interval <= 0 && startPos != stopPos)
                    {
                        throw new CoreException(ErrorCode.motionTriggerError, SubsystemCode.motion, "Invalid motion event interval in steps: " + interval, EventIDs.uiEvent, ErrorSeverity.recoverable);
                    }
                    // For start 1000, stop 0 and interval 300, events are written at 1000, 700,
                    // 400 and 100.
                    triggerPos = startPos;
                    while (triggerPos >= stopPos)
                    {
                        ret = WriteMotionEvent(axisName, triggerPos);
                        if (!ret)
                        {
                            throw new CoreException(ErrorCode.motionTriggerError, SubsystemCode.motion, "Failed to write motion event location in steps: " + triggerPos, EventIDs.uiEvent, ErrorSeverity.recoverable);
                        }
                        if (interval <= 0)
                            break;
                        triggerPos -= interval;
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowMotionException("SetMotionEvents", ex, axisName);
            }
            return ret;
        }

        // Send a motion event position in steps over to the motor
        private bool WriteMotionEvent(string axisName, int positionInSteps)
        {
            // For a stubbed axis, each write adds one to the simulated set count and zeroes the
            // triggered count. Writing to a different stubbed axis starts the set count over for
            // that axis.
            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                if (axisName != this.simulatedTriggerAxisName)
                {
                    this.numSimulatedMotionTriggersSet = 0; // Reset the count only when the axis has changed
                    this.simulatedTriggerAxisName = axisName;
                }
                this.numSimulatedMotionTriggersSet++;
                this.numSimulatedMotionTriggersTriggered = 0;
            }
            // The command is built even when the axis is stubbed (the send then skips it); the
            // position is sent in hexadecimal, e.g. 4000 steps goes out as "EAFA0".
            string formatString = $"can {axis.CanBusIndex} {axis.ID} EA{positionInSteps:X}";
            // A negative position is formatted by "X" as 32-bit two's complement, so -1 goes out
            // as "EAFFFFFFFF".
            return SendMotionCommandWaitForResponse(axis, formatString);
        }

        // The ES command tells the motor to repeat the C8 event every n microsteps 
        private bool WriteEventDistance(Axis axis, int distanceInSteps)
        {
            // The distance is sent in hexadecimal, so 20 steps becomes "ES14".
            string formatString = $"can {axis.CanBusIndex} {axis.ID} ES{distanceInSteps:X}";
            return SendMotionCommandWaitForResponse(axis, formatString);
        }

        /// <summary>
        /// Unlike EA and ES, the count is formatted in decimal, so 20 events becomes "EN20".
        /// </summary>
        private bool WriteNumberOfMotionEvents(Axis axis, int numberOfEvents)
        {
            string formatString = $"can {axis.CanBusIndex} {axis.ID} EN{numberOfEvents}";
            return SendMotionCommandWaitForResponse(axis, formatString);
        }

        /// <summary>
        /// Clear all previously set C8 event triggers 
        /// </summary>
        public bool ClearMotionTriggers(string axisName)
        {
            // The simulated state is cleared only when this stubbed axis is the tracked one. The
            // "EC" command is then built and sent whether or not the axis is stubbed.
            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                if (axisName == this.simulatedTriggerAxisName)
                {
                    this.simulatedTriggerAxisName = null;
                    this.numSimulatedMotionTriggersSet = 0;
                    this.numSimulatedMotionTriggersTriggered = 0;
                }
            }
            string formatString = $"can {axis.CanBusIndex} {axis.ID} EC";
            bool bRet = false;
            try
            {
                bRet = SendMotionCommandWaitForResponse(axis, formatString);
            }
            catch (Exception ex)
            {
                ThrowMotionException("ClearMotionTriggers", ex, axisName);
            }
            return bRet;
        }

        /// <summary>
        /// Follows the same stub handling and send pattern as ClearMotionTriggers, but sends "ER".
        /// </summary>
        public bool ResetMotionEvents(string axisName)
        {
            if (AxisIsStubbedEx(axisName, out Axis axis))
            {
                if (axisName == this.simulatedTriggerAxisName)
                {
                    this.simulatedTriggerAxisName = null;
                    this.numSimulatedMotionTriggersSet = 0;
                    this.numSimulatedMotionTriggersTriggered = 0;
                }
            }
            string formatString = $"can {axis.CanBusIndex} {axis.ID} ER";
            bool bRet = false;
            try
            {
                bRet = SendMotionCommandWaitForResponse(axis, formatString);
            }
            catch (Exception ex)
            {
                ThrowMotionException("ResetMotionEvents", ex, axisName);
            }
            return bRet;
        }

        /// <summary>
        /// No stub check is made here. GetAxis runs outside the try block, so an error from it is
        /// not passed through ThrowMotionException.
        /// </summary>
        public bool PauseMotionEvents(string axisName)
        {
            bool bRet = false;
            Axis axis;

            axis = ConfigController.GetAxis(axisName);
            string formatString = $"can {axis.CanBusIndex} {axis.ID} EP";
            try
            {
                bRet = SendMotionCommandWaitForResponse(axis, formatString);
            }
            catch (Exception ex)
            {
                ThrowMotionException("PauseMotionEvents", ex, axisName);
            }
            return bRet;
        }

        /// <summary>
        /// The counterpart of PauseMotionEvents, sending "EU" with the same stub handling and
        /// exception handling.
        /// </summary>
        public bool UnpauseMotionEvents(string axisName)
        {
            bool bRet = false;
            Axis axis;

            axis = ConfigController.GetAxis(axisName);
            string formatString = $"can {axis.CanBusIndex} {axis.ID} EU";
            try
            {
                bRet = SendMotionCommandWaitForResponse(axis, formatString);
            }
            catch (Exception ex)
            {
                ThrowMotionException("UnpauseMotionEvents", ex, axisName);
            }
            return bRet;
        }
        #endregion
        /// <summary>
        /// A stubbed axis returns true. The "Arm" command goes over the SPI link rather than the
        /// motor command path, and it carries the step count in decimal and has no "can" prefix.
        /// timeoutInMs is used only when blocking is true and the send succeeded.
        /// </summary>
        public bool ArmEventTrigger(string axisName, int steps, bool blocking, int timeoutInMs)
        {
            bool result = true;
            if (AxisIsStubbedEx(axisName, out Axis axis))
                return result;

            string strReceived = string.Empty;
            try
            {

                string cmd = $"Arm {axis.CanBusIndex} {axis.ID} {steps}";
                // The 2000 here is a fixed timeout argument to the SPI call, separate from
                // timeoutInMs.
                result = _spi.SendReceiveISOSPICommand(cmd, out strReceived, 2000);

                // We wait for the axis to reach the desired position
                if (blocking & result)
                    result = MotionWaitEventGivenAxis(axisName, timeoutInMs);
            }
            catch (Exception ex)
            {
                ThrowMotionException("ArmEventTrigger", ex, axisName);
            }
            return result;
        }

        #region Encoders

        /// <summary>
        /// Set encoder type
        /// </summary>
        public bool SetEncoderType(string axisName, int type)
        {
            bool bRet = true;
            if (AxisIsStubbedEx(axisName, out Axis axis))
                return true;
            try
            {
                // The type follows a lowercase 'c'. ResetAxisEncoder sends an uppercase "C", and
                // the two must not be confused.
                string formatString = $"can {axis.CanBusIndex} {axis.ID} c{type}";
                bRet = SendMotionCommandWaitForResponse(axis, formatString);
                // The trace is written even when the send returned false. A type outside
                // EncoderType prints as its number.
                Logger.WriteTraceNonBlocking(EventIDs.motorCommand, "Axis " + axisName + " encoder set to: " + ((EncoderType)type).ToString());
            }
            catch (Exception ex)
            {
                ThrowMotionException("SetEncoderType", ex, axisName);
            }
            return bRet;
        }

        /// <summary>
        /// A stubbed axis returns the configured encoder type. A real axis is asked with "?U", and
        /// a non-ackData reply raises a send error.
        /// </summary>
        public int GetEncoderType(string axisName)
        {
            int type = 0;

            if (AxisIsStubbedEx(axisName, out Axis axis))
                return (int)axis.Encoder;
            try
            {
                string strReceived = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?U");

                var respType = parseIntegerCommandResponse(strReceived, out type, 1);
                if (respType != CommandResponse.ackData)
                    throw new CoreException(ErrorCode.motionSendError, SubsystemCode.motion, strReceived);
            }
            catch (Exception ex)
            {
                ThrowMotionException("GetEncoderType", ex, axisName);
            }
            return type;
        }

        /// <summary>
        /// @brief Asks if an axis has an encoder
        /// @param axisName  Named axis associated to motion controller
        /// </summary>
        public bool AxisHasEncoder(string axisName)
        {
            bool hasEncoder = false;
            if (AxisIsStubbedEx(axisName, out Axis axis))
                return axis.HasEncoder;
            // HasEncoder also records the home offset. If the type reported by the controller
            // differs from the configured type, the configured type is written back, so this call
            // brings the controller into line with the configuration.
            if (HasEncoder(axis))
            {
                if (GetEncoderType(axisName) != (int)axis.Encoder)
                {
                    SetEncoderType(axisName, (int)axis.Encoder);
                }
                hasEncoder = true;
            }
            return hasEncoder;
        }

        /// <summary>
        /// When AbsoluteHomeLocation is a number, its encoder-unit value overwrites the cached
        /// offset for the axis. The result is true only when the axis is configured with an encoder
        /// and an offset entry exists, which may be left over from an earlier call.
        /// </summary>
        private bool HasEncoder(Axis axis)
        {
            if (axis is null) return false;
            if (!double.IsNaN(axis.AbsoluteHomeLocation))
            {
                int homePos = EncoderUtil.ToEncoderUnits(axis.Encoder, axis.AbsoluteHomeLocation);
                _AxisEncoderHomeOffset[axis.Name] = homePos;
            }
            return axis.HasEncoder && _AxisEncoderHomeOffset.ContainsKey(axis.Name);
        }

        /// <summary>
        /// Caches the home offset the same way HasEncoder does, but checks axis.UsingEncoder
        /// instead of HasEncoder. WhereAreWe uses it to choose between an encoder reading and the
        /// motor position.
        /// </summary>
        private bool UsingEncoder(Axis axis)
        {
            bool usingEncoder = false;
            if (axis is null) return false;
            if (!double.IsNaN(axis.AbsoluteHomeLocation))
            {
                int homePos = EncoderUtil.ToEncoderUnits(axis.Encoder, axis.AbsoluteHomeLocation);
                _AxisEncoderHomeOffset[axis.Name] = homePos;
            }
            if (axis is not null)
            {
                usingEncoder = axis.UsingEncoder && this._AxisEncoderHomeOffset.ContainsKey(axis.Name);
            }
            return usingEncoder;
        }

        /// <summary>
        /// Return the position in millimeters reported by an encoder on a given axis using the cached encoder value on the controller
        /// for the last read.  In practice the ?W command reports the last known value unless the Y command reports an encoder read
        /// error, in which case a stall detect is re-run to determine an encoder value.  This means the last value is generally stale
        /// by the time the call is made because the position is directly available from coordinate motion commands.  As such, this
        /// function is used for diagnostic information or verification instead.
        /// </summary>
        /// <param name="axisName">Assigned name of the axis with encoder.</param>
        /// <param name="toAxisRef">@true to return the axis position and @false to return the raw encoder units</param>
        public double ReadEncoderPosition(string axisName, bool toAxisRef)
        {
            double encoderPos = 0;

            // A stubbed axis reports its commanded position instead of an encoder reading.
            if (AxisIsStubbedEx(axisName, out Axis axis))
                return GetCommandedPosition(axisName);
            try
            {
                // Converting to axis reference needs a home offset cached by HasEncoder or
                // UsingEncoder. Without one, the exception below is raised and passed to
                // ThrowMotionException.
                if (toAxisRef && this._AxisEncoderHomeOffset.ContainsKey(axisName))
                {
                    encoderPos = this.readEncoderPosition(axis, true);
                }
                else if (!toAxisRef)
                {
                    encoderPos = this.readEncoderPosition(axis, false);
                }
                else
                {
                    throw new Exception("Cannot translate to axis reference: Absolute home position not defined");
                }
                Logger.WriteTraceNonBlocking(EventIDs.motorCommand.ToString(), $"Encoder Read: {encoderPos:0.000}");
            }
            catch (Exception ex)
            {
                ThrowMotionException("ReadEncoderPosition", ex, axisName);
            }
            return encoderPos;
        }

        /// <summary>
        /// Reads "?W". If the read fails, any error code other than Normal is logged and handled
        /// before the method throws encoderReadError. A system error message is decoded from the
        /// "?Y" status and printed to the console. Any other error code resets the encoder. On
        /// success the hex reply is returned as raw bits when asBits is set, and otherwise
        /// converted to axis reference or axis units.
        /// </summary>
        private double readEncoderPosition(Axis axis, bool toAxisRef, bool asBits = false)
        {
            double encPos = 0;
            string encCmd = $"can {axis.CanBusIndex} {axis.ID} ?W";
            if (!QueryMotionDataCommandWaitForResponseGetErr(axis, encCmd, out string encResp, out string encErr))
            {
                // Check encoder status from "Y" command
                if (EncoderUtil.IsEncoderError(encErr, out EncoderErrorCode errCode) && errCode != EncoderErrorCode.Normal)
                {
                    Logger.WriteErrorNonBlocking(EventIDs.motorCommand, $"{axis.Name} encoder error: {encErr} {errCode}");

                    if (errCode == EncoderErrorCode.SystemErrorMessage)
                    {
                        // The status is read as an int and cast to uint so that EncoderUtil can
                        // decode it as a bit field.
                        string errMessage = EncoderUtil.ReadStatus(axis.Encoder, (uint)this.readEncoderStatus(axis));
                        Console.WriteLine(errMessage);

                    }
                    else
                    {
                        ResetAxisEncoder(axis);
                    }
                }
                throw new CoreException(ErrorCode.encoderReadError, SubsystemCode.motion, $"{axis.Name}: Error reading encoder", ErrorSeverity.recoverable);
            }
            parseHexCommandResponse(encResp, out int encPosInBits);
            if (!asBits)
            {
                encPos = (toAxisRef) ? encToAxisRef(axis, encPosInBits) : EncoderUtil.ToAxisUnits(axis.Encoder, encPosInBits);
            }
            else
                encPos = encPosInBits;
            return encPos;
        }

        /// <summary>
        /// Convert an encoder position in bits to axis reference units using axis configuration.
        /// </summary>
        /// <param name="axis">Axis to use for conversion</param>
        /// <param name="posBits">Encoder position in bits</param>
        /// <returns>Position in axis reference units</returns>
        private double encToAxisRef(Axis axis, int posBits)
        {
            // The cached home offset and the PositiveEncoderReference direction flag are both
            // passed to EncoderUtil. Without an offset for the axis name, the conversion throws
            // encoderParameterError.
            if (!this._AxisEncoderHomeOffset.TryGetValue(axis.Name, out int refPI))
            {
                throw new CoreException(ErrorCode.encoderParameterError, SubsystemCode.motion, axis.Name + " encoder coversion failed: 0 reference not established.");
            }
            return EncoderUtil.ToAxisReference(axis.Encoder, posBits, refPI, axis.PositiveEncoderReference);
        }

        /// <summary>
        /// Determine error from last known location in steps.
        /// </summary>
        private int getExactRelativeSteps(Axis axis, int absoluteSteps)
        {
            // Returns the target minus the step position derived from the encoder. If the target
            // is 5000 steps and the encoder position converts to 4980 steps, the result is 20.
            // Encoder read errors propagate, because there is no try block.
            double commandPositionMM = 0;
            double currentPositionInMillimeters = readEncoderPosition(axis, true);
            int actRelSteps = absoluteSteps - this.ConvertPositionToSteps(axis, currentPositionInMillimeters, "", ref commandPositionMM, false);
            Logger.WriteDebugNonBlocking("", $"{axis.Name} Read: {currentPositionInMillimeters:0.000}");
            return actRelSteps;
        }

        /// <summary>
        /// Move axis to the axis position determined by the last encoder read.
        /// </summary>
        /// <returns>Position in mm</returns>
        private double correctAxisPosition(Axis axis)
        {
            // Converts the encoder reading in axis reference to steps and sends them in decimal
            // after "J". The millimetre reading is returned; the send result is not checked.
            double commandPositionMM = 0;
            double currentPositionInMillimeters = readEncoderPosition(axis, true);
            int steps = ConvertPositionToSteps(axis, currentPositionInMillimeters, "", ref commandPositionMM, false);
            string formatString = $"can {axis.CanBusIndex} {axis.ID} J{steps}";
            SendMotionCommandWaitForResponse(axis, formatString);
            return currentPositionInMillimeters;
        }

        private void setAxisPosition(Axis axis, double newPosMM)
        {
            // Uses the same "J" command as correctAxisPosition, but with a position the caller
            // supplies instead of an encoder reading.
            double commandPositionMM = 0;
            int steps = ConvertPositionToSteps(axis, newPosMM, "", ref commandPositionMM, false);
            string formatString = $"can {axis.CanBusIndex} {axis.ID} J{steps}";
            SendMotionCommandWaitForResponse(axis, formatString);
        }

        private bool sendEncoderCommandSetZeroPosition(Axis axis)
        {
            // Builds the command through FormatCommand and axis.Address, where the other methods
            // put CanBusIndex and ID into the string directly.
            string formatString = FormatCommand(axis.Address, "can {0} {1} Z");
            return SendMotionCommandWaitForResponse(axis, formatString);
        }

        private void ResetAxisEncoder(Axis axis)
        {
            // Checks axis.Stubbed directly, because this method receives an Axis rather than a
            // name.
            if (axis.Stubbed)
                return;
            System.Console.WriteLine(axis.Name + " encoder reset");
            string formatString = $"can {axis.CanBusIndex} {axis.ID} C";
            try
            {
                SendMotionCommandWaitForResponse(axis, formatString);
            }
            catch (Exception ex)
            {
                ThrowMotionException("ResetAxisEncoder", ex, axis.Name);
            }
        }

        /// <summary>
        /// A stubbed axis reports a status of 0. Otherwise the raw "?Y" status from
        /// readEncoderStatus is returned, and errors go through ThrowMotionException.
        /// </summary>
        public int GetEncodersLastStatus(string axisName)
        {
            int encoderStatus = 0;
            if (AxisIsStubbedEx(axisName, out Axis axis))
                return encoderStatus;

            try
            {
                encoderStatus = readEncoderStatus(axis);
            }
            catch (Exception ex)
            {
                ThrowMotionException("GetEncodersLastStatus", ex, axisName);
            }
            return encoderStatus;
        }

        /// <summary>
        /// An axis without a configured encoder throws before the try block. The "?Y" reply is
        /// parsed as hexadecimal, and any reply other than ackData raises encoderReadError.
        /// </summary>
        private int readEncoderStatus(Axis axis)
        {
            int encoderStatus = 0;
            if (!axis.HasEncoder)
            {
                throw new CoreException(ErrorCode.encoderConfigError, SubsystemCode.motion, "Encoder not configured on axis " + axis.Name + ".");
            }
            try
            {
                string strReceived = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?Y");

                var retVal = parseHexCommandResponse(strReceived, out encoderStatus);
                if (retVal != CommandResponse.ackData)
                    throw new CoreException(ErrorCode.encoderReadError, SubsystemCode.motion, "Error reading encoder status on axis " + axis.Name + ".");
            }
            catch (Exception ex)
            {
                ThrowMotionException("readEncoderStatus", ex, axis.Name);
            }
            return encoderStatus;
        }

        /// <summary>
        /// Collects every configured axis name in configuration order and hands the list to
        /// WhereAreWe.
        /// </summary>
        public List<Teachpoint> WhereAmI(double tolerence = Double.NaN)
        {
            List<string> axesAxisNames = new List<string>(ConfigController.AxisParameters.Axes.Select(x => x.Name));

            return (this.WhereAreWe(axesAxisNames, tolerence));
        }

        public List<Teachpoint> WhereAreWe(List<string> axes, double tolerance = double.NaN)
        {
            List<Mirovex.Core.Interface.Data.Teachpoint> returnList = null;
            List<AxisLocation> currentLocations = null;

            // A null list or an empty list is rejected before any position is read.
            if (axes is null) throw new ArgumentNullException("axes");
            if (!axes.Any()) throw new ArgumentException("No axes found in list", "axes");

            // Create collection of current Teachpoints accounting for axes that are stalled
            currentLocations = new List<AxisLocation>(axes.Count);
            foreach (var axisName in axes)
            {
                double currentPosInMM = 0;
                // A stubbed axis uses its commanded position. A real axis uses the encoder when
                // UsingEncoder allows it, and otherwise the motor's millimetre position. These
                // reads sit outside the try block, so their exceptions are not wrapped.
                if (!AxisIsStubbedEx(axisName, out Axis axis))
                {
                    currentPosInMM = UsingEncoder(axis) ? this.readEncoderPosition(axis, true) : GetPositionInMillimeters(axisName);
                }
                else
                {
                    currentPosInMM = GetCommandedPosition(axisName);
                }
                currentLocations.Add(new AxisLocation(axisName, currentPosInMM));
            }

            try
            {
                returnList = WhereAmIFromHere(currentLocations);
            }
            catch (Exception ex)
            {
                ThrowMotionException("WhereAmI", ex, "");
            }
            return returnList;
        }

        /// <summary>
        /// Returns the configured teachpoints, in configuration order, whose IsPointSetInRange
        /// accepts the given locations. If none match, the list is empty.
        /// </summary>
        private List<Teachpoint> WhereAmIFromHere(List<AxisLocation> locations)
        {

            var points = ConfigController.TeachpointParameters.Points;
            List<Teachpoint> returnList = new List<Teachpoint>(points.Count);

            if (locations is null) throw new ArgumentNullException("locations");
            returnList.AddRange(points.Where(p => p.IsPointSetInRange(locations)).Select(p => p));

            return returnList;
        }

        #endregion

        #region Pathing

        /// <summary>
        /// Raises pathing errors through ThrowAxisException, tagged with the pathCommand event ID.
        /// </summary>
        private void ThrowPathingException(string methodName, Exception ex, string axisName = "")
        {
            ThrowAxisException(EventIDs.pathCommand, methodName, ex, axisName);
        }

        /// <summary>
        /// Logs pathing errors through LogAxisException under the pathCommand event ID and returns
        /// the resulting Alert.
        /// </summary>
        private Alert LogPathingException(string methodName, Exception ex, string axisName = "")
        {
            return LogAxisException(EventIDs.pathCommand, methodName, ex, axisName);
        }

        /// <summary>
        /// Sends the profile number in decimal after "SW". The method returns true whenever the
        /// send does not throw. An exception becomes a pathing CoreException instead of going
        /// through ThrowMotionException.
        /// </summary>
        private bool SwitchToProfileNum(Axis axis, int profNum)
        {
            bool bRet = true;
            try
            {
                string formatString = $"can {axis.CanBusIndex} {axis.ID} SW{profNum}";
                SendMotionCommandWaitForResponse(axis, formatString);
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new CoreException(ErrorCode.pathingError, SubsystemCode.pathing, $"Error switching to path {profNum} on axis {axis.Name}: {ex.Message}", EventIDs.pathCommand, ErrorSeverity.recoverable);
            }
            return bRet;
        }

        private bool SetSegmentAcceleration(string axisName, double accel)
        {
            bool bRet = true;
            try
            {
                Axis axis = ConfigController.GetAxis(axisName);
                // The acceleration is scaled by MicrostepsPerMM, truncated and sent in
                // hexadecimal. For example, 50 × 400 = 20000, which goes out as "SA4E20".
                int accelInSteps = (int)(accel * axis.MicrostepsPerMM);
                string formatString = $"can {axis.CanBusIndex} {axis.ID} SA{accelInSteps:X}";
                SendMotionCommandWaitForResponse(axis, formatString);
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new CoreException(ErrorCode.pathingError, SubsystemCode.pathing, "Error setting segment acceleration: " + ex.Message, EventIDs.uiEvent, ErrorSeverity.recoverable);
            }
            return bRet;
        }

        #endregion
    }
}
