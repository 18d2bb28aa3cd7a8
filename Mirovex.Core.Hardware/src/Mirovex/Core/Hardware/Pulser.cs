//
// Pulser.cs
//

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.NLog;
using Mirovex.Core.Daq;

namespace Mirovex.Core.Hardware
{
  public partial class Pulser
  {
    /// <summary>
    /// Capacity of each StringBuilder handed to the native error-text calls, and also the maxSize
    /// passed with it, so the library knows how many characters it may write.
    /// </summary>
    const int MAX_ERROR_STRING_SIZE = 250;

    const int MAX_TB_SEG = 20;

    const int MAX_PROGRAM_SIZE = 256;
    const int MAX_PROGRAM_COMMAND_SIZE = 80;

    /// <summary>
    /// Result values for the native calls that return a plain int instead of DaqSts
    /// (PrintFpgaVersion and DisassembleProgram). Only NOT_OK is tested, so any other nonzero
    /// return is treated as success.
    /// </summary>
    const int OK = 0;
    const int NOT_OK = 1;

    /// <summary>
    /// Entry counts for the three lookup tables. Each one sizes both the managed array built in
    /// this class and the SizeConst on the matching marshalled parameter, so the two must stay
    /// equal or native code would read or write a different length than the array holds.
    /// </summary>
    const int NUM_XDUCR_LUT_ENTRIES = 512;
    const int NUM_CHIRP_LUT_ENTRIES = 512;
    const int NUM_OUTPUT_VOLTAGE_GAIN_LUT_ENTRIES = 512;

    /// <summary>
    /// Used with PhaseAccLength in ScaledFrequencyToMhz, which computes index × 200 / 4096, so each
    /// LUT index step is 0.048828125 MHz.
    /// </summary>
    const float WfgClkMHz = 200;
    const int PhaseAccLength = 4096;

    /// <summary>
    /// Fixed-point 1.0 (16384) for transducer-equalization entries. ScaleTransducerGain multiplies
    /// a gain by it, so 0.5 becomes 8192, and the largest gain a ushort can hold is just under 4.0
    /// (65535 / 16384).
    /// </summary>
    const ushort XDUCER_EQ_LUT_ONE = 1 << 14;

    /// <summary>
    /// Native entry points of the DAQ library. Calls that return DaqSts report SUCCESS or an error
    /// code, and CreateErrorString turns that code into text.
    /// </summary>
    [DllImport("libMirovexDAQ.so", EntryPoint = "GetPulserVersion")]
    static extern DaqSts GetPulserVersion(StringBuilder version, int maxSize);

    /// <summary>
    /// CreateNewDaqProgram starts a program from its header structure. The Add*Command calls then
    /// place each command at an explicit index, and DoToneBinary compiles the result.
    /// DownloadAndCompileDaqProgram performs these steps in that order.
    /// </summary>
    [DllImport("libMirovexDAQ.so", EntryPoint = "CreateNewDaqProgram")]
    static extern DaqSts CreateNewDaqProgram(ref DaqProgram.sDaqProgram pProgram);

    [DllImport("libMirovexDAQ.so", EntryPoint = "AddDaqPingCommand")]
    static extern DaqSts AddDaqPingCommand(Ping.sDaqPing daqCommand, uint index);

    [DllImport("libMirovexDAQ.so", EntryPoint = "AddDaqEjectCommand")]
    static extern DaqSts AddDaqEjectCommand(Eject.sDaqEject daqCommand, uint index);

    [DllImport("libMirovexDAQ.so", EntryPoint = "AddDaqLoopCommand")]
    static extern DaqSts AddDaqLoopCommand(Loop.sDaqBeginLoop daqCommand, uint index);

    [DllImport("libMirovexDAQ.so", EntryPoint = "AddDaqEndLoopCommand")]
    static extern DaqSts AddDaqEndLoopCommand(DaqEndLoop.sDaqEndLoop daqCommand, uint index);

    [DllImport("libMirovexDAQ.so", EntryPoint = "AddDaqNOPCommand")]
    static extern DaqSts AddDaqNOPCommand(NOP.sDaqNOP daqCommand, uint index);

    [DllImport("libMirovexDAQ.so", EntryPoint = "ReleaseDaqPrograms")]
    static extern DaqSts ReleaseDaqPrograms();

    [DllImport("libMirovexDAQ.so", EntryPoint = "InitDaq")]
    public static extern DaqSts InitDaq();

    [DllImport("libMirovexDAQ.so", EntryPoint = "DebugTraceStagedDaqProgram")]
    static extern void DebugTraceStagedDaqProgram();

    [DllImport("libMirovexDAQ.so", EntryPoint = "AllocationTest")]
    static extern DaqSts AllocationTest(out IntPtr buffer, uint size);

    [DllImport("libMirovexDAQ.so", EntryPoint = "GetLastDaqError")]
    static extern DaqSts GetLastDaqError(StringBuilder errorString, int maxSize);

    [DllImport("libMirovexDAQ.so", EntryPoint = "TakeErrorLogSnapshot")]
    static extern DaqSts TakeErrorLogSnapshot(out uint numTotalEntries, out uint currentRtosTime);

    [DllImport("libMirovexDAQ.so", EntryPoint = "GetErrorLogEntry")]
    static extern DaqSts GetErrorLogEntry(uint index, out DaqErrorLog.sDaqErrorLogEntry errorLog);

    [DllImport("libMirovexDAQ.so", EntryPoint = "ClearErrorLog")]
    static extern DaqSts ClearErrorLog();

    [DllImport("libMirovexDAQ.so", EntryPoint = "PrintDaqErrorToString")]
    static extern DaqSts PrintDaqErrorToString(DaqSts sts, StringBuilder errorString, int maxSize);

    [DllImport("libMirovexDAQ.so", EntryPoint = "DoToneBinary")]
    static extern DaqSts DoToneBinary(ref uint programHandle, ref uint numberOfFrames);

    [DllImport("libMirovexDAQ.so", EntryPoint = "ResetPulser")]
    static extern DaqSts ResetPulser(bool clearMemory);

    [DllImport("libMirovexDAQ.so", EntryPoint = "ClearInstrument")]
    static extern DaqSts ClearInstrument();

    [DllImport("libMirovexDAQ.so", EntryPoint = "SetOutput")]
    static extern DaqSts SetOutput(int state);

    [DllImport("libMirovexDAQ.so", EntryPoint = "GetOutput")]
    static extern int GetOutput();

    [DllImport("libMirovexDAQ.so", EntryPoint = "ConfigureTrigger")]
    static extern DaqSts ConfigureTrigger(int stateArmed, int modeContinuous, int sourceImmediate, int dataUninitialized);

    [DllImport("libMirovexDAQ.so", EntryPoint = "TrigArm")]
    static extern DaqSts TrigArm(int arm);

    [DllImport("libMirovexDAQ.so", EntryPoint = "IsTrigArmed")]
    static extern int IsTrigArmed();

    [DllImport("libMirovexDAQ.so", EntryPoint = "TrigMode")]
    static extern DaqSts TrigMode(int continuous);

    [DllImport("libMirovexDAQ.so", EntryPoint = "IsTrigModeContinuous")]
    static extern int IsTrigModeContinuous();

    [DllImport("libMirovexDAQ.so", EntryPoint = "TrigSource")]
    static extern DaqSts TrigSource(int immediate);

    [DllImport("libMirovexDAQ.so", EntryPoint = "IsTrigSourceImmediate")]
    static extern int IsTrigSourceImmediate();

    [DllImport("libMirovexDAQ.so", EntryPoint = "SetAmplitudeVoltage")]
    static extern DaqSts SetAmplitudeVoltage(float amplitude);

    [DllImport("libMirovexDAQ.so", EntryPoint = "GetAmplitude")]
    static extern float GetAmplitude();

    [DllImport("libMirovexDAQ.so", EntryPoint = "DisassembleProgram")]
    static extern int DisassembleProgram(uint handle, StringBuilder version, int maxSize);

    /// <summary>
    /// ushort and float arrays are blittable, so the marshaller pins them and passes a pointer.
    /// Native writes made by the Upload variants therefore land directly in the caller's array.
    /// </summary>
    [DllImport("libMirovexDAQ.so", EntryPoint = "DownloadTransducerEqLUT")]
    static extern DaqSts DownloadTransducerEqLUT(
      [MarshalAs(UnmanagedType.LPArray, SizeConst = NUM_XDUCR_LUT_ENTRIES)]
        ushort[] lut);

    [DllImport("libMirovexDAQ.so", EntryPoint = "UploadTransducerEqLUT")]
    static extern DaqSts UploadTransducerEqLUT(
      [MarshalAs(UnmanagedType.LPArray, SizeConst = NUM_XDUCR_LUT_ENTRIES)]
        ushort[] lut);

    [DllImport("libMirovexDAQ.so", EntryPoint = "DownloadChirpLUT")]
    static extern DaqSts DownloadChirpLUT(
      [MarshalAs(UnmanagedType.LPArray, SizeConst = NUM_CHIRP_LUT_ENTRIES)]
        ushort[] lut);

    [DllImport("libMirovexDAQ.so", EntryPoint = "UploadChirpLUT")]
    static extern DaqSts UploadChirpLUT(
      [MarshalAs(UnmanagedType.LPArray, SizeConst = NUM_CHIRP_LUT_ENTRIES)]
        ushort[] lut);

    [DllImport("libMirovexDAQ.so", EntryPoint = "DownloadOutputVoltageGainLUT")]
    static extern DaqSts DownloadOutputVoltageGainLUT(
      [MarshalAs(UnmanagedType.LPArray, SizeConst = NUM_OUTPUT_VOLTAGE_GAIN_LUT_ENTRIES)]
        float[] lut);

    [DllImport("libMirovexDAQ.so", EntryPoint = "UploadOutputVoltageGainLUT")]
    static extern DaqSts UploadOutputVoltageGainLUT(
      [MarshalAs(UnmanagedType.LPArray, SizeConst = NUM_OUTPUT_VOLTAGE_GAIN_LUT_ENTRIES)]
        float[] lut);

    [DllImport("libMirovexDAQ.so", EntryPoint = "PrintFpgaVersion")]
    static extern int PrintFpgaVersion(StringBuilder version, int maxSize);

    [DllImport("libMirovexDAQ.so", EntryPoint = "GetVersion")]
    public static extern DaqSts GetVersion(
      out uint fpgaBuildDate, out uint fpgaBuilTime, out uint RTOSMajor, out uint RTOSMinor, out uint RTOSSubVersion, out uint RTOSBuild);

    [DllImport("libMirovexDAQ.so", EntryPoint = "SetFlybyCaptureWindowAdjustment")]
    public static extern DaqSts SetFlybyCaptureWindowAdjustment(
      uint programHandle, uint captureCmdIndexTrigger, int captureWindowAdjustment);

    [DllImport("libMirovexDAQ.so", EntryPoint = "SetDaqDelays")]
    public static extern DaqSts SetDaqDelays(
      uint propagationDelay, uint ampRampTime, uint txDelay, uint rxDelay);

    [DllImport("libMirovexDAQ.so", EntryPoint = "SetPulserVoltageLimits")]
    public static extern DaqSts SetPulserVoltageLimits(
      uint minScaledAmpsOut, uint maxScaledAmpsOut);

    [DllImport("libMirovexDAQ.so", EntryPoint = "SetWfgMode")]
    static extern DaqSts SetWfgMode(bool analog);

    [DllImport("libMirovexDAQ.so", EntryPoint = "GetWfgMode")]
    public static extern DaqSts GetWfgMode(out bool isAnalog);

    [DllImport("libMirovexDAQ.so", EntryPoint = "GetWfgLegacyMode")]
    public static extern DaqSts GetWfgLegacyMode(out bool isLegacyMode);

    [DllImport("libMirovexDAQ.so", EntryPoint = "DisableWfgLegacyMode")]
    public static extern DaqSts DisableWfgLegacyMode();

    /// <summary>
    /// Optional. Every logging call checks it for null first, and the parameterless constructor
    /// leaves it unset.
    /// </summary>
    public ILogger Logger { get; set; }

    /// <summary>
    /// When true, most methods return fixed text or skip their native call. The upload methods,
    /// GetLoggedErrors, ClearDaqErrorLog, ErrorCodeToString and SetFlybyCaptureWindowAdjustment
    /// call the library regardless of this flag.
    /// </summary>
    internal bool Simulation { get; set; }

    /// <summary>
    /// Assigned by DownloadAndCompileDaqProgram on both the simulated and hardware paths. The
    /// handle and frame count below are written only on the hardware path, from DoToneBinary.
    /// </summary>
    public DaqProgram CurrentDAQProgram { get; set; }
    /// <summary>
    /// GetWaveformDisassembly and SetFlybyCaptureWindowAdjustment address the compiled program
    /// through this handle, so it stays 0 until a program has been compiled on hardware.
    /// </summary>
    public uint CurrentDAQProgramHandle { get; set; }
    public uint ExpectedFrameCount { get; set; }

    /// <summary>
    /// Defaults to hardware mode with no program and no logger.
    /// </summary>
    public Pulser()
    {
      Simulation = false;
      CurrentDAQProgram = null;
    }

    /// <summary>
    /// Chains to the parameterless constructor first, then sets the logger and the simulation flag.
    /// </summary>
    public Pulser(bool simulate, ILogger logger)
      : this()
    {
      Logger = logger;
      Simulation = simulate;
    }

    /// <summary>
    /// Query pulser for version
    /// </summary>
    /// <returns></returns>
    public string GetVersionString()
    {
      // The 15-character buffer and the matching maxSize cap the length of the native version
      // string. In simulation, fixed text is returned instead.
      int Size = 15;
      StringBuilder version = new StringBuilder(Size);

      if (Simulation)
      {
        version.Append("WFG3,0.0.0.s");
      }
      else
      {
        GetPulserVersion(version, Size);
      }

      return version.ToString();
    }

    /// <summary>
    /// Query pulser legacy mode state
    /// </summary>
    public bool LegacyModeDisabled()
    {
      // Stays true in simulation, so the method reports legacy mode as already disabled without
      // querying the hardware.
      bool disabled = true;

      if (!Simulation)
      {
        DaqSts sts = DaqSts.SUCCESS;
        bool isLegacyMode = false;

        sts = GetWfgLegacyMode(out isLegacyMode);

        if (sts != DaqSts.SUCCESS)
        {
          // The failure text omits the library's last-error string (appendLastError is false),
          // unlike most other errors thrown by this class.
          throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString("Error calling GetWfgLegacyMode()", sts, false), ErrorSeverity.ERROR);
        }

        disabled = !isLegacyMode;
      }

      return disabled;
    }

    /// <summary>
    /// Tell FPGA to transition from legacy mode to normal operation mode
    /// </summary>
    public void DisableHardwareLegacyMode()
    {
      // Does nothing in simulation. On hardware, any status other than SUCCESS throws.
      if (!Simulation)
      {
        DaqSts sts = DaqSts.SUCCESS;

        sts = DisableWfgLegacyMode();

        if (sts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString("Error calling DisableWfgLegacyMode()", sts, false), ErrorSeverity.ERROR);
        }
      }
    }

    /// <summary>
    /// Gets version of RTOS and FPGA code on pulser
    /// </summary>
    /// <returns>String containing RTOS and FPGA version text</returns>
    public string GetRtosAndFpgaVersionString()
    {
      // A single 500-character buffer receives the combined RTOS and FPGA text.
      int Size = 500;
      StringBuilder version = new StringBuilder(Size);

      if (Simulation)
      {
        version.Append("simulation\nRTOS Version\nFPGA Version\n");
      }
      else
      {
        // On failure the method logs and prints a message but does not throw. It still returns
        // whatever text the buffer holds, which may be empty.
        if (PrintFpgaVersion(version, Size) == NOT_OK)
        {
          if (Logger != null)
            Logger.WriteError(EventIDs.PULSER, "Error getting FPGA version info");
          Console.WriteLine("Error getting FPGA version info");
        }
      }

      return version.ToString();
    }

    /// <summary>
    /// Gets waveform disassembly for given waveform
    /// </summary>
    /// <param name="waveFormType"></param>
    /// <returns>disassembled waveform string</returns>
    public string GetWaveformDisassembly(int waveFormType)
    {
      // Disassembles the program last compiled by DownloadAndCompileDaqProgram, found through
      // CurrentDAQProgramHandle, into a buffer of up to 20480 characters.
      int Size = 20480;
      StringBuilder version = new StringBuilder(Size);

      if (Simulation)
      {
        version.Append("simulation\nprogram\ndata\n");
      }
      else
      {
        // Failures here are logged only at trace level, and the buffer contents are still
        // returned.
        if (DisassembleProgram(CurrentDAQProgramHandle, version, Size) == NOT_OK)
        {
          Console.WriteLine("Error getting disassembly into mono");
          if (Logger != null)
            Logger.WriteTrace(EventIDs.PULSER, "Error getting disassembly into mono");
        }
      }
      return version.ToString();
    }

    /// <summary>
    /// Builds "message; Error Code &lt;enum name&gt;: &lt;library text&gt;". With appendLastError
    /// it adds "; Last DAQ Error: &lt;GetLastError()&gt;". ErrorCodeToString always queries the
    /// native library, while GetLastError returns fixed text in simulation.
    /// </summary>
    public string CreateErrorString(string message, DaqSts errorCode, bool appendLastError)
    {
      string error = string.Empty;

      if (appendLastError)
      {
        error = string.Format("{0}; Error Code {1}: {2}; Last DAQ Error: {3}", message, errorCode, ErrorCodeToString(errorCode), GetLastError());
      }
      else
      {
        error = string.Format("{0}; Error Code {1}: {2}", message, errorCode, ErrorCodeToString(errorCode));
      }

      return error;
    }

    /// <summary>
    /// Get text string of last error.
    /// </summary>
    /// <returns></returns>
    public string GetLastError()
    {
      // In simulation the text is always "simulated error". Otherwise the native call fills up to
      // MAX_ERROR_STRING_SIZE characters, and its status is ignored.
      StringBuilder err = new StringBuilder(MAX_ERROR_STRING_SIZE);

      if (Simulation)
      {
        err.Append("simulated error");
      }
      else
      {
        GetLastDaqError(err, MAX_ERROR_STRING_SIZE);
      }

      return err.ToString();
    }

    public List<DaqErrorLog> GetLoggedErrors(DateTime clientTime)
    {
      List<DaqErrorLog> errList = new List<DaqErrorLog>();
      DaqErrorLog.sDaqErrorLogEntry errEntry;
      uint i, numEntries, rtosTime;
      // The snapshot fixes the entry count and the current RTOS time. Each entry is then read by
      // index and wrapped in a DaqErrorLog together with that RTOS time and clientTime. There is
      // no simulation branch.
      DaqSts sts = TakeErrorLogSnapshot(out numEntries, out rtosTime);

      // If the snapshot fails, an empty list is returned.
      if (sts == DaqSts.SUCCESS)
      {
        // The loop stops at the first entry that fails to read, keeping the entries read before
        // it. For example, with 5 entries and entry 3 failing, entries 0 to 2 are returned.
        for (i = 0; sts == DaqSts.SUCCESS && i < numEntries; ++i)
        {
          sts = GetErrorLogEntry(i, out errEntry);
          if (sts == DaqSts.SUCCESS)
          {
            errList.Add(new DaqErrorLog(errEntry, rtosTime, clientTime));
          }
        }
      }

      return errList;
    }

    public void ClearDaqErrorLog()
    {
      // Calls straight into the library. The returned status is ignored, so a failed clear goes
      // unreported.
      ClearErrorLog();
    }

    /// <summary>
    /// Get text string of last error.
    /// </summary>
    /// <returns></returns>
    public string GetErrorLog()
    {
      // Reads the same source as GetLastError, the library's last-error string, not the logged
      // entries that GetLoggedErrors reads.
      StringBuilder err = new StringBuilder(MAX_ERROR_STRING_SIZE);

      if (Simulation)
      {
        err.Append("simulated error");
      }
      else
      {
        GetLastDaqError(err, MAX_ERROR_STRING_SIZE);
      }

      return err.ToString();
    }

    /// <summary>
    /// convert error code into text.
    /// </summary>
    /// <param name="errorCode"></param>
    /// <returns></returns>
    public string ErrorCodeToString(DaqSts errorCode)
    {
      var err = new StringBuilder(MAX_ERROR_STRING_SIZE);
      // The status is ignored, so a failed call returns whatever the buffer holds, which may be
      // empty.
      PrintDaqErrorToString(errorCode, err, MAX_ERROR_STRING_SIZE);
      return err.ToString();
    }

    /// <summary>
    /// Downloads the commands in the order DaqProgram.CountCommands counts them, nCmds being the
    /// next index: each command, then a Loop's body and a DaqEndLoop closing it. A Loop that never
    /// runs (count 0, not forever) goes without body or end. Stops at the first failure.
    /// </summary>
    DaqSts DownloadCommandNodes(List<DaqBase> commands, ref uint nCmds)
    {
      DaqSts sts = DaqSts.SUCCESS;

      foreach (DaqBase command in commands)
      {
        // Null entries are skipped without consuming an index, so the commands that follow keep
        // consecutive indices.
        if (command == null)
          continue;

        // Each command is converted by ToStructure into its native struct and placed at nCmds. The
        // post-increment gives the next command the following index. A command of any other type
        // adds nothing and uses no index, but its body is still walked below.
        if (command is Ping)
          sts = AddDaqPingCommand((Ping.sDaqPing)command.ToStructure(), nCmds++);
        else if (command is Eject)
          sts = AddDaqEjectCommand((Eject.sDaqEject)command.ToStructure(), nCmds++);
        else if (command is Loop)
          sts = AddDaqLoopCommand((Loop.sDaqBeginLoop)command.ToStructure(), nCmds++);
        else if (command is DaqEndLoop)
          sts = AddDaqEndLoopCommand((DaqEndLoop.sDaqEndLoop)command.ToStructure(), nCmds++);
        else if (command is NOP)
          sts = AddDaqNOPCommand((NOP.sDaqNOP)command.ToStructure(), nCmds++);

        // Example: [Ping, Loop count 2 {Ping, Eject}, NOP] gets indices Ping 0, Loop 1, Ping 2,
        // Eject 3, end 4, NOP 5, leaving nCmds at 6. The recursion shares nCmds by ref, so nested
        // commands continue the same numbering.
        if (sts == DaqSts.SUCCESS && command.Commands != null && !(command is Loop loop && loop.count == 0 && !loop.forever))
        {
          sts = DownloadCommandNodes(command.Commands, ref nCmds);
          // A closing DaqEndLoop is generated only for a Loop and only after its body succeeds. A
          // non-Loop command with children gets those children but no closing entry. A DaqEndLoop
          // object already present in a list is downloaded as an ordinary command.
          if (sts == DaqSts.SUCCESS && command is Loop)
            sts = AddDaqEndLoopCommand((DaqEndLoop.sDaqEndLoop)new DaqEndLoop().ToStructure(), nCmds++);
        }

        // The first failing status ends the walk and is returned. nCmds has already moved past the
        // index that failed.
        if (sts != DaqSts.SUCCESS)
          break;
      }

      return sts;
    }

    public void DownloadAndCompileDaqProgram(DaqProgram daqProgram, bool releaseDaqPrograms = true)
    {
      DaqSts sts = DaqSts.SUCCESS;
      // Stored first, so it reflects the requested program even when simulation or a later failure
      // prevents compilation.
      CurrentDAQProgram = daqProgram;

      if (Simulation)
      {
        // In simulation a null program is tolerated and simply produces no output.
        if (daqProgram != null)
        {
          Console.WriteLine(string.Format("XmlStringToDaqProgram simulated. Program name: {0}", daqProgram.Name));
          if (Logger != null)
            Logger.WriteTrace(EventIDs.PULSER, string.Format("XmlStringToDaqProgram simulated. Program name: {0}", daqProgram.Name));
        }
      }
      else
      {
        // With releaseDaqPrograms false this step is skipped, and sts stays SUCCESS.
        if (releaseDaqPrograms)
          sts = ReleaseDaqPrograms();

        if (sts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.HARDWARE, SubsystemCode.CORE_PULSER, CreateErrorString("Error freeing DaqPrograms", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }

        // On this path daqProgram must not be null, because ToStructure is called on it directly.
        DaqProgram.sDaqProgram hardwareDaqProgram = (DaqProgram.sDaqProgram)daqProgram.ToStructure();
        sts = CreateNewDaqProgram(ref hardwareDaqProgram);

        if (sts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.HARDWARE, SubsystemCode.CORE_PULSER, CreateErrorString("Error creating new DaqProgram. CreateNewDaqProgram Unsuccessful", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }

        // Command indices start at 0 for each new program.
        uint nCmds = 0;
        sts = DownloadCommandNodes(daqProgram.Commands, ref nCmds);

        if (sts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.HARDWARE, SubsystemCode.CORE_PULSER, CreateErrorString("Error downloading DaqProgram command nodes", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }

        uint numFrames = 0;
        uint programHandle = 0;
        // DoToneBinary compiles the staged commands and reports the program handle and frame
        // count. Both are stored before the status check, so after a failure the properties hold
        // whatever values the call left.
        sts = DoToneBinary(ref programHandle, ref numFrames);
        CurrentDAQProgramHandle = programHandle;
        ExpectedFrameCount = numFrames;

        if (sts != DaqSts.SUCCESS)
        {
          // Compile failures use INVALID_DAQ_PROGRAM, while the staging steps above use HARDWARE.
          throw new CoreException(ErrorCode.INVALID_DAQ_PROGRAM, SubsystemCode.CORE_PULSER, CreateErrorString("Error compiling DaqProgram", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }
      }
    }

    /// <summary>
    /// Set Flyby Capture Window Adjustment for current daq program
    /// </summary>
    /// <param name="captureCmdIndexTrigger">Index of last sNode in flyby capture command</param>
    /// <param name="captureWindowAdjustment">Desired adjustment to capture window (in microseconds), positive = more capture after signal detection, negative = earlier into capture window</param>
    /// <returns>bool success = results of calling dll</returns>
    public bool SetFlybyCaptureWindowAdjustment(uint captureCmdIndexTrigger, float captureWindowAdjustment)
    {
      // Has no simulation branch and always targets CurrentDAQProgramHandle. It returns true when
      // the call succeeds; any other status throws.
      bool success = true;
      DaqSts sts = DaqSts.SUCCESS;

      //Convert float microseconds into ticks
      sts = SetFlybyCaptureWindowAdjustment(CurrentDAQProgramHandle, captureCmdIndexTrigger, DaqBase.ConvertMicroSecondsToTicks(captureWindowAdjustment));
      if (sts != DaqSts.SUCCESS)
      {
        success = false;
        throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString("Error setting flyby capture window", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
      }

      return success;
    }

    /// <summary>
    /// All four values are in microseconds and are converted to ticks by
    /// DaqBase.ConvertMicroSecondsToTicks before the native call. Nothing is sent in simulation.
    /// </summary>
    public void SetDaqDelays(double propagationDelay, double ampRampTime, double txDelay, double rxDelay)
    {
      DaqSts sts = DaqSts.SUCCESS;

      if (!Simulation)
      {
        sts = SetDaqDelays((uint)DaqBase.ConvertMicroSecondsToTicks((float)propagationDelay),
                           (uint)DaqBase.ConvertMicroSecondsToTicks((float)ampRampTime),
                           (uint)DaqBase.ConvertMicroSecondsToTicks((float)txDelay),
                           (uint)DaqBase.ConvertMicroSecondsToTicks((float)rxDelay));
        if (sts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString("Error setting DAQ delays", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }
      }
    }

    /// <summary>
    /// Both limits are converted from volts to scaled amplifier units by DaqBase. The method
    /// returns true in simulation or on success, and throws otherwise.
    /// </summary>
    public bool SetPulserVoltageLimits(float minVolts, float maxVolts)
    {
      bool success = true;

      if (!Simulation)
      {
        DaqSts sts = SetPulserVoltageLimits(DaqBase.ConvertVoltageToScaledAmplifier(minVolts), DaqBase.ConvertVoltageToScaledAmplifier(maxVolts));
        if (sts != DaqSts.SUCCESS)
        {
          success = false;
          throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString("Error setting Pulser voltage limits", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }
      }

      return success;
    }

    /// <summary>
    /// Passes the array through unchanged. In simulation nothing is sent and the method returns
    /// true.
    /// </summary>
    public bool DownloadTransducerEqLUTList(ushort[] lutList)
    {
      bool success = true;
      DaqSts sts = DaqSts.SUCCESS;

      if (!Simulation)
      {
        sts = DownloadTransducerEqLUT(lutList);
        if (sts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.CORE_PULSER, CreateErrorString("Error DownloadTransducerEqLUTList", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }
      }

      return success;
    }

    /// <summary>
    /// Example: index 100 gives 100 × 200 / 4096 = 4.8828125 MHz, and the highest index, 511, gives
    /// about 24.95 MHz.
    /// </summary>
    private float ScaledFrequencyToMhz(uint scaledFreq)
    {
      return (float)scaledFreq * WfgClkMHz / PhaseAccLength;
    }
    private ushort ScaleTransducerGain(double gain)
    {
      // The cast truncates toward zero: 1.25 becomes 20480, and 0.99999 becomes 16383 rather than
      // 16384.
      ushort scaledGain = (ushort)(gain * XDUCER_EQ_LUT_ONE);

      return scaledGain;
    }

    public bool SetFrequencyEqualizationLut(LUT1D frequencyEqualizationLut)
    {
      // Init is called on the table before any FindY. Each of the 512 entries then goes from index
      // to MHz, to the interpolated gain, to fixed point, and the full table is downloaded in one
      // call.
      ushort[] lutList = new ushort[NUM_XDUCR_LUT_ENTRIES];
      frequencyEqualizationLut.Init();
      for (uint i = 0; i < NUM_XDUCR_LUT_ENTRIES; ++i)
      {
        double frequency = ScaledFrequencyToMhz(i);
        lutList[i] = ScaleTransducerGain(frequencyEqualizationLut.FindY(frequency));
      }

      return DownloadTransducerEqLUTList(lutList);
    }

    public ushort[] UploadTransducerEqLUTList()
    {
      // A fresh array receives the table. The method returns it when the native call succeeds and
      // throws INVALID_PARAMETER otherwise.
      ushort[] lutList = new ushort[NUM_XDUCR_LUT_ENTRIES];

      // The upload methods for the chirp and gain tables do not check
      // Simulation, so they always call the native library.
      DaqSts sts = UploadTransducerEqLUT(lutList);
      if (sts != DaqSts.SUCCESS)
      {
        throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.CORE_PULSER, CreateErrorString("Error UploadTransducerEqLUTList", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
      }

      return lutList;
    }

    public bool DownloadChirpLUTList(ushort[] lutList)
    {
      bool success = true;
      DaqSts sts = DaqSts.SUCCESS;

      // Like the transducer and gain downloads, this method is skipped in simulation.
      if (!Simulation)
        sts = DownloadChirpLUT(lutList);
      // In simulation sts is still SUCCESS, so nothing is thrown and the method returns true.
      if (sts != DaqSts.SUCCESS)
      {
        throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.CORE_PULSER, CreateErrorString("Error DownloadChirpLUTList", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
      }

      return success;
    }

    public ushort[] UploadChirpLUTList()
    {
      // Like the transducer upload, this fills a fresh array and throws on any failure status.
      ushort[] lutList = new ushort[NUM_CHIRP_LUT_ENTRIES];
      DaqSts sts = UploadChirpLUT(lutList);
      if (sts != DaqSts.SUCCESS)
      {
        throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.CORE_PULSER, CreateErrorString("Error UploadChirpLUTList", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
      }

      return lutList;
    }

    public bool DownloadOutputVoltageGainLUTList(float[] lutList)
    {
      bool success = true;

      // Sends float entries as-is. Nothing is sent in simulation.
      if (!Simulation)
      {
        DaqSts sts = DownloadOutputVoltageGainLUT(lutList);
        if (sts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.CORE_PULSER, CreateErrorString("Error DownloadOutputVoltageGainLUTList", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }
      }

      return success;
    }

    public float[] UploadOutputVoltageGainLUTList()
    {
      // Filled in place by the native call through the pinned array.
      float[] lutList = new float[NUM_OUTPUT_VOLTAGE_GAIN_LUT_ENTRIES];
      DaqSts sts = UploadOutputVoltageGainLUT(lutList);
      if (sts != DaqSts.SUCCESS)
      {
        throw new CoreException(ErrorCode.INVALID_PARAMETER, SubsystemCode.CORE_PULSER, CreateErrorString("Error UploadOutputVoltageGainLUTist", sts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
      }

      return lutList;
    }

    /// <summary>
    /// Convert a "amplifier voltage index" into actual voltage
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public double VoltageOutputGainIndexToVolts(uint index)
    {
      // Shifting left by 7 multiplies the index by 128, so index 1 becomes 128 and index 511
      // becomes 65408 scaled-amplifier units before conversion to volts.
      return DaqBase.ConvertScaledAmplifierOutToVoltage(index << 7);
    }

    /// <summary>
    /// Download waveform shape (AKA transmit power profile) from a given Lookup Table object into the Pulser.
    /// </summary>
    /// <param name="outputVoltageGainLUT"></param>
    public bool SetOutputVoltageGainLUT(LUT1D outputVoltageGainLUT, double transducerGain)
    {
      float[] lutData = new float[NUM_OUTPUT_VOLTAGE_GAIN_LUT_ENTRIES];
      // Init is called on the table before it is sampled. Each of the 512 entries is then read at
      // the voltage that its index maps to.
      outputVoltageGainLUT.Init();
      // Account for zero/NaN transducer gain values
      if (double.IsNaN(transducerGain) || transducerGain == 0.0)
      {
        // For example, a gain of 0 becomes 1.0, so the table values are downloaded unscaled
        // instead of all turning into 0.
        transducerGain = 1.0;
      }
      for (uint i = 0; i < NUM_OUTPUT_VOLTAGE_GAIN_LUT_ENTRIES; ++i)
      {
        double index = VoltageOutputGainIndexToVolts(i);
        // For example, a transducerGain of 2.0 and a FindY result of 0.3 store 0.6f.
        lutData[i] = (float)(transducerGain * outputVoltageGainLUT.FindY(index));
      }
      return this.DownloadOutputVoltageGainLUTList(lutData);
    }

    /// <summary>
    /// This function calls the external DLL function that exercises all of the marshaling calls that allocate buffers externally
    /// The size of the allocated buffer is given by the number of samples on input.
    /// </summary>
    private void TestExternalMemoryAllocation()
    {
      int Size = 25;
      IntPtr pArray;

      // Asks the native side to allocate 25 ints, then prints the values read back from that
      // unmanaged buffer.
      AllocationTest(out pArray, (uint)Size);

      Console.WriteLine("Allocation called.");

      int[] mngdArray = new int[Size];

      Console.WriteLine("ptrArray = {0}, mngdArray = {1}", Marshal.ReadInt32(pArray, 0), mngdArray);
      Console.WriteLine("Marshalled data.");

      if (mngdArray == null)
      {
        Console.WriteLine("Marshalled data is null");
      }

      for (int i = 0; i < Size; ++i)
      {
        // Reads at byte offset i × sizeof(int), that is 0, 4, 8 and so on, matching int elements
        // packed back to back.
        Console.WriteLine("allocated index {0} = {1}", i, Marshal.ReadInt32(pArray, i * sizeof(int)));
      }
    }

    public bool DownloadAndCompileDaqProgramXml(string daqProgramXml, bool releaseDaqPrograms = true)
    {
      try
      {
        // The deserialized program is stored here, and DownloadAndCompileDaqProgram then stores it
        // again before compiling.
        CurrentDAQProgram = DaqProgram.DeserializeMe(daqProgramXml);
        DownloadAndCompileDaqProgram(CurrentDAQProgram, releaseDaqPrograms);
      }
      catch (Exception e)
      {
        // Every failure is rethrown as INVALID_DAQ_PROGRAM, including CoreExceptions that
        // compilation raised with HARDWARE codes. Only the message and one level of inner message
        // survive.
        string errorMessage = e.Message;
        if (e.InnerException != null)
        {
          errorMessage += "; Inner Exception: " + e.InnerException.Message;
        }

        // If this is an XML exeception, add some useful information about where it happened.
        if (e is XmlException)
        {
          var xmle = (XmlException)e;
          // For an XmlException the message is replaced rather than extended, so it carries the
          // line and position in place of the inner-exception text.
          errorMessage = string.Format("; DAQ Program XML Error on line {0} position {1}. Message: {2}, Data: {3}", xmle.LineNumber, xmle.LinePosition, xmle.Message, xmle.Data);
        }
        throw new CoreException(ErrorCode.INVALID_DAQ_PROGRAM, SubsystemCode.CORE_PULSER, errorMessage, EventIDs.PULSER, ErrorSeverity.ERROR);
      }
      // Failures always throw, so the method only ever returns true.
      return true;
    }

    /// <summary>
    /// Tell Pulser to reset
    /// </summary>
    public bool Reset()
    {
      // In simulation the method does nothing and returns true.
      bool success = true;
      DaqSts daqSts = DaqSts.SUCCESS;
      if (Simulation)
      {
      }
      else
      {
        // Passes false for clearMemory.
        daqSts = ResetPulser(false);
        if (daqSts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString("Error resetting pulser", daqSts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }        
      }

      return success;
    }

    /// <summary>
    /// Tell Pulser Which output mode to use
    /// </summary>
    public bool SetPulserMode(bool analog)
    {
      bool success = true;
      DaqSts daqSts = DaqSts.SUCCESS;

      if (Simulation)
      {
      }
      else
      {
        // The flag goes straight to SetWfgMode. On failure, its value (True or False) is appended
        // directly to the method name in the message.
        daqSts = SetWfgMode(analog);
        if (daqSts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString(string.Format("Error calling SetPulserMode{0}", analog), daqSts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }
      }
      return success;
    }

    /// <summary>
    /// Query whether Pulser is in analog output mode
    /// </summary>
    public bool PulserIsInAnalogMode()
    {
      // In simulation the method always reports false (not analog).
      bool isAnalog = false;

      if (Simulation)
      {
      }
      else
      {
        var daqSts = GetWfgMode(out isAnalog);
        if (daqSts != DaqSts.SUCCESS)
        {
          throw new CoreException(ErrorCode.INTERNAL_ERROR, SubsystemCode.CORE_PULSER, CreateErrorString("Error calling GetWfgMode", daqSts, true), EventIDs.PULSER, ErrorSeverity.ERROR);
        }
      }

      return isAnalog;
    }
  }
}
