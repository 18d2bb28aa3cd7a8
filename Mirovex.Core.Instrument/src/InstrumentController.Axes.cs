/*
 * Implements the part of the instrument controller that reads the amplifier gain and IO-board
 * sensors, drives the IO displays, and programs, enables, homes and queries motion axes. Each
 * operation first checks whether the target is stubbed or the system is simulated; if so, it
 * answers from simulated data or the cached commanded position instead of the hardware. Otherwise
 * it builds a short text command, sends it over the shared _spi link, and parses the reply.
 * Hardware failures are funnelled through ThrowIoException or ThrowMotionException, which log an
 * alert and rethrow a CoreException. The per-axis dictionaries _AxisCommandedPosition and
 * _AxisEncoderHomeOffset are shared between homing, position and sensor calls.
 */
namespace Mirovex.Core.Instrument
{
  using System;
  using System.Linq;
  using System.ServiceModel;
  using System.Threading; 
  using System.Text;

  using NLog;

  using Hardware;

  using Interface;
  using Interface.Data;
  using Interface.HardwareData;

  using Daq;

  public partial class InstrumentController : IInstrumentController, ICmdCoreServer
  {
    #region IO

    #region AmplifierGain

    /// <summary>
    /// Returns the gain as an AmplifierGain, taken from simulated IO data when RF control is
    /// stubbed, or else from the "Gain?" reply. A reply integer that is not a defined enum member
    /// leaves the result at AmplifierGain.NA rather than failing.
    /// </summary>
    public AmplifierGain GetAmplifierGain()
    {
      AmplifierGain pulserGain = AmplifierGain.NA;
      string response = string.Empty;

      if (RFControlIsStubbed())
      {
        SimIOData simData = GetSimAmpGain();
        pulserGain = (AmplifierGain)simData.Value;
      }
      else
      {
        try
        {
          string cmd = "Gain?";

          _spi.SendReceiveLogSPICommand(cmd, out response);

          int gainValue;
          // A reply that does not parse as Ok is turned into a Serious CoreException, which the
          // catch below hands to ThrowIoException.
          if (parseIntegerCommandResponse(response, out gainValue, 1) != CommandResponse.Ok)
            throw new CoreException(ErrorCode.Board_CommandFailed, SubsystemCode.RF_SubsystemCodes, "Error reading pulser temperature: " + cmd + ", " + response, ErrorSeverity.Serious);

          if (Enum.IsDefined(typeof(AmplifierGain), gainValue))
            pulserGain = (AmplifierGain)gainValue;
        }
        catch (Exception e)
        {
          ThrowIoException("GetPulserTemp", e);
        }
      }
      return pulserGain;
    }
    #endregion

    #region Thermistors and Sensors

    /// <summary>
    /// Treats a reply as success when it contains "ok" in any letter case anywhere in the text. For
    /// example, "OK 1" gives true and "ERR" gives false.
    /// </summary>
    private bool AnalyzeResponse(string response)
    {
      bool status = false;
      if (response.ToLower().Contains("ok"))
      {
        status = true;
      }

      return status;
    }

    /// <summary>
    /// Display on the IO board's 4-segment LED
    /// </summary>
    /// <param name="nibble"></param>
    /// <returns></returns>
    public bool IODisplay(int nibble)
    {
      // The value is reduced modulo 16 so that it fits one hex digit; 21 becomes "~D5". C# keeps
      // the sign of the dividend, so -3 stays "~D-3".
      string cmdStr = string.Format("~D{0}", nibble % 16);
      return _spi.SendSPICommand(SpiDeviceId.IO, cmdStr);
    }

    /// <summary>
    /// Display on the IO Isolation board's 4-segment LED
    /// </summary>
    /// <param name="nibble"></param>
    /// <returns></returns>
    public bool IsoIODisplay(int nibble)
    {
      string cmdStr = string.Format("~D{0}", nibble % 16);
      return _spi.SendSPICommand(SpiDeviceId.IOIsolation, cmdStr);
    }

    /// <summary>
    /// The text is logged before it is sent, so the log entry exists even if the SPI exchange
    /// fails. The result is whatever SendReceiveLogSPICommand returns; the reply text is not
    /// checked.
    /// </summary>
    public bool IOLCDDisplay(int line, string text)
    {
      bool returnFlag = true;

      Logger.WriteMessage(string.Empty, text);

      string response;
      string cmdStr = string.Format("LCD {0} {1}", line, text.Replace(' ', '_'));
      returnFlag = _spi.SendReceiveLogSPICommand(cmdStr, out response);

      return returnFlag;
    }

    #endregion

    #region Sensor Types

    /// <summary>
    /// Tells an IO node which kind of sensor sits on a port, using code 0 for AdcIn ports and 1 for
    /// every other IO type. On every path that reaches the end it returns true, so failures can
    /// only be signalled through ThrowIoException.
    /// </summary>
    public bool SetAdcSensorType(string iopName)
    {
      CommandResponse ioStatus = CommandResponse.Failed;
      IOPort iop;

      // IsIoNodeStubbedThrow also resolves iopName into the IOPort that the hardware branch uses
      // for its CAN index, node ID and port.
      if (IsIoNodeStubbedThrow(iopName, "SetAdcSensorType", out iop))
      {
        Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS); // add a little delay if simulating
        ioStatus = CommandResponse.Ok;
      }
      else
      {
        int portId;
        int sensorTypeId;

        if (IOType.AdcIn == iop.IOType) 
        {
          // old IO board analog to daq board pdcs
          sensorTypeId = 0;
          portId = iop.IOPortID;
        }
        else
        {
          portId = iop.IOPortID;
          sensorTypeId = 1;
        }
        try
        {
          string response = string.Empty;
          // The port and type digits are concatenated into one token. For example, port 3 on an
          // AdcIn port gives "nio <can> <id> S30".
          string cmdStr = string.Format("nio {0} {1} S{2}{3}", iop.CanBusIndex, iop.ID, portId, sensorTypeId);
          _spi.SendReceiveSPICommand(iop.Address.SpiDeviceId, cmdStr, out response);
          ioStatus = GetCommandStatusResponse(response);
          if (ioStatus != CommandResponse.Ok)
            throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.IO_SubsystemCodes, "Error setting sensor type", ErrorSeverity.Serious);
        }
        catch (Exception e)
        {
          ThrowIoException("SetAdcSensorType", e, iopName);
        }
      }
      return true;
    }

    /// <summary>
    /// Reads a thermistor temperature with the "T&lt;port&gt;" node command, or takes it from
    /// simulated IO when the node is stubbed. The initial -272.0 is returned only if the node gives
    /// no reply; a reply that fails to parse leaves 0.0, because TryParse zeroes its output.
    /// </summary>
    public double GetThermistorTemp(string iopName)
    {
      double temp = -272.0;
      CommandResponse ioStatus = CommandResponse.Failed;
      IOPort iop;

      if (IsIoNodeStubbedThrow(iopName, "GetThermistorTemp", out iop))
      {
        Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS); // add a little delay if simulating
        temp = Convert.ToDouble(GetIOSimIO(iop).Value);
      }
      else
      {
        int portId = iop.IOPortID;
        try
        {
          string cmdResponse = string.Empty;
          string response = string.Empty;
          string cmdStr = string.Format("nio {0} {1} T{2}", iop.CanBusIndex, iop.ID, portId);
          if (QueryIODataCommandWaitForResponse(iop, cmdStr, out cmdResponse))
          {
            ioStatus = parseCommandResponse(cmdResponse, out response, 1);
            // The payload must begin with "T"; the rest is parsed as the temperature, so "T23.5"
            // yields 23.5.
            if (ioStatus == CommandResponse.Ok && response.IndexOf("T") == 0)
              Double.TryParse(response.Substring(1), out temp);
            else
              throw new CoreException(ErrorCode.IO_BadTempRead, SubsystemCode.IO_SubsystemCodes, "Thermistor response invalid", EventIDs.IO_Event, ErrorSeverity.Serious);
          }
        }
        catch (Exception e)
        {
          ThrowIoException("GetThermistorTemp", e, iopName);
        }
      }
      return temp;
    }

    /// <summary>
    /// Works like GetThermistorTemp but sends "A&lt;port&gt;" and expects an "A"-prefixed integer.
    /// It returns -1 when no reply arrives and 0 when the number does not parse.
    /// </summary>
    public int GetRawAdcValue(string iopName)
    {
      int rawValue = -1;

      CommandResponse ioStatus = CommandResponse.Failed;
      IOPort iop;

      if (IsIoNodeStubbedThrow(iopName, "GetRawAdcValue", out iop))
      {
        Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS); // add a little delay if simulating
        rawValue = Convert.ToInt32(GetIOSimIO(iop).Value);
      }
      else
      {
        int portId = iop.IOPortID;
        try
        {
          string cmdResponse = string.Empty;
          string response = string.Empty;
          string cmdStr = string.Format("nio {0} {1} A{2}", iop.CanBusIndex, iop.ID, portId);
          if (QueryIODataCommandWaitForResponse(iop, cmdStr, out cmdResponse))
          {
            ioStatus = parseCommandResponse(cmdResponse, out response, 1);
            // For example, the payload "A1023" yields 1023, while a reply without the leading "A"
            // raises IO_BadTempRead.
            if (ioStatus == CommandResponse.Ok && response.IndexOf("A") == 0)
              Int32.TryParse(response.Substring(1), out rawValue);
            else
              throw new CoreException(ErrorCode.IO_BadTempRead, SubsystemCode.IO_SubsystemCodes, "Analog read response invalid", EventIDs.IO_Event, ErrorSeverity.Serious);
          }
        }
        catch (Exception e)
        {
          ThrowIoException("GetRawAdcValue", e, iopName);
        }
      }
      return rawValue;
    }
    #endregion

    #endregion

    /// <summary>
    /// Test to see if two values are relatively near each other
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public static bool AboutEqual(double x, double y)
    {
      // The tolerance is 0.1% of the larger magnitude. For 1000 and 1000.9, epsilon is 1.0009 and
      // the difference is 0.9, so they count as equal. When one value is 0, only an exact 0
      // matches, because epsilon is then built from the other value.
      double epsilon = Math.Max(Math.Abs(x), Math.Abs(y)) * 1E-3;
      return Math.Abs(x - y) <= epsilon;
    }

    #region Exception Handling

    /// <summary>
    /// Builds an alert whose message starts "Method(parm) error: ". The parenthesised part is
    /// omitted when parm is null or empty.
    /// </summary>
    static private Alert GenerateMethodAlert(string methodName, Exception ex, string parm = "")
    {
      string parmStr = "";
      if (!string.IsNullOrEmpty(parm))
        parmStr = string.Format("({0})", parm);
      return new Alert(string.Format("{0}{1} error: ", methodName, parmStr), ex);
    }

    /// <summary>
    /// Logs the alert without blocking and returns it so the caller can throw its CoreException. A
    /// null axisName is logged as an empty string.
    /// </summary>
    private Alert LogAxisException(EventIDs eventId, string methodName, Exception ex, string axisName = "")
    {
      Alert alert = GenerateMethodAlert(methodName, ex, axisName);
      Logger.WriteErrorNonBlocking(eventId, string.Empty, string.Empty, (axisName == null) ? "" : axisName, alert.Message);
      return alert;
    }

    /// <summary>
    /// Always ends by throwing. If emergency-off is active, or the named axis has a power switch
    /// reading Off or PartiallyOn, it throws a more specific CoreException that wraps the original
    /// error. Otherwise it throws the original error, converted through the logged alert.
    /// </summary>
    private void ThrowAxisException(EventIDs eventId, string methodName, Exception ex, string axisName = "")
    {
      CoreException coreEx = null;

      if (EmoIsActive)
      {
        coreEx = new CoreException(ErrorCode.Emo_EmergencyOffDetected, SubsystemCode.Emo_SubsystemCodes, "Emergency off is active", ex, ErrorSeverity.Serious);
      }
      else if (axisName != null)
      {
        // determine if is powered off
        Axis axis = ConfigController.GetAxis(axisName);
        // A PowerSwitchId of -1 marks an axis with no power switch, so no power check is made for
        // it.
        if ((axis != null) && (axis.PowerSwitchId != -1))
        {
          PowerStatus status = PowerStatus.Off;
          // If the power status cannot be read, it is treated as Off, and the original exception is
          // carried as the cause of the power error.
          try
          {
            status = GetPowerStatus(axis.PowerSwitchId);
          }
          catch
          {
            // ignore
          }
          // An Off or PartiallyOn state is raised, carrying the original exception as its cause.
          if ((status == PowerStatus.Off) || (status == PowerStatus.PartiallyOn))
            coreEx = new CoreException(ErrorCode.Motion_CommandFailed, SubsystemCode.Motion_SubsystemCodes, string.Format("Node {0} power status = {1} is invalid", axisName, status), ex, ErrorSeverity.Serious);
        }
      }
      // The wrapped power or emergency-off exception is logged without the axis name, since the
      // message already names the node.
      if (coreEx == null)
        throw LogAxisException(eventId, methodName, ex, axisName).GetCoreException();
      else
        throw LogAxisException(eventId, methodName, coreEx).GetCoreException();
    }

    private void ThrowMotionException(string methodName, Exception ex, string axisName = "")
    {
      ThrowAxisException(EventIDs.Motion_Event, methodName, ex, axisName);
    }


    /// <summary>
    /// Formats the command for the node address and sends it with the motor-node error code table,
    /// which SendReceiveSPICommand uses to interpret the reply. Callers here pass no extra
    /// arguments, so the {0} and {1} placeholders are filled by FormatCommand.
    /// </summary>
    private string SendReceiveMotorCommand(NodeAddress address, string cmdFormat, params object[] args)
    {
      string cmdStr = FormatCommand(address, cmdFormat, args);
      return SendReceiveSPICommand(address.SpiDeviceId, cmdStr, _motorNodeErrorCodes);
    }


    /// <summary>
    /// Resolves the axis by name first; an unknown name raises Motion_AxisUnknown. Any failure is
    /// reported through ThrowMotionException under the caller's methodName.
    /// </summary>
    private string SendReceiveMotorCommand(string methodName, string axisName, string cmdFormat, params object[] args)
    {
      string response = null;

      try
      {
        Axis axis = ConfigController.GetAxis(axisName);
        if (axis == null)
          throw new CoreException(ErrorCode.Motion_AxisUnknown, SubsystemCode.Motion_SubsystemCodes, "Axis " + axisName + " invalid", ErrorSeverity.Serious);

        response = SendReceiveMotorCommand(axis.Address, cmdFormat, args);
      }
      catch (Exception ex)
      {
        ThrowMotionException(methodName, ex, axisName);
      }
      return response;
    }

    #endregion

    #region Axis Programming

    /// <summary>
    /// Programs every configured axis in three stages: it may upgrade the master nodes, then it
    /// enables the power switches, waits 200 ms, and finally upgrades and writes parameters to each
    /// real axis, verifying each one. A failure on one axis is recorded and the loop continues, and
    /// the first recorded failure is thrown at the end. totalAxesProgrammed counts only the axes
    /// that passed verification.
    /// </summary>
    internal bool ProgramAxesParameters(bool checkForUpgrade, ref int totalAxesDetected, ref int totalAxesProgrammed)
    {
      bool pass = true;
      totalAxesProgrammed = 0;
      Exception first = null;

      try
      {
        if (ConfigController.AxisParameters.Axes != null)
        {
          // Firmware upgrades run only when the caller asks for them, the parameters enable
          // AutoLoad, and the system is not simulated.
          bool doUpgrade = checkForUpgrade && ConfigController.AxisParameters.AutoLoad && !ConfigController.Simulation;

          NodeLoader upgrader = new NodeLoader(_spi);
          if (doUpgrade)
          {
            // If the master-node upgrade fails, pass stays false, so both the power-enabling and
            // programming loops are skipped and false is returned.
            pass = UpgradeMasterNodes();
          }

          totalAxesDetected = ConfigController.AxisParameters.Axes.Count;

          if (pass)
          {
            foreach (Axis axis in ConfigController.AxisParameters.Axes)
            {
              if (axis.PowerSwitchId != -1)
              {
                pass = EnablePowerSwitch(axis.PowerSwitchId);
                if (!pass)
                  throw new CoreException(ErrorCode.Motion_PowerSwitch_NACK, SubsystemCode.Motion_SubsystemCodes, "Cannot enable axis: " + axis.ID, EventIDs.Motion_Event, ErrorSeverity.Serious);
              }
            }
          }

          // Gives the newly powered nodes a moment before they are addressed on the bus.
          System.Threading.Thread.Sleep(200);
          if (pass)
          {
            foreach (Axis axis in ConfigController.AxisParameters.Axes)
            {
              if (!axis.Stubbed && !ConfigController.Simulation)
              {
                try
                {
                  if (pass && doUpgrade)
                  {
                    pass = upgrader.Upgrade(axis.CanBus, NodeType.Motion, (byte)axis.ID);
                  }
                  if (pass)
                  {
                    pass = WriteAxisParametersToBoard(axis.Name);
                  }
                  if (!pass)
                    throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.Motion_SubsystemCodes, "Error programming axis: " + axis.ID, EventIDs.Naming_MotionErrors, ErrorSeverity.Serious);
                  // Reads the programmed flag back from the node, so a write that reported success
                  // but did not take is still caught.
                  if (!IsProgrammed(axis.Name))
                    throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.Motion_SubsystemCodes, string.Format("ProgramAxesParameters verification failed for axis {0}.", axis.ID), EventIDs.Naming_MotionErrors, ErrorSeverity.Serious);
                  totalAxesProgrammed++;
                }
                catch (Exception ex)
                {
                  // Only the first failure is kept, with the axis name added to its message; later
                  // failures are dropped.
                  if (first == null)
                    first = CoreException.AddToException(string.Format("ProgramAxesParameters for axis '{0}' failed.", axis.Name), ex);
                }
              }
            }
          }
        }
        else
        {
          Logger.WriteErrorNonBlocking(EventIDs.Motion_Event, "No axes defined!");
        }

        // Run only when every axis succeeded. Its return value is ignored, but it refreshes the
        // homed state and raises the IO status event when that state changes.
        if (first == null)
          AllAxesAreHomed();
      }
      catch (Exception ex)
      {
        // Errors outside the per-axis handler, such as a power switch that refuses to enable, are
        // thrown from here; the rethrow of first below is not reached in that case.
        ThrowMotionException("ProgramAxesParameters", ex);
      }

      if (first != null)
        throw first;

      return pass;
    }

    /// <summary>
    /// Reprograms the single configured axis whose address equals nodeAddress. If there are no axes
    /// or no match, it does nothing.
    /// </summary>
    public void ProgramAxesParameters(NodeAddress nodeAddress)
    {
      if (ConfigController.AxisParameters.Axes != null)
      {
        Axis axis = ConfigController.AxisParameters.Axes.FirstOrDefault(n => n.Address == nodeAddress);
        if (axis != null)
        {
          if (!WriteAxisParametersToBoard(axis.Name))
            throw new CoreException(ErrorCode.IO_DataCommandFailed, SubsystemCode.Motion_SubsystemCodes, "Error programming axis: " + axis.ID, EventIDs.Naming_MotionErrors, ErrorSeverity.Serious);
        }
      }
    }

    #endregion

    #region Axis State

    /// <summary>
    /// Returns true when simulated. Otherwise it returns true only if every configured axis reports
    /// ?p as set, stopping at the first axis that does not.
    /// </summary>
    public bool AllAxesAreProgrammed()
    {
      bool allProgrammed = true;

      if (!ConfigController.Simulation)
      {
        bool isProgrammed = false;
        try
        {
          foreach (Axis axis in ConfigController.AxisParameters.Axes)
          {
            isProgrammed = IsProgrammed(axis.Name);
            if (!isProgrammed)
            {
              allProgrammed = false; 
              break;
            }
          }
        }
        catch (Exception ex)
        {
          ThrowMotionException("AllAxesAreProgrammed", ex);
        }
      }
      return allProgrammed;
    }

    /// <summary>
    /// Resolves the axis by name and reports whether it is stubbed. The out axis may be null for an
    /// unknown name when not simulating, and the result is then false.
    /// </summary>
    public bool AxisIsStubbedEx(string axisName, out Axis axis)
    {
      axis = ConfigController.GetAxis(axisName);

      return AxisIsStubbed(axis);
    }

    /// <summary>
    /// Builds a Motion node address from the raw CAN bus number and node ID, then applies the same
    /// stub rule to the axis found there.
    /// </summary>
    private bool AxisIsStubbedByCanAddress(int can, int id, out Axis axis)
    {
      NodeAddress address = new NodeAddress((CanBusID)can, NodeType.Motion, id);
      axis = ConfigController.GetAxisByAddress(address);
      return AxisIsStubbed(axis);
    }

    /// <summary>
    /// A stubbed result holds for every axis in simulation mode, and otherwise only for an axis
    /// flagged Stubbed. Every stubbed answer adds a poll-interval sleep, so simulated calls keep a
    /// hardware-like pace.
    /// </summary>
    public bool  AxisIsStubbed(Axis axis)
    {
      bool stubbed = ConfigController.Simulation;
      if (!stubbed)
      {
        if (axis != null)
          stubbed = axis.Stubbed;
      }

      if (stubbed)
        Thread.Sleep(DEFAULT_IO_POLL_INTERVAL_MS); // add a little delay if simulating

      return stubbed;
    }

    /// <summary>
    /// Polls ?H on each axis in configuration order and stops at the first that is not homed. The
    /// finally block compares the result with lastAllAxesAreHomed and raises an IO status event
    /// (Idle when all are homed, Demand otherwise) only on a change. Because a query error sets
    /// allHomed to false before the finally runs, the Demand event is raised before the exception
    /// leaves.
    /// </summary>
    public bool AllAxesAreHomed()
    {
      bool allHomed = true;

      if (!ConfigController.Simulation)
      {
        bool isHomed = false;
        string axisName = null;
        try
        {
          foreach (Axis axis in ConfigController.AxisParameters.Axes)
          {
            axisName = axis.Name;
            isHomed = IsHomed(axisName);
            if (!isHomed)
            {
              allHomed = false;
              break;
            }
          }
        }
        catch (Exception ex)
        {
          allHomed = false;
          ThrowMotionException("AllAxesAreHomed", ex, axisName);
        }
        finally
        {
          if (allHomed != lastAllAxesAreHomed)
            OnIOStatusEvent(this, new IOStatusEventArgs("", (allHomed ? NodeEventType.Idle : NodeEventType.Demand), "", 0));
          lastAllAxesAreHomed = allHomed;
        }
      }
      return allHomed;
    }

    #endregion

    #region MotionAxis Control

    /// <summary>
    /// Only adds a trace entry before delegating to EnableAxis.
    /// </summary>
    public bool InitializeAxis(string axisName)
    {
      Logger.WriteTraceNonBlocking(EventIDs.Motion_Event, string.Empty, string.Empty, axisName, "Enabling axis: " + axisName + "\r\n");
      return EnableAxis(axisName);
    }

    public bool EnableAxis(string axisName)
    {
      bool pass = true;

      Axis axis;
      if (!AxisIsStubbedEx(axisName, out axis))
      {
        string response = string.Empty;

        try
        {
          // The node reply must parse as Ok; anything else becomes Motion_AxisEnableFailed, which
          // is reported through ThrowMotionException.
          response = SendReceiveMotorCommand(axis.Address, "can {0} {1} n");
          if (pass && (GetCommandStatusResponse(response) != CommandResponse.Ok))
            throw new CoreException(pass ? ErrorCode.Motion_AxisEnableFailed : ErrorCode.Motion_AxisDisableFailed, SubsystemCode.Axis_SubsystemCodes, "Error enabling axis: " + response, EventIDs.Naming_MotionErrors, ErrorSeverity.Serious);
        }
        catch (Exception ex)
        {
          ThrowMotionException("EnableAxis", ex, axisName);
        }
      }
      return pass;
    }

    #region Command Position

    /// <summary>
    /// Stores the last commanded position per axis name, inserting or overwriting it.
    /// ReadHomeSensor uses this value for stubbed axes.
    /// </summary>
    public void SetCommandedPosition(string name, double pos)
    {
      if (!_AxisCommandedPosition.ContainsKey(name))
        _AxisCommandedPosition.Add(name, pos);
      else
        _AxisCommandedPosition[name] = pos;
    }

    /// <summary>
    /// Reading an unknown name inserts 0.0 for it, so a later ReadHomeSensor on a stubbed axis sees
    /// it as at home.
    /// </summary>
    public double GetCommandedPosition(string name)
    {
      if (!_AxisCommandedPosition.ContainsKey(name))
        _AxisCommandedPosition.Add(name, 0.0);

      return _AxisCommandedPosition[name];
    }

    #endregion

    /// <summary>
    /// Home an axis to its home sensor, or through its encoder to the absolute home position
    /// </summary>
    /// <returns></returns>
    public bool HomeAxis(string axisName)
    {
      bool pass = true;

      SetCommandedPosition(axisName, 0.0);

      Axis axis;
      if (!AxisIsStubbedEx(axisName, out axis))
      {
        try
        {
          if (!IsProgrammed(axisName) && !WriteAxisParametersToBoard(axisName))
            throw new CoreException(ErrorCode.Motion_HomeFailed, SubsystemCode.Motion_SubsystemCodes, "Axis " + axisName + " was not programmed an error programming it occurred.", ErrorSeverity.Serious);

          // Encoder-based axes are homed through HomeAbsolute, which depends on an offset in
          // _AxisEncoderHomeOffset. Only the sensor-homing branch below stores that offset.
          if (UsingEncoder(axis) || (HasEncoder(axis) && (axis.Encoder == EncoderType.BISSEncoder)))
          {
            // going to move to absolute home
            pass = HomeAbsolute(axisName);
          }
          else
          {
            // Sensor homing: the node runs its own homing move, and the result comes from the ?H
            // flag afterwards.
            string cmdStr = string.Format ("Home {0} {1}", axis.CanBusIndex, axis.ID);

            if (SendMotionCommand(axis, cmdStr, DEFAULT_MOTION_TIMEOUT))
              pass = IsHomed(axisName);

            if (!pass)
              throw new CoreException(ErrorCode.Motion_HomeFailed, SubsystemCode.Motion_SubsystemCodes, "Error homing Axis " + axisName + ".", ErrorSeverity.Serious);

            if (axis.HasEncoder)
            {
              // when using actual home sensor determine homing offset from encoder
              int steps = (int)readEncoderPosition(axis, false, true);
              // The encoder count at the sensor home position is saved as this axis's home offset,
              // and is converted to axis units only for the log.
              _AxisEncoderHomeOffset[axisName] = steps;
              double dist = EncoderUtil.ToAxisUnits(axis.Encoder, steps);
              Logger.WriteTraceNonBlocking(EventIDs.Motion_Event, string.Format("Axis {0} encoder offset set to {1:0.000}", axisName, dist));
            }

            Logger.WriteTraceNonBlocking(EventIDs.Motion_Event, "Axis " + axisName + " home done");
          }
        }
        catch (Exception ex)
        {
          ThrowMotionException("HomeAxis", ex, axisName);
        }
      }

      return pass;
    }

    /// <summary>
    /// Drive to absolute home position as determined from the encoder and homing process.
    /// </summary>
    /// <returns></returns>
    public bool HomeAbsolute(string axisName)
    {
      bool pass = true;

      Axis axis;
      if (AxisIsStubbedEx(axisName, out axis))
      {
        SetCommandedPosition(axisName, 0.0);
        return true;
      }

      try
      {
        if (!axis.HasEncoder)
          throw new CoreException(ErrorCode.Motion_HomeFailed, SubsystemCode.Motion_SubsystemCodes, "Axis " + axisName + " has not been assigned an encoder and cannot be homed to absolute location.", ErrorSeverity.Serious);

        if (!_AxisEncoderHomeOffset.ContainsKey(axisName))
          throw new CoreException(ErrorCode.Motion_HomeFailed, SubsystemCode.Motion_SubsystemCodes, "Absolute home location not set for axis " + axisName + ".", ErrorSeverity.Serious);

        SetCommandedPosition(axisName, 0.0);

        // drive to commanded home position. The encoder position may be off, drive to commanded position. Command right amount and 
        // wait for axis to go to target. The axis will be probem tracking off the encoder, that is ok.

        double pos = 0.0;
        double currentEncoderPosition = readEncoderPosition(axis, true, false);

        // The step count for the current encoder position is negated to give the move back to
        // zero. For example, a reading that converts to 400 steps sends "HomeAbs <can> <id> -400".
        int encoderOffset = -ConvertPositionToSteps(axis, currentEncoderPosition, "", ref pos);
        string cmdStr = string.Format("HomeAbs {0} {1} {2}", axis.CanBusIndex, axis.ID, encoderOffset);
        if (SendMotionCommand(axis, cmdStr, DEFAULT_MOTION_TIMEOUT))
          pass = IsHomed(axisName);

        if (pass)
        {
          double newEncoderPosition = readEncoderPosition(axis, true, false);

          // Verifies the move by reading the encoder again, not by trusting the homed flag alone.
          if (isPositionError(axis, 0.0, newEncoderPosition))
            throw new CoreException(ErrorCode.Motion_PositionError, SubsystemCode.Motion_SubsystemCodes, string.Format("{0} Position Error: {1}", axisName, newEncoderPosition), ErrorSeverity.Serious);

          Logger.WriteTraceNonBlocking(EventIDs.Motion_Event, string.Format("Homed {0} to: {1:0.000}", axisName, newEncoderPosition));
        }
        else
          throw new CoreException(ErrorCode.Motion_HomeFailed, SubsystemCode.Motion_SubsystemCodes, "Error moving axis " + axisName + " to absolute home position.", ErrorSeverity.Serious);
      }
      catch (Exception ex)
      {
        ThrowMotionException("HomeAbsolute", ex, axisName);
      }
      return pass;
    }

    /// <summary>
    /// For a stubbed axis the sensor counts as active only when the commanded position is exactly
    /// 0.0. Otherwise the node's ?L value counts as active when it is greater than 0.
    /// </summary>
    public bool ReadHomeSensor(string axisName)
    {
      bool sensorState = false;

      Axis axis;
      if (AxisIsStubbedEx(axisName, out axis))
      {
        double pos;
        return (_AxisCommandedPosition.TryGetValue(axis.Name, out pos) && (pos == 0.0));
      }

      try
      {
        string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?L");

        int state;
        // The parse status is not checked, so the sensor state depends only on the integer that
        // comes back.
        parseIntegerCommandResponse(response, out state, 1);
        sensorState = state > 0;
      }
      catch (Exception ex)
      {
        ThrowMotionException("ReadHomeSensor", ex, axisName);
      }
      return sensorState;
    }

    /// <summary>
    /// Stubbed axes always report homed. Otherwise the ?H integer is homed when it is greater than
    /// 0.
    /// </summary>
    public bool IsHomed(string axisName)
    {
      bool isHomed = false;

      Axis axis;
      if (AxisIsStubbedEx(axisName, out axis))
        return true;

      try
      {
        string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?H");

        int state;
        parseIntegerCommandResponse(response, out state, 1);
        isHomed = state > 0;
      }
      catch (Exception ex)
      {
        ThrowMotionException("IsHomed", ex, axisName);
      }
      return isHomed;
    }

    /// <summary>
    /// Stubbed axes always report programmed, which also lets the verification step in
    /// ProgramAxesParameters pass in simulation.
    /// </summary>
    public bool IsProgrammed(string axisName)
    {
      bool isProgrammed = false;

      Axis axis;
      if (AxisIsStubbedEx(axisName, out axis))
        return true;

      try
      {
        string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?p");

        int state;
        parseIntegerCommandResponse(response, out state, 1);
        isProgrammed = state > 0;
      }
      catch (Exception ex)
      {
        ThrowMotionException("IsProgrammed", ex, axisName);
      }
      return isProgrammed;
    }

    /// <summary>
    /// A stubbed axis returns its configured DefaultVelocity. A real axis returns ?V divided by
    /// MicrostepsPerMM, so 3200 with 1600 microsteps per mm gives 2.0.
    /// </summary>
    public double GetAxisSpeed(string axisName)
    {
      double velocity = 0.0;

      Axis axis;
      if (AxisIsStubbedEx(axisName, out axis))
        velocity = axis.DefaultVelocity;
      else
      {
        try
        {
          string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?V");
          parseDoubleCommandResponse(response, out velocity);
          velocity = velocity / axis.MicrostepsPerMM;
        }
        catch (Exception ex)
        {
          ThrowMotionException("GetAxisSpeed", ex, axisName);
        }
      }
      return velocity;
    }

    /// <summary>
    /// Parses ?A as hexadecimal and scales it by MicrostepsPerMM; for example, data 1600 with 800
    /// microsteps per mm gives 2. A stubbed axis returns 0.0.
    /// </summary>
    public double GetAxisAcceleration(string axisName)
    {
      double acceleration = 0.0;
      int data = 0;

      Axis axis;
      if (!AxisIsStubbedEx(axisName, out axis))
      {
        try
        {
          string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?A");
          parseHexCommandResponse(response, out data);
          acceleration = data / axis.MicrostepsPerMM;
        }
        catch (Exception ex)
        {
          ThrowMotionException("GetAxisAcceleration", ex, axisName);
        }
      }
      return acceleration;
    }

    /// <summary>
    /// Works like GetAxisAcceleration but uses the lowercase ?a query for deceleration; a stubbed
    /// axis also returns 0.0.
    /// </summary>
    public double GetAxisDeceleration(string axisName)
    {
      double deceleration = 0.0;
      int data = 0;

      Axis axis;
      if (!AxisIsStubbedEx(axisName, out axis))
      {
        try
        {
          string response = SendReceiveMotorCommand(axis.Address, "can {0} {1} ?a");
          parseHexCommandResponse(response, out data);
          deceleration = data / axis.MicrostepsPerMM;
        }
        catch (Exception ex)
        {
          ThrowMotionException("GetAxisDeceleration", ex, axisName);
        }
      }
      return deceleration;
    }

    #endregion

  }
}
