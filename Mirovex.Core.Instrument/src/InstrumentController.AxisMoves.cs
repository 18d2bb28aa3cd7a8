namespace Mirovex.Core.Instrument
{
	using Mirovex.Core.Daq;
	using Mirovex.Core.Hardware;
	using Mirovex.Core.IScript;
	using Mirovex.Core.Interface;
	using Mirovex.Core.Interface.Data;
	using Mirovex.Core.Interface.HardwareData;
	using Mirovex.Core.NLog;
	using Mirovex.Core.Script;
	using Mirovex.License;
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using System.Text;
	using System.Threading;
	
	public partial class InstrumentController : IInstrumentController, ICmdCoreServer
	{
        public double GetAxisTemperatureInCelcius(string axisName)
		{
			double temp = 0.0;

			Axis axis;
			if (AxisIsStubbedEx(axisName, out axis))
			{
				temp = 0.0;
			}
			else
			{
				try
				{

					string sRet = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?T");

					parseDoubleCommandResponse(sRet, out temp, 1);
				}
				catch (Exception ex)
				{
					ThrowMotionException("GetAxisTemperatureInCelcius", ex, axisName);
				}
			}

			return temp;
		}

		public double SetAxisSpeed(string axisName, double speed)
		{
			var axis = ConfigController.GetAxis(axisName);
			setAxisSpeed(axis, speed);
			return 0;
		}

		public double SetAxisAcceleration(string axisName, double accel)
		{
			var axis = ConfigController.GetAxis(axisName);
			setAxisAcceleration(axis, accel, false);
			return 0;
		}

		public double SetAxisDeceleration(string axisName, double decel)
		{
			var axis = ConfigController.GetAxis(axisName);
			setAxisAcceleration(axis, decel, true);
			return 0;
		}

		/// <summary>
		/// Acceleration and deceleration are set to the same value.
		/// </summary>
		private void SetAxisMotion(Axis axis, double speed, double accel)
		{
			setAxisSpeed(axis, speed);
			setAxisAcceleration(axis, accel, false);
			setAxisAcceleration(axis, accel, true);
		}

		private void setAxisSpeed(Axis axis, double speed)
		{
			try
			{
				// Max Velocity Check.
				if (speed > axis.MaxVelocity)
				{
					speed = axis.MaxVelocity;
				}

				var lastSpeedInfo = _lastAxisSpeedInfos.GetSpeedInfo(axis.Name);
				CoreLogger.WriteToLog(LogLevel.Trace, EventIDs.InstrumentController, $"setAxisSpeed Axis: {axis.Name}, value: {speed}, previous: {lastSpeedInfo.speed} ");
				// The last value sent is cached per axis so repeated identical settings cause no
				// bus traffic; the cache holds the clamped value.
				if (AboutEqual(lastSpeedInfo.speed, speed))
				{
					return;
				}

				// A conversion that yields zero or fewer steps falls back to the axis default
				// velocity.
				int velocity = ConvertPositionToSteps(axis, speed, string.Empty, ref speed, false);
				if (velocity <= 0)
				{
					velocity = ConvertPositionToSteps(axis, axis.DefaultVelocity, string.Empty, ref speed, false);
				}

				if (!AxisIsStubbed(axis))
				{
					SendReceiveMotorCommand(axis.Address, "can {0} {1} T{2}", velocity);
				}

				lastSpeedInfo.speed = speed;
			}
			catch (Exception e)
			{
				ThrowMotionException("setAxisSpeed", e);
			}
		}

		private void setAxisAcceleration(Axis axis, double accel, bool isDecel)
		{
			try
			{
				// Max Accel Check.
				if (accel > axis.MaxAcceleration)
				{
					accel = axis.MaxAcceleration;
				}

				var lastSpeedInfo = _lastAxisSpeedInfos.GetSpeedInfo(axis.Name);
				if (!isDecel)
					CoreLogger.WriteToLog(LogLevel.Trace, EventIDs.InstrumentController, $"setAxisAcceleration Axis: {axis.Name}, value: {accel}, previous: {lastSpeedInfo.accel} ");
				
				if (isDecel ? AboutEqual(lastSpeedInfo.decel, accel) 
							: AboutEqual(lastSpeedInfo.accel, accel))
				{
					return;
				}

				// As with speed, a non-positive step value falls back to the axis default
				// acceleration.
				int uaccel = ConvertPositionToSteps(axis, accel, string.Empty, ref accel, false);
				if (uaccel <= 0)
				{
					uaccel = ConvertPositionToSteps(axis, axis.DefaultAcceleration, string.Empty, ref accel, false);
				}

				// Lower-case 'a' sets deceleration and upper-case 'A' acceleration; the value is
				// sent in hexadecimal, unlike the decimal speed command.
				var commandFormat = isDecel ? "can {0} {1} a{2:X}"	// decel
									: "can {0} {1} A{2:X}"; // accel
				if (!AxisIsStubbed(axis))
				{
					SendReceiveMotorCommand(axis.Address, commandFormat, uaccel);
				}

				// The cache is updated even for stubbed axes, so a later identical request to a
				// stubbed axis is skipped as well.
				if (isDecel) 
					lastSpeedInfo.decel = accel;
				else 
					lastSpeedInfo.accel = accel;
			}
			catch (Exception e)
			{
				ThrowMotionException("setAxisAcceleration", e);
			}
		}

		public double SetAxisCurrent(string axisName, int current)
		{
			SendReceiveMotorCommand(nameof(SetAxisCurrent), axisName, "can {0} {1} Pc{2}", current);

			return 0;
		}

		public double SetAxisHoldCurrent(string axisName, int current)
		{
			SendReceiveMotorCommand(nameof(SetAxisHoldCurrent), axisName, "can {0} {1} Ph{2}", current);
			return 0;
		}

		public bool SetOverTravel(string axisName, int OverTravel)
		{
			bool isOk = true;
			// A negative over-travel is still sent, clamped to zero, and false reports that it was
			// clamped.
			if (OverTravel < 0)
			{
				OverTravel = 0;
				isOk = false;
			}

			SendReceiveMotorCommand(nameof(SetOverTravel), axisName, "can {0} {1} Po{2}", OverTravel);

			return isOk;
		}

		public bool SetStallThreshold(string axisName, string whichOne, int sg)
		{
			// Only the stall threshold types a, v, b and h are accepted, with a value from -63 to
			// 63; anything else returns false without sending.
			if ((whichOne != "a" && whichOne != "v" && whichOne != "b" && whichOne != "h") || sg > 63 || sg < -63)
				return false;

			SendReceiveMotorCommand(nameof(SetStallThreshold), axisName, "can {0} {1} DT{2}{3}", whichOne, sg);

			return true;
		}

		public bool ResetAxisParameters(string axisName)
		{
			return WriteAxisParametersToBoard(axisName);
		}

		/// <summary>
		/// Returns the last trigger position set by WaitForAxisPosition for any axis; axisName is
		/// not used.
		/// </summary>
		public double GetLastCommandedEventPosition(string axisName)
		{
			return LastTriggerPosition;
		}

		public bool WaitForAxisPosition(string axisName, double pos, string relativeNamedPos, double tolerance, int timeoutInMs)
		{
			bool isOk = false;
            Axis axis;
			if (AxisIsStubbedEx(axisName, out axis))
			{
				return true;
			}
			int commandedPos = 0;
			if (!string.IsNullOrEmpty(relativeNamedPos))
			{
				Teachpoint tPoint = ConfigurationController.GetTeachpoint(relativeNamedPos);
				if (tPoint != null)
				{
					AxisLocation axisLocation = tPoint.GetAxisLocation(axis.Name);
					if (axisLocation != null)
					{

						// The offset is added to or subtracted from the teachpoint location
						// depending on the axis direction; e.g. location 10 mm, pos 2 mm gives 12
						// mm or 8 mm, and with 1000 microsteps per mm the trigger is armed at
						// 12000 or 8000 steps.
						if (axis.PositiveOffsetDirection)
						{

							LastTriggerPosition = axisLocation.Location + pos;
							commandedPos = (int)(axis.MicrostepsPerMM * ((axisLocation.Location + pos)));
						}
						else
						{
							LastTriggerPosition = axisLocation.Location - pos;
							commandedPos = (int)(axis.MicrostepsPerMM * ((axisLocation.Location - pos)));
						}
					}
					else
					{
						throw new CoreException(ErrorCode.NAMED_LOCATION_NOT_FOUND, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
							"Teachpoint " + relativeNamedPos + " exists but does not contain axisID " + axis.ToString(),
							EventIDs.InstrumentController, ErrorSeverity.Error);
					}
				}
				else
				{
					throw new CoreException(ErrorCode.NAMED_LOCATION_NOT_FOUND, SubsystemCode.INSTRUMENT_CONTROLLER,
						"Unable to find teachpoint: " + relativeNamedPos,
						EventIDs.InstrumentController, ErrorSeverity.Error);
				}
			}
			else
			{
				// Without a named location, pos is an absolute position in millimetres, truncated
				// to whole microsteps.
				LastTriggerPosition = pos;
				commandedPos = (int)(axis.MicrostepsPerMM * pos);
			}

			Logger.WriteTraceNonBlocking(EventIDs.InstrumentController, string.Empty, string.Empty, axis.ToString(), "Call ArmEventTrigger");

			isOk = ArmEventTrigger(axisName, commandedPos, true, timeoutInMs);

			return isOk;
		}

		public bool MoveTo(string axisName, double pos, string relativeNamedPos, bool blocking)
		{
			bool isOk = true;
			int commandedPos = 0;
			double position = 0;			// Position as MM, might be modified by conversion.

			// Moving the simulated trigger axis consumes the triggers armed so far: they count as
			// triggered and the armed count restarts at zero.
			if(simulatedTriggerAxisName == axisName)
            {
				numSimulatedMotionTriggersTriggered = numSimulatedMotionTriggersSet;
				numSimulatedMotionTriggersSet = 0;
			}

			Axis axis = ConfigController.GetAxis(axisName);
			try
			{
				if (axis == null)
				{
					throw new CoreException(ErrorCode.INCORRECT_PARAMETER, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
						"Axis " + axisName + " invalid",
						ErrorSeverity.Error);
				}

				commandedPos = ConvertPositionToSteps(axis, pos, relativeNamedPos, ref position);
				if (position > axis.MaximumTravel)
				{
					throw new CoreException(ErrorCode.OUT_OF_RANGE, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
						string.Format("Commanded position of {0:0.000}mm exceeds maximum travel for axis {1}", position, axisName),
						ErrorSeverity.Error);
				}
				if (position < 0)
				{
					throw new CoreException(ErrorCode.OUT_OF_RANGE, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
						string.Format("Commanded position of {0:0.000}mm is less than minimum travel for axis {1}", position, axisName),
						ErrorSeverity.Error);
				}

				// A timeout of zero makes SendMotionCommand return without waiting; completion can
				// then be collected with MotionWait.
				int timout = blocking ? DEFAULT_MOTION_TIMEOUT : 0;

				// Recorded before the hardware command so later encoder validation compares
				// against this target.
				SetCommandedPosition(axisName, position);
				if (!AxisIsStubbed(axis))
				{
				
				    if (UsingEncoder(axis))
				    {
				        // Try to reduce Position Errors
				        correctAxisPosition(axis);
				    }

				    string cmd = string.Format("Move {0} {1} {2}", axis.CanBusIndex, axis.ID, commandedPos);
					isOk = SendMotionCommand(axis, cmd, timout);
					// Encoder validation runs only on a blocking move, because a non-blocking move
					// has not yet arrived.
					if (blocking && HasEncoder(axis))
					{
						ValidateAxisPosition(axis);
					}
				}
			}
			catch (Exception e)
			{
				ThrowMotionException("MoveTo", e, axisName);
			}

			return isOk;
		}
		public bool MoveToAdvanced(string axisName, double pos, string relativeNamedPos, bool blocking, double velocity, double acceleration, double deceleration)
		{
			try
			{
				// Values within motionEpsilon of zero keep the current setting for that parameter.
				if (Math.Abs(velocity) > motionEpsilon) SetAxisSpeed(axisName, velocity);
				if (Math.Abs(acceleration) > motionEpsilon) SetAxisAcceleration(axisName, acceleration);
				if (Math.Abs(deceleration) > motionEpsilon) SetAxisDeceleration(axisName, deceleration);
			}
			catch (Exception e)
			{
				ThrowMotionException($"MoveTo axis {pos} mm", e, axisName);
			}

			return MoveTo(axisName, pos, relativeNamedPos, blocking);
        }

		public bool MoveRelative(string axisName, double pos, bool blocking)
		{
			bool isOk = true;
			int commandedPos = 0;
			double position = 0;            // Position as MM, might be modified by conversion.

			Axis axis = ConfigController.GetAxis(axisName);
			try
			{
				if (axis == null)
				{
					throw new CoreException(ErrorCode.INCORRECT_PARAMETER, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
						"Axis " + axisName + " invalid",
						ErrorSeverity.Error);
				}

				commandedPos = ConvertPositionToSteps(axis, pos, string.Empty, ref position);

				string cmd = string.Format("Rel {0} {1} {2}", axis.CanBusIndex, axis.ID, commandedPos);

				int timout = blocking ? DEFAULT_MOTION_TIMEOUT : 0;

				// The range check is done in millimetres on the sum of the last commanded position
				// and the offset, not on the encoder reading, so earlier position errors are not
				// reflected here.
				double totalPosSteps = this.GetCommandedPosition(axisName) + pos;
				if (totalPosSteps > axis.MaximumTravel)
				{
					throw new CoreException(ErrorCode.OUT_OF_RANGE, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
						string.Format("Commanded position of {0:0.000}mm exceeds maximum travel for axis {1}", totalPosSteps, axisName),
						ErrorSeverity.Error);
				}
				if (totalPosSteps < 0)
				{
					throw new CoreException(ErrorCode.OUT_OF_RANGE, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION, 
						string.Format("Commanded position of {0:0.000}mm is less than minimum travel for axis {1}", totalPosSteps, axisName),
						ErrorSeverity.Error);
				}

				// The commanded position is updated before the move is sent, so a failed send
				// leaves it at the new target.
				SetCommandedPosition(axisName, totalPosSteps);
				if (!AxisIsStubbed(axis))
				{
					isOk = SendMotionCommand(axis, cmd, timout);
					if (isOk && blocking && HasEncoder(axis))
					{
						ValidateAxisPosition(axis);
					}
				}
			}
			catch (Exception e)
			{
				ThrowMotionException("MoveRelative", e, axisName);
			}

			return isOk;
		}

		public bool MoveRelativeAdvanced(string axisName, double pos, bool blocking, double velocity, double acceleration, double deceleration)
		{
			try
			{
				if (Math.Abs(velocity) > motionEpsilon) SetAxisSpeed(axisName, velocity);
				if (Math.Abs(acceleration) > motionEpsilon) SetAxisAcceleration(axisName, acceleration);
				if (Math.Abs(deceleration) > motionEpsilon) SetAxisDeceleration(axisName, deceleration);
			}
			catch (Exception e)
			{
				ThrowMotionException($"MoveToRel axis {pos} mm", e, axisName);
			}

			return MoveRelative(axisName, pos, blocking);
		}

		public bool DisableMotor(string axisName)
		{
			bool isOk = true;
			Axis axis = ConfigController.GetAxis(axisName);
			try
			{
				SendReceiveMotorCommand(axis.Address, "can {0} {1} f");
			}
			catch (Exception ex)
			{
				ThrowMotionException("DisableMotor", ex, axisName);
			}

			return isOk;
		}

		public bool EnableMotor(string axisName)
		{
			bool isOk = true;
			Axis axis = ConfigController.GetAxis(axisName);
			SendReceiveMotorCommand(axis.Address, "can {0} {1} n");
			return isOk;
		}

		public bool IsMotorEnabled(string axisName)
		{
			bool isOk = true;
			Axis axis;
			if (AxisIsStubbedEx(axisName, out axis))
			{
				return true;
			}
			try
			{
				var sRet = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?n");
				if (parseIntegerCommandResponse(sRet, out var enabled, 1) != CommandResponse.Ok)
				{
					throw new Exception(sRet);
				}
				isOk = enabled > 0;
			}
			catch (Exception ex)
			{
				ThrowAxisException(EventIDs.InstrumentController, "IsMotorEnabled", ex, axisName);
			}

			return isOk;
		}

		/// <summary>
		/// Command a set of Axes to move to specified locations.  This command will block until all axes have reached their requested destinations.  NOTE: The Axes in the list 
		/// can be from any CAN bus.
		/// The optional speed infos allow a previously prepared set of limits to be applied before the move commands.
		/// If null, this parameter is just ignored.
		/// </summary>
		/// <param name="location">Specific location to which the various Axes should be moved</param>
		public bool MoveToLocation(List<AxisLocation> location, bool blocking, List<AxisSpeedInfo> ASIs = null)
		{
			bool isOk = false;

			try
			{
				if (location == null) throw new ArgumentNullException(nameof(location));

				// An empty list is treated as success without touching hardware.
				if (!location.Any()) return true;

				// Locations are split into groups that move one after another; each group is
				// always moved blocking, whatever the blocking argument says.
				List<List<AxisLocation>> locationGroups = Teachpoint.SortAxisLocations(location);
				foreach (List<AxisLocation> group in locationGroups)
				{
					MoveAxisGroup(group, string.Empty, true, ASIs);
				}

				isOk = true;
			}
			catch (Exception e)
			{
				ThrowMotionException("MoveToLocation", e, string.Empty);
			}

			return isOk;
		}

		private void MoveAxisGroup(Teachpoint point, List<string> axes, bool blocking, List<AxisSpeedInfo> ASIs = null)
		{
			MoveAxisGroup(point.GetLocationsForAxes(axes), string.Empty, blocking, ASIs);
		}

		private void MoveAxisGroup(List<AxisLocation> locations, string relativeNamedLocation, bool blocking, List<AxisSpeedInfo> ASIs = null)
		{
			HashSet<int> canBusIndexes = new HashSet<int>();

			try
			{
				foreach (AxisLocation location in locations)
				{
					bool isStubbed = AxisIsStubbedEx(location.AxisName, out Axis axis);
					double position = location.Location;
					// ConvertPositionToSteps may rewrite position (for example when relative to a
					// named location), so the range check uses the converted millimetre value.
					double commandedPosition = ConvertPositionToSteps(axis, position, relativeNamedLocation, ref position, true);

					if (position < 0 || position > axis.MaximumTravel)
					{
						throw new CoreException(ErrorCode.OUT_OF_RANGE, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
							string.Format("{0}: {1:0.000} is out of range", axis.Name, position),
							ErrorSeverity.Error);
					}

					// Speed limits from the list are applied per axis before its move is loaded;
					// zero or near-zero entries leave the current setting untouched.
					if (ASIs != null && ASIs.Count > 0)
                    {
						var speedInfo = ASIs.Find(f => f.axisName == location.AxisName);
						if (speedInfo != null)
                        {
							if (Math.Abs(speedInfo.speed) > motionEpsilon) setAxisSpeed(axis, speedInfo.speed);
							if (Math.Abs(speedInfo.accel) > motionEpsilon) setAxisAcceleration(axis, speedInfo.accel, false);
							if (Math.Abs(speedInfo.decel) > motionEpsilon) setAxisAcceleration(axis, speedInfo.decel, true);
						}
					}

					SetCommandedPosition(axis.Name, position);
					// Stubbed axes still have their commanded position recorded above, so later
					// reads of their position return the target without hardware.
					if (!isStubbed)
					{
						if (UsingEncoder(axis))
						{
							// Try to reduce Position Errors.
							correctAxisPosition(axis);
						}

						SendReceiveMotorCommand(axis.Address, "SetMove {0} {1} {2}", commandedPosition);
						canBusIndexes.Add(axis.CanBusIndex);
					}
				}

				// All axes are loaded with SetMove first and then each bus gets one GO, so axes on
				// the same bus start together; a bus is started once even if several of its axes
				// move.
				foreach (int canBusIndex in canBusIndexes)
				{
					SendReceiveSPICommand($"GO {canBusIndex}", null);
				}

				if (blocking)
				{
					MotionWaitForGivenAxes(locations.Select(loc => loc.AxisName).ToList(), 0);
				}
			}
			catch (Exception e)
			{
				ThrowMotionException("MoveAxisGroup", e);
			}
		}
		public bool LoopMoveTo(int loopCount, string teachpoint1, string teachpoint2)
		{
			bool isOk = true;

			Teachpoint t1 = null;
			Teachpoint t2 = null;

			// In simulation no teachpoints are checked and no motion is performed.
			if (ConfigController.Simulation)
				return true;

			try
			{
				if (!string.IsNullOrEmpty(teachpoint1))
				{
					t1 = ConfigurationController.GetTeachpoint(teachpoint1);
				}
				if (!string.IsNullOrEmpty(teachpoint2))
				{
					t2 = ConfigurationController.GetTeachpoint(teachpoint2);
				}
				if (t1 == null)
				{
					throw new CoreException(ErrorCode.NAMED_LOCATION_NOT_FOUND, SubsystemCode.INSTRUMENT_CONTROLLER_CONFIGURATION,
						"Teachpoint " + teachpoint1 + " does not exist",
						ErrorSeverity.Error);
				}
				if (t2 == null)
				{
					throw new CoreException(ErrorCode.NAMED_LOCATION_NOT_FOUND, SubsystemCode.INSTRUMENT_CONTROLLER_CONFIGURATION,
						"Teachpoint " + teachpoint2 + " does not exist",
						ErrorSeverity.Error);
				}

				for (int i = 0; i < loopCount; i++)
				{
					MoveToLocation(t1.AxisLocations, true);
					MoveToLocation(t2.AxisLocations, true);
				}

			}
			catch (Exception e)
			{
				ThrowMotionException("LoopMoveTo", e);
			}

			return isOk;
		}

		public double GetPositionInMillimeters(string axisName)
		{
			double finalPos = 0.0;

			if (!AxisIsStubbedEx(axisName, out Axis axis))
			{
				try
				{
					finalPos = getAxisPosition(axis);
				}
				catch (Exception e)
				{
					ThrowMotionException("GetPositionInMillimeters", e, axisName);
				}
			}
			else
			{
				// Stubbed axes have no hardware to read, so the last commanded position is
				// returned.
				finalPos = GetCommandedPosition(axisName);
			}

			return finalPos;
		}

		/// <summary>
		/// Read the current position of the axis, preferring to use the readback encoder if present, falling back to stepper position register otherwise.
		/// </summary>
		/// <param name="axis">motor to read given the ones we know about and the corresponding boards</param>
		/// <returns>a position in millimeters</returns>
		private double getAxisPosition(Axis axis)
		{
			double axisPos = 0;

			// Preferred method of reading the actual physical position (compared to the "virtual position" based on the step position register.)
			if (UsingEncoder(axis))
			{
				axisPos = readEncoderPosition(axis, true);
			}
			else
			{
				string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?w");
				parseDoubleCommandResponse(response, out axisPos, 1);

				// The step register is converted to millimetres by dividing by microsteps per
				// millimetre; e.g. 5000 steps at 1000 microsteps per mm is 5 mm.
				axisPos /= axis.MicrostepsPerMM;
			}
			return axisPos;
		}

		/// <summary>
		/// The values we are adding here are going to represent the "encoder" error(s) we encountered during the homing or referencing process.
		/// This will not apply to the Phi axis since it will have a "virtual" encoder queried from the Beckhoff driver, however, we will still need to
		/// store it to the CAN file.
		/// Because we are now not store x and y errors separately as this information is not available, we must use "un-assigned stepper loss register" ID 0xFF
		/// as read by the ?e command.
		/// </summary>
		public double GetLastHomeError(string axisName)
		{
            double result = double.NaN;
			double microns = 0.0;
			try
			{

				Axis axis;
				// Stubbed axes report no home error; on a failure after this point result stays
				// NaN unless the exception handler throws.
				if (AxisIsStubbedEx(axisName, out axis)) return 0;
				
				// Get hold of the "Un-assigned Stepper Loss Register".
				string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?e");
				parseHexCommandResponse(response, out var stepsToHome);

				result = stepsToHome / axis.MicrostepsPerMM;

				// Example: 0.0125 mm of lost steps is logged as 12.5 um.
				microns = result * 1000;
				this.Logger.WriteTraceNonBlocking(EventIDs.InstrumentController, $"{axisName} steps lost: {stepsToHome} ({microns:0.0}um)");
				
			}
			catch (Exception e)
			{
				ThrowMotionException("GetLastHomeError", e, axisName);
			}

			return result;
		}

		public bool StopAxis(string axisName)
		{
			bool isOk = true;
			if (!AxisIsStubbedEx(axisName, out Axis axis))
			{
				string sRet = string.Empty;
				try
				{
					SendReceiveMotorCommand(axis.Address, "can {0} {1} XC");
				}
				catch (Exception ex)
				{
					ThrowMotionException("StopAxis", ex, axisName);
				}
			}
			return isOk;
		}
		
		/// <summary>
		/// Review the internal FPGA parameters and determine of we lost position
		/// </summary>
		/// <param name="axis">motor to read given the ones we know about and the corresponding boards</param>
		private void ValidateAxisPosition(Axis axis)
		{
			// Stubbed axes and axes without an encoder are never compared, so this always passes
			// for them.
			if (axis == null) throw new ArgumentNullException(nameof(axis));

			if (axis.Stubbed || !axis.HasEncoder)
				return;

			double commandedPos = GetCommandedPosition(axis.Name);

			double actualPos = readEncoderPosition(axis, true);

			string details = string.Format("Expected {0:0.000}mm Actual {1:0.000}mm", commandedPos, actualPos);
			
			if (isPositionError(axis, commandedPos, actualPos))
			{
				string msg = "Position error detected on " + axis.Name + ": " + details;
				if (!ConfigController.AxisParameters.LogPositionErrorsAsWarnings)
				{
					// Voiding home states on the whole bus forces each of its axes to be
					// referenced or homed before its next move; warnings-only mode skips this and
					// lets motion continue.
					VoidAllAxisHomeStates((int)axis.CanBus);

					throw new CoreException(ErrorCode.POSITION_ERROR_DETECTED, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION, msg, ErrorSeverity.Error);
				}

				Logger.WriteWarningNonBlocking(EventIDs.InstrumentController.ToString(), msg);
			}
			else
			{
				this.Logger.WriteTraceNonBlocking(EventIDs.InstrumentController, "Axis " + axis.Name + ": " + details);
			}
		}

		/// <summary>
		/// Locate position errors comparing expected and actual values
		/// </summary>
		private bool isPositionError(Axis axis, double expectPosition, double actualPosition)
		{
			bool isRotationalAxis = (EncoderType.KU256 == axis.Encoder);

			// Handle a potential positional wrap-around with the goniometer axis which can approach 0/360 and be interpreted as +/- 360.
			if (isRotationalAxis)
			{
				if (expectPosition > 180d)
				{
					expectPosition -= 360d;
				}

				if (actualPosition > 180d)
				{
					actualPosition -= 360d;
				}

				if (actualPosition - expectPosition > 180d)
				{
					actualPosition -= 360d;
				}
				else if (actualPosition - expectPosition < -180d)
				{
					actualPosition += 360d;
				}
			}
			return Math.Abs(actualPosition - expectPosition) > axis.MaxPositionError;
		}

		/// <summary>
		/// If there's a position error on a given board, use this function to as a safeguard to cause a reference or home of that axis
		/// before it moves again.  This is accomplished by clearing the aFirstMove/bFirstMove member on all axes for the specified board.
		/// Setting that member false, will treat the motor move attempt the same as being the first one after a reset.
		/// That means before a motor is commanded to move (any motion command) it could be forced to 
		/// be referenced or homed first to give it a chance to reset to the right position.
		/// </summary>
		/// <param name="canBus"></param>
		private void VoidAllAxisHomeStates(int canBus)
		{
			SendReceiveSPICommand($"VoidAllHome {canBus}", null);
		}

		/// <summary>
		/// Wait for completion of previous SPI commands.
		/// </summary>
		/// <remarks>
		/// This utility can catch all oustanding motion send errors resulting from a previous non-blocking command.
		/// </remarks>
		public bool MotionWait(int msTimeout = 0)
		{
			bool isOk = true;

			int axisIndex = 0;
			
			SpiMessageQueue queue = null;

			string response = string.Empty;

			if (ConfigController.Simulation)
			{
				Thread.Sleep(100);
				return isOk;
			}

			try
			{
				// A zero or negative timeout selects the default. The NaN test can never be true
				// for an int and has no effect.
				if (double.IsNaN(msTimeout) || msTimeout <= 0)
				{
					msTimeout = DEFAULT_MOTIONWAIT_TIMEOUT_MS;
				}

				// Wait for non-blocking motion commands to complete.
				string regExpression = "M .+ cc";
				// The event queue is registered before the mask is read so that completion events
				// arriving in between are not lost; the finally block always deregisters it.
				queue = _spi.RegisterForEvent(regExpression);

				// Register for the EMO event and leave it active after return of this method.
				RegisterForEmoEvent(queue);

				// Wait for motion completion.
				CommandResponse resp = CommandResponse.Timeout;

				int sendAttempts = 0;
				Stopwatch stopWatch = new Stopwatch();
				stopWatch.Start();
                const int INTERVAL_MS = 2500;
				// The motion complete mask query is retried for up to 2500 ms in total; a failure
				// after that window rethrows, while a non-Ok response without an exception falls
				// through to the error below.
				do
				{
					sendAttempts++;
					try
					{
						resp = SendReceiveNonTclCommand("~A", out response, 500);
					}
                    catch(Exception ex)
                    {
						string exMsg = string.Format($"Error retrieving motion complete mask: {ex.Message}, attempt # {sendAttempts}.");
						if (stopWatch.ElapsedMilliseconds >= INTERVAL_MS)
						{
							CoreLogger.WriteToLog(LogLevel.Error, EventIDs.InstrumentController, exMsg + " Max retry time has expired.");
							throw ex;
						}
						else
						{
							CoreLogger.WriteToLog(LogLevel.Warn, EventIDs.InstrumentController, exMsg + " Operation will be retried.");
						}
					}
				}
				while (resp != CommandResponse.Ok && stopWatch.ElapsedMilliseconds < INTERVAL_MS);

				if (resp != CommandResponse.Ok)
				{
					throw new CoreException(ErrorCode.SPI_COMMUNICATION_ERROR, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
						"Error retrieving motion complete mask: " + response,
						EventIDs.InstrumentController, ErrorSeverity.Error);
				}
				else if (sendAttempts > 1)
                {
					CoreLogger.WriteToLog(LogLevel.Warn, EventIDs.InstrumentController, $"Retrieving motion complete mask recovered after {sendAttempts} tries.");
				}

				int[] outstandingAxes = new int[2];
				if (parseTwoIntegerCommandResponse(response, out outstandingAxes[0], out outstandingAxes[1], 1) != CommandResponse.Ok)
				{
					throw new CoreException(ErrorCode.SPI_COMMUNICATION_ERROR_CONTENT_MALFORMED, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION,
						"Error parsing motion completion mask: " + response,
						EventIDs.InstrumentController, ErrorSeverity.Error);
				}

				CommandResponse axisDone;
				List<int[]> completionEvents = new List<int[]>();

				// The loop runs until both per-bus completion masks are zero; each mask bit is one
				// outstanding axis on that CAN bus, as returned by the "~A" query.
				while ((outstandingAxes[0] > 0) || (outstandingAxes[1] > 0))
				{
					axisDone = CommandResponse.Ok;

					SpiMessage message = _spi.WaitForMessage(queue, msTimeout, regExpression, true);
					// MotionCompletionFailure is expected to throw here; if it returned, the next
					// line would dereference a null message.
					if (message == null)
					{
						MotionCompletionFailure(string.Format("Timeout waiting for motion to complete - CAN1: {0} CAN2: {1}", outstandingAxes[0], outstandingAxes[1]));
					}

					// Only events whose bus index is 0 or 1 clear a bit, because outstandingAxes
					// holds exactly two masks; any other message is checked for EMO and then
					// logged, and the wait continues.
					if (ParseIntegerEventMessage(message.message, "M {0} {1} cc", 1, out int canbus) &&
						ParseIntegerEventMessage(message.message, "M {0} {1} cc", 2, out axisIndex) &&
						canbus < 2)
					{
						// Log this to the list of completions
						completionEvents.Add(new int[] { canbus, axisIndex });

						// Must take the axisIndex to the power of 2 as the axis can be anywhere on the 16 bit mask 
						// i.e. index of 12 must lead to 2^12
						outstandingAxes[canbus] &= ~(1 << axisIndex);
					}
					else
					{
						ThrowIfIsEMOEvent(message.message, SubsystemCode.INSTRUMENT_CONTROLLER_MOTION);

						Logger.WriteErrorNonBlocking(EventIDs.InstrumentController, string.Empty, string.Empty, axisIndex.ToString(), "Not a motion event!");
					}
				}

				// Go through the axis completion list again to see if position control is enabled.
				foreach (var x in completionEvents)
				{
					if (!AxisIsStubbedByCanAddress(x[0], x[1], out Axis axis))
					{
						// If problem detected this will throw.
						if (HasEncoder(axis))
						{
							ValidateAxisPosition(axis);
						}
					}
				}
			}
			catch (Exception e)
			{
				ThrowMotionException("MotionWait", e);
			}
			finally
			{
				_spi.DeregisterForEvent(queue);
			}

			return isOk;
		}
    }

}
