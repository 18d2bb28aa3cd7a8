using Mirovex.Core.Daq;
using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using System;
using System.Collections.Generic;


namespace Mirovex.Core.Interface
{
    /// <summary>
    /// Categories used to pick which commands are captured by StartRecordingCommands.
    /// </summary>
    public enum CommandCategory { None, Daq };

    /// <summary>
    /// Client view of the command server. It combines command, config and system contracts with
    /// connection handling, recording and playback.
    /// </summary>
    public interface ICmdClient : ICmdCoreServer, IConfigCoreServer, ISystemCoreServer
    {
        event EventHandler OnCommandPlaybackStarted;

        event EventHandler OnCommandPlaybackComplete;

        event EventHandler OnCommandRecordingStarted;

        event EventHandler OnCommandRecordingComplete;

        event EventHandler<CoreException> OnCoreServerException;

        /// <summary>
        /// Plain connection. SSLConnect is the encrypted alternative.
        /// </summary>
        void Connect(string host, int port);

        void Disconnect();

        Core.IScript.ScriptRunInfo ScriptRuntimeData { get; set; }

        bool SetPowerLedScene(PowerLedScene scene);

        bool SetAmplifierGain(AmplifierGain gain);

        /// <summary>
        /// This method executes axis motion based on the data in the path definition object.  It's used
        /// primarily by the directed actions to move in a certain direction and is looked up using 
        /// name matching to the input axisName parameter.
        /// Sometimes we want to go from A->B or B->A for an action, so a bool is provided to reverse
        /// the request items, which means the start position goes in the end parameters and vice versa.
        /// It's also an async value, so the callee should use the WaitForNoTargetMotion method to wait
        /// for the stages to stop after the command has been issued.
        /// 
        /// UPDATE 11/19/15: Added the suppressNotifyEvents bool parameter so that motion profiles can be executed
        /// without causing certain notify types to fire.  The entire reason for this notification structure is for the
        /// UI; but we're moving the entire UI to WPF now, so we need to rip that out.  Until we do it's important that 
        /// the incoming TCP commands to move are handled normally without UI events, so setting suppressNotifyEvents to false
        /// will skip firing those off.
        /// 
        /// UPDATE 11/20/15:  Added a second signature so that the event sound will only be fired of the CaptuTarget is MoveActuator...
        /// Performance & this method are intertwined, but we don't want to be playing the bell sound every time we move to a requested pathdef
        /// </summary>
        /// <param name="path"></param>
        /// <param name="axisName"></param>
        /// <param name="reverse"></param>
        /// <param name="suppressNotifyEvents"></param>
        void ExecuteAxisMotionFromPath(PathDefinition path, string axisName, bool reverse, bool suppressNotifyEvents = false);

        /// <summary>
        /// Gets the physical axes in the system with the specified name.
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        Axis GetAxis(string axis);

        AxisParameters ReloadAxisParameters();

        IOParameters ReloadIOParameters();

        TeachpointParameters ReloadTeachpointParameters();

        TransducerParameters ReloadTransducerParameters();

        SystemBoardParameters ReloadSystemBoardParameters();

        /// <summary>
        /// Return the capture data, timestamp and frequency result in the capture buffer identified by the buffer index.
        /// </summary>
        ResultData CollectSampledData(int bufferIndex, bool recalculateTimeAxis, bool triggerWaveform,
            string programName, bool calculateFeatures, bool clearBuffer, string fdmlName);

        /// <summary>
        /// Loads the Version parameters from the Server.
        /// </summary>
        /// <returns>Current set of Version parameters</returns>
        VersionParameters ReloadVersionParameters();

        /// <summary>
        /// Reads an XML file specified by the path, and converts it to a single contiguous string.
        /// </summary>
        string GetXMLFileAsString(string path);

        bool IsTcpClientConnected();

        /// <summary>
        /// This method executes axis motion based on the data in the path definition object.  It's used
        /// primarily by the directed actions to move in a certain direction and is looked up using 
        /// name matching to the input axisName parameter.
        /// Sometimes we want to go from A->B or B->A for an action, so a bool is provided to reverse
        /// the request items, which means the start position goes in the end parameters and vice versa.
        /// It's also an async value, so the callee should use the WaitForNoTargetMotion method to wait
        /// for the stages to stop after the command has been issued.
        /// <param name="pd">The path definition object to use</param>
        /// <param name="attemptVerify">If this call is made to simply preload a path for later use then we don't want to verify the state we preload to is valid.
        ///  For example we want to preload the device into its 'Down' state, so we want to load the 'Down' path profiles, but we don't want to check anything
        ///  like manifold moving as its impossible to preload that in the static method that is used to preload this data.
        ///  Moral of story unless there's a specific reason to use the preload function always allow this value to default to true.
        /// </param>
        /// <param name="loadAllProfiles">Defaults to true.  This parameter allows loading of precisely 1 profile assuming the path definition is not null,
        /// which is used for static calls of the MovePathDefinition such as Withdrawn, DeckUp, Fill, etc, which may wish to only partially load the path data</param>
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="reverse"></param>
        /// <param name="suppressNotifyEvents"></param>
        /// <param name="attemptVerify"></param>
        /// <param name="loadAllProfiles"></param>
        void MovePathDefinition(PathDefinition pd, bool reverse, bool suppressNotifyEvents, bool attemptVerify = true, bool loadAllProfiles = true);

        /// <summary>
        /// This method Sets any and all client loggers to the level provided.
        /// </summary>
        /// <param name="level"></param>
        /// <returns>True IIF successful</returns>
        bool SetAllLogLevels(LogLevel level);

        bool SetFdmlParameters(FdmlParameters fdmlParameters);

        bool SetFeatureDetectionParametersRAMOnly(List<Fdml> fdmls);

        /// <summary>
        /// Sets the composite triggers.  This blocks until the backend sends back a result
        /// This should only be called for diagnostic routines!!!!!
        /// </summary>
        /// <param name="dataTriggers"></param>
        /// <returns>TRUE on success</returns>
        bool SetDataTriggers(DataTriggers dataTriggers);

        /// <summary>
        /// Call this method to set the hardware version client side.
        /// This is done so that the commands CoreServer are called with are 
        /// exercising the proper versions of the API.
        /// </summary>
        /// <param name="systemBoardParameters"></param>
        bool SetSystemBoardParameters(SystemBoardParameters systemBoardParameters);

        /// <summary>
        /// Controls the fluidics assembly settings such as cw/ccw mux pump, withdraw wash pump etc
        /// </summary>
        bool SetFluidicsController(FluidicsController fluidicsController);

        bool SetFrequencyEqualizationLut(LUT1D frequencyEqualizationLut);

        bool SetInstrumentEventTriggerParameters(InstrumentEventTriggerParameters instrumentEventTriggerParameters);

        bool SetProductEventTriggerParameters(ProductEventTriggerParameters productEventTriggerParameters);

        bool SetPathParameters(PathParameters pp);

        bool SetRFModuleParameters(RFModuleParameters rfModuleParameters);

        bool SetTeachpointParameters(TeachpointParameters TeachpointParameters);

        bool SetTransducerParameters(TransducerParameters transducerParameters);

        bool SetVersionParameters(VersionParameters VersionParameters);

        /// <summary>
        /// Connect Client to SSL Server
        /// </summary>
        void SSLConnect(string host, int port);

        void SSLDisconnect();

        void StartRecordingCommands(List<CommandCategory> categories);

        /// <summary>
        /// Returns a uint. Playback and close use a uint handle from OpenRecordedCommands.
        /// </summary>
        uint SaveRecording(string fileName, string name, string description);

        uint StopRecordingCommands();

        void StopPlayingCommands();

        /// <summary>
        /// The name, description and categories stored in the recording come back through out
        /// parameters, along with the handle used by PlaybackCommands and CloseRecordedCommands.
        /// </summary>
        uint OpenRecordedCommands(string filename, out string name, out string description, out List<CommandCategory> categories);

        /// <summary>
        /// The handle must come from OpenRecordedCommands.
        /// </summary>
        void PlaybackCommands(uint handle, bool commandRepeateMode);

        void CloseRecordedCommands(uint handle);

        /// <summary>
        /// Tolerance defaults to NaN, meaning no tolerance was given by the caller.
        /// </summary>
        List<Teachpoint> WhereAmI(List<string> axes, double tolerence = double.NaN);

        void WriteMotionProfileToBoard(string axisName, MotionProfile axloc);

        bool SetTahoeIOController(TahoeIO tahoeIo);

        bool SetFluidicsPumpMode(string pumpName, Mirovex.Core.Interface.HardwareData.Pump.Mode mode);

        bool SetSimIOData(SimIOData data);

        /// <summary>
        /// The board version is passed as separate major and minor bytes.
        /// </summary>
        bool UpdateTransducerEEPROM(Transducer tr, byte boardVersionMajor, byte boardVersionMinor, int vendorId, string productNumber);

        bool UpdatePulserEEPROM(RFModule rf, byte boardVersionMajor, byte boardVersionMinor, int vendorId, string productNumber, int appFormatVersion);
    }


    /// <summary>
    /// Command contract for motion, capture, sensors, fluidics, lights, displays, power and logs.
    /// Most calls report success as a bool.
    /// </summary>
    public interface ICmdCoreServer
    {
        /// <summary>
        /// The trigger position is in microns, while other position calls here use millimetres.
        /// </summary>
        bool AddMotionTrigger(string axisName, double triggerPositionInMicrons, string relativeNamedPos);

        // -----------------------------------------------------------------------------------------
        // Used to determine if ALL axes (homeable axes) have been homed in the current system
        // -----------------------------------------------------------------------------------------
        bool AllAxesAreHomed();

        bool AllAxesAreProgrammed();

        bool AxisHasEncoder(string axis);

        // -----------------------------------------------------------------------------------------
        // The following methods place rather odd constraints on subsequent API calls therefore
        // they may be altogether removed from the API and not really cleanly supported.  Currently
        // they are simply added to the API so that they can be utilized in scripting for idle debug
        // purposes
        // -----------------------------------------------------------------------------------------
        bool CancelScriptEventTimer(string timerName);

        bool ClearAmpFault();

        bool ClearSimulatedCaptureData();

        /// <summary>
        /// Clear any lingering Daq errors, particularly useful for script development as many times
        /// an exception is thrown, causing some sequence of Daq states, where these error conditions
        /// need to be cleared so that the next script iteration is in a good state.
        /// </summary>
        bool ClearDaqErrorLog();

        bool ClearMotionTriggers(string axisName);

        bool ClearSpiLog();

        bool ConfigureNodeIfNecessary(NodeAddress nodeAddress);

        /// <summary>
        /// ATF counters and amplifiers are addressed by integer ID.
        /// </summary>
        bool DisableATFCounter(int ID);

        // -----------------------------------------------------------------------------------------
        // Returns a list of the nodes that the IO board is capable of addressing and communicating
        // with.
        // -----------------------------------------------------------------------------------------
        List<NodeVersionInfo> DiscoverNodes(int timeoutMsec);

        bool DisplaySpiLog();

        /// <summary>
        /// The chirp and transducer-equalisation tables are UInt16, while the output voltage gain
        /// table is float. The matching Upload calls return the same types.
        /// </summary>
        bool DownloadChirpLUT(UInt16[] lutList);

        bool DownloadTransducerEqLUT(UInt16[] lutList);

        bool DownloadOutputVoltageGainLUT(float[] lutList);

        bool EnableAmplifier(bool enable);

        bool EnablePulser(bool enable);

        bool EnableATFAmplifier(int ID, bool enable);

        bool EnableATFCounter(int ID);

        bool EraseAppImage(NodeAddress nodeAddress);

        /// <summary>
        /// pathNum selects a path stored on the axis node. GetMaxStorablePaths bounds how many
        /// exist.
        /// </summary>
        bool ExecuteAxisMotionProfile(string axisName, int pathNum, bool blocking);

        bool GenerateEvent(string source, string eventString);

        int[] GetAdjustedPeaks(int bufferIndex, int frame);

        int[] GetAFEPeaks(int bufferIndex, int frame);

        string GetAFEVersion();

        double GetAnalogSignalValueByName(string ioName);

        int GetATFAmplifierState(int id);

        int GetATFCounterState(int id);

        double GetAxisAcceleration(string axisName);

        double GetAxisDeceleration(string axisName);

        double GetAxisSpeed(string axisName);

        double GetAxisTemperatureInCelcius(string axisName);

        /// <summary>
        /// releaseData lets the buffer be freed as part of the read.
        /// </summary>
        Int16[] GetCaptureData(int bufferIndex, int frame, bool releaseData);

        uint GetConsoleLogMaxFileLength();

        uint GetConsoleLogMaxLogFiles();

        int GetCurrentPathNumber(string axisName);

        int GetCurrentSegmentNumber(string axisName);

        /// <summary>
        /// Daq "node error" definition logged with timestamp which is returned by server.
        /// </summary>
        /// <param name="clientTime"></param>
        /// <returns>Daq "node error" logged with timestamp</returns>
        List<DaqErrorLog> GetDaqErrorLog(DateTime clientTime);

        /// <summary>
        /// Like other waitTimeout parameters here, this is a uint.
        /// </summary>
        DaqMipStatus GetDaqMipStatus(uint waitTimeout);

        double ReadTahoeAnalogInput(int snsrID);

        int GetDigitalSignalValueByName(string ioName);

        int GetEncoderType(string axisName);

        int GetEncodersLastStatus(string axisName);

        /// <summary>
        /// Returns the frequency Result encapsulated in a DaqFrequencyResult class
        /// </summary>
        /// <param name="bufferIndex">Wavelength index of interest.</param>
        /// <param name="frame">Captured frame of interest</param>
        /// <returns>DAQ Frequency Result Data for indicated frame and row.</returns>
        DaqFrequencyResult GetFrequencyResult(int bufferIndex, int frame);

        /// <summary>
        /// Used to query the server for the version of the entire 
        /// instrument.  This includes the version of the API as well as the
        /// HW type of the daemons on the nodes.
        /// </summary>
        /// <returns></returns>
        HardwareVersion GetHardwareVersion(bool includeNodeVersions);

        Int16[] GetHilbertEnvelope(int bufferIndex, int frame);

        string GetLastAFEError();

        double GetLastCommandedEventPosition(string axisName);

        double GetLastHomeError(string axisName);

        string GetLastPulserError();

        /// <summary>
        /// Returns the maximum number of segments this motion profile can utilize.
        /// </summary>
        int GetMaxPathSegments(string axisName);

        /// <summary>
        /// Returns the max number of paths that can be stored on the indicated axis Node
        /// </summary>
        /// <param name="axisName"></param>
        /// <returns></returns>
        int GetMaxStorablePaths(string axisName);

        double GetCoreServerMemUsage();

        /// <summary>
        /// The arguments map to a generation, a blocking flag and large object heap compaction.
        /// </summary>
        double ForceGc(int generation, bool wait, bool includeLargeObjectHeap);

        DaqMipResult GetMIP(int bufferIndex, int frame);

        DaqDmaResult GetDMAResult(int bufferIndex);

        List<DaqDvaResult> GetDVAResults(int bufferIndex);

        /// <summary>
        /// Selects results by capture type and ping within repeating cycles of pingsPerCycle,
        /// starting at startOfCycle and limited to maxCycles.
        /// </summary>
        List<DaqRTOSResultData> GetSelectedDaqRTOSResultData(int bufferIndex, int[] captureTypes, int[] selectedPings, int pingsPerCycle, int startOfCycle, int maxCycles);

        string GetNodeVersion(NodeAddress nodeAddress);

        /// <summary>
        /// Returns the direction the indicated axis will move if the pathnum were
        /// to be executed.
        /// </summary>
        /// <param name="axisName"></param>
        /// <param name="pathNum"></param>
        /// <returns></returns>
        int GetPathDirection(string axisName, int pathNum);

        /// <summary>
        /// Returns the number of microsteps this axis will travel if the
        /// indicated path is executed on that axis.
        /// </summary>
        /// <param name="axisName"></param>
        /// <param name="pathNum"></param>
        /// <returns></returns>
        double GetPathLength(string axisName, int pathNum);

        /// <summary>
        /// Returns the number of steps required to reach the starting 
        /// position of the current path
        /// </summary>
        /// <returns></returns>
        int GetPathReadyStatus(string axisName, int pathNum);

        Int16[] GetPeakValues(int bufferIndex, int frame);

        double GetPositionInMillimeters(string axisName);

        double GetPower(int bufferIndex, int frame);

        string GetPulserVersion();

        double GetPulserTempC();

        double GetMainTempC();

        AmplifierGain GetAmplifierGain();

        List<List<Core.Daq.Feature.Feature>> GetQualifiedFeatures(int bufferIndex, string fdmlName);

        int GetRawAdcValue(string iopName);

        DaqResultHeader GetResultHeader(int bufferIndex, int resultType, int frameNumber);

        string GetRtosAndFpgaVersion();

        long GetScriptTimerElapsedMsec(string timerName);

        /// <summary>
        /// defaultValue is what the caller gets back when name is not set.
        /// </summary>
        object GetScriptVariable(string name, object defaultValue = null);

        int GetSelectedATFTransducer(int id);

        UInt32 GetSerialNumberFromEEPROM(NodeAddress address, int eepromID);

        Int16[] GetSmoothEnvelope(int bufferIndex, int frame);

        int GetSpeedOfSoundThroughPlateSetting();

        bool[] GetPeakIsSaturated(int bufferIndex, int frame);

        double GetPlateThicknessInMillimeters();

        double GetThermistorTemp(string iopName);

        int GetTotalMotionEventsTriggered(string axisName);

        int GetTotalMotionTriggers(string axisName);

        uint GetTotalPeaks(int bufferIndex, int frame);

        Waveforms GetTriggeredWaveform();

        uint GetTrinamicRegisterState(string axisName, int whichRegister);

        string GetWaveformDisassembly(int waveFormType);

        bool HasScriptTimerExpired(string timerName);

        // -----------------------------------------------------------------------------------------
        // Homing routines
        // -----------------------------------------------------------------------------------------
        bool HomeAxis(string axisName);

        // -----------------------------------------------------------------------------------------
        // Individual axis property query methods.  If no parameter is passed then the value returned
        // is the current.  If a value is passed, it's position etc when exeucting the next move 
        // command.
        // -----------------------------------------------------------------------------------------
        bool IsHomed(string axisName);

        // -----------------------------------------------------------------------------------------
        // Motor to Node mapping mechanism
        // 
        // -----------------------------------------------------------------------------------------
        bool Initialize();

        // -----------------------------------------------------------------------------------------
        // AFE Chip related methods
        // -----------------------------------------------------------------------------------------
        bool InitializeAFE();

        // -----------------------------------------------------------------------------------------
        // This method attempts to reset a single axis therefore the InitializeAxis method allows 
        // the caller to specify which axis to home.
        // -----------------------------------------------------------------------------------------
        bool InitializeAxis(string axisName);

        bool InitializeInstrumentController(bool forceProgram);

        bool IODisplay(int nibble);

        bool IOLCDDisplay(int line, string text);

        bool IsCaptureDataError();

        bool IsCaptureDataReady();

        bool IsMotionCompleteGivenAxis(string axisName);

        bool IsMotorEnabled(string axisName);

        bool IsoIODisplay(int nibble);

        bool LoadNode(NodeAddress nodeAddress);

        bool LoopMoveTo(int loopCount, string teachpoint1, string teachpoint2);

        bool MovePathDefinitionByName(string pathName, bool reverse, bool suppressNotifyEvents, bool attemptVerify = true, bool loadAllProfiles = true);

        bool MotionStop();

        /// <summary>
        /// msTimeout defaults to 0.
        /// </summary>
        bool MotionWait(int msTimeout = 0);

        bool MotionWaitForGivenAxes(List<string> axesOfInterest, int msTimeout = 0);

        /// <summary>
        /// Move the actuator along a path that is at a pre-defined offset to a named teachpoint 
        /// </summary>
        /// <param name="namedTeachpoint">The name of the teachpoint the offset path is based on</param>
        /// <param name="offsets">The X,Y offsets from the named teachpoint the destination should be</param>
        /// <param name="throwExceptions">Defaults to true, call throws exceptions on arrival failure, but
        /// it's possible in some cases that this is not desired.</param>
        /// <returns>True IIF operation was successful</returns>
        bool MoveOffTeachpoint(string namedTeachpoint, List<AxisLocation> offsets, bool throwExceptions = true, List<AxisSpeedInfo> ASIs = null);

        /// <summary>
        /// Issues a move to the indicated axis with the indicated position,
        /// if blocking is false the method will return immediately after 
        /// called but motion may continue, if blocking is true this method
        /// will not return until motion is completed.
        /// </summary>
        /// <param name="axisName"></param>
        /// <param name="pos"></param>
        /// <param name="blocking"></param>
        /// <returns></returns>
        bool MoveRelative(string axisName, double pos, bool blocking);

        /// <summary>
        /// Issues a move to the indicated axis with the indicated position,
        /// using an optional velocity, accelertion and deceleration, and 
        /// if blocking is true the method will always return immediately.
        /// </summary>
        /// <param name="axisName"></param>
        /// <param name="pos"></param>
        /// <param name="velocity"></param>
        /// <param name="acceleration"></param>
        /// <param name="deceleration"></param>
        /// <param name="blocking"></param>
        /// <returns></returns>
        bool MoveRelativeAdvanced(string axisName, double pos, bool blocking, double velocity, double acceleration, double deceleration);

        /// <summary>
        /// Issues a move to the indicated axis with the indicated position
        /// or named position, and if blocking is true the method will
        /// return immediately after called but motion may continue, if 
        /// blocking is false this method will not return until motion is 
        /// completed.  A relative position name may also be specified, this will
        /// adjust the normal motion by the vectors contained in the named POSITION.
        /// </summary>
        /// <param name="axisName"></param>
        /// <param name="pos"></param>
        /// <param name="relativeNamedPos"></param>
        /// <param name="blocking"></param>
        /// <returns></returns>
        bool MoveTo(string axisName, double pos, string relativeNamedPos, bool blocking);

        /// <summary>
        /// Issues a move to the indicated axis with the indicated position or named position, 
        /// using an optional velocity, accelertion and deceleration, and 
        /// if blocking is true the method will always return immediately.
        /// </summary>
        /// <param name="axisName"></param>
        /// <param name="pos"></param>
        /// <param name="velocity"></param>
        /// <param name="acceleration"></param>
        /// <param name="deceleration"></param>
        /// <param name="blocking"></param>
        /// <returns></returns>
        bool MoveToAdvanced(string axisName, double pos, string relativeNamedPos, bool blocking, double velocity, double acceleration, double deceleration);


        /// <summary>
        /// Performs 2D movement on the servers as long as that movement is possible
        /// to move to all locations specified.
        /// </summary>
        /// <param name="locations">List of axis names and their target locations</param>
        /// <param name="blocking">True if the call should block on return</param>
        /// <param name="ASIs">The list of axis speed info corresponding to the next commanded move.
        /// Null by default, in which a call issues a move using the default motion profiles.  If the
        /// list of ASI are provided must be same dimensions as locations.</param>
        /// <returns></returns>
        bool MoveToLocation(List<AxisLocation> locations, bool blocking, List<AxisSpeedInfo> ASIs = null);

        /// <summary>
        /// Move to the named location.  Defaults to throwing exceptions,
        /// and not reporting the actual tolerance achieved.  Also defaults to throwing if the
        /// axis cannot home when the call is made, defaults to queueing up the list of next moves
        /// to the named location
        /// </summary>
        /// <param name="namedTeachpoint">The target location</param>
        bool MoveToTeachpoint(string namedTeachpoint, List<string> axes, bool throwExceptions = true, double tolerance = double.NaN,
                               List<AxisSpeedInfo> ASIs = null);

        /// <summary>
        /// speed 0.0 is the default.
        /// </summary>
        bool MoveToTeachpoint2D(string namedTeachpoint, string xAxisName, string yAxisName, double speed = 0.0, bool throwExceptions = true, List<AxisSpeedInfo> ASIs = null);

        bool PauseMotionEvents(string axisName);

        /// <summary>
        /// Executes a ping waveform retrieves this back and returns a list of lists of indicated feature
        /// data and assumes a 5 frame cycle, and operates on any of the 4 ATF buffers.
        /// </summary>
        /// <param name="programName"></param>
        /// <param name="fdmlXml">An XML file to pass into the FDML process.  This is so that we do not have to preload the FDML parser with all
        /// permutations needed to execute a particular program, we can push those values in on the fly as needed.  If a string is passed in it is
        /// expected to be an XML file contains an array of XML data magically set up.</param>
        /// <returns>A list of lists, the first list is a list of the different instances of a particular feature the second list contains
        /// the individual frames </returns>
        List<List<Core.Daq.Feature.Feature>> Ping(string programName, string fdmlXml);

        bool PulserIsInAnalogMode();

        AmplifierState GetAmplifierState();

        /// <summary>
        /// The offset and length are in bytes within the selected external EEPROM.
        /// </summary>
        byte[] ReadEEProm(NodeAddress nodeAddress, int externalEEPROMId, int offset, int length);

        double ReadEncoderPosition(string axisName, bool toAxisRef);

        bool ReadHomeSensor(string axisName);

        UInt32 ReadTrinamic(string axisName);

        bool RefreshInstrumentEventRegistration();

        bool RefreshNodeConfig();

        bool RefreshRFModuleConfig();

        bool RefreshTransducerConfig();

        bool ReleaseAllAsyncCaptureBuffers(bool forceGarbageCollection);

        bool ReleaseCaptureData(int bufferIndex, bool forceGarbageCollection);

        bool RemoveScriptVariable(string name);

        bool ResetATFCounter(int ID);

        // -----------------------------------------------------------------------------------------
        // Resets all speed, acceleration and deceleration values associated to the specified axis.
        // -----------------------------------------------------------------------------------------
        bool ResetAxisParameters(string axisName);

        /// <summary>
        /// Reset all axis event profiles stored in memory to 0, and then quit all motion events
        /// from being triggered in and additional runs of the motors.  Used mostly for big picture
        /// diagnostic routines
        /// </summary>
        bool ResetMotionEvents(string axisName);

        bool ResetNode(NodeAddress nodeAddress, bool silent);

        bool ResetPulser();

        bool SelectATFTransducer(int ID, int transducerID);

        string SendReceiveLogBoardSPI(string command);

        /// <summary>
        /// Blast an SPI command to the node
        /// </summary>
        /// <param name="command">e.g. NODE_TEST_COMMAND NODE_TEST_COMMAND_SEND_SPI_STRING...</param>
        /// <returns></returns>
        string SendReceiveSPI(string command);

        bool SendTrinamicRegisterState(string axisName, string value);

        // -----------------------------------------------------------------------------------------
        // per hiqa, sets the IOP line assoc. to either nc or no
        // -----------------------------------------------------------------------------------------
        bool SetAdcSensorType(string iopName);

        bool SetATFMaxCount(int ID, int maxCount);

        bool SetAutoLoadConfig(bool autoLoad);

        // -----------------------------------------------------------------------------------------
        // Returns the speed that was left in the specified accel parameter.
        // -----------------------------------------------------------------------------------------
        double SetAxisAcceleration(string axisName, double accel);

        double SetAxisCurrent(string axisName, int current);

        // -----------------------------------------------------------------------------------------
        // Returns the speed that was left in the specified decel parameter.
        // -----------------------------------------------------------------------------------------
        double SetAxisDeceleration(string axisName, double decel);

        double SetAxisHoldCurrent(string axisName, int current);

        // -----------------------------------------------------------------------------------------
        // Individual axis property update methods.  Returns the setting left in the specified 
        // parameter if the function fails.
        // -----------------------------------------------------------------------------------------
        double SetAxisSpeed(string axisName, double speed);

        /// <summary>
        /// append adds to the existing simulated data rather than replacing it.
        /// </summary>
        bool SetSimulatedCaptureData(bool simulateAddressGeneration, bool append, List<DaqRTOSResultData> captureData);

        bool SetConsoleLogParms(uint maxFileLength, uint maxLogFiles);

        bool SetDateTime(DateTime newDateTime);

        bool SetDebugTracePMOD6(int state);

        bool SetDIOByName(string ioName, bool state);

        bool SetEncoderType(string axisName, int type);

        /// <summary>
        /// Converts a float to the format expected by the daq chain and stores the result
        /// in a register so that this node can be programmed to generate an exact motion event.
        /// </summary>
        bool SetExactMotionEvents(string axisName, double startPosMM, double stopPosMM, double intervalMM);

        bool SetFlybyCaptureWindowAdjustment(uint captureCmdIndexTrigger, float captureWindowAdjustment);

        bool SetMotionEvents(string axisName, double startInMillimeters, double stopInMillimeters, double intervalMillimeters);

        bool SetOverTravel(string axisName, int OverTravel);

        bool SetPulserMode(bool analog);

        // -----------------------------------------------------------------------------------------
        // The methods below are purely for scripting so that a calling script can setup a timer,
        // go off and process other things, and then check on the timer periodically to insure that
        // it is not still executing or it's expired.
        // -----------------------------------------------------------------------------------------
        bool SetScriptEventTimer(string timerName, string source, string eventString, float durationMsec);

        // -----------------------------------------------------------------------------------------
        // The methods below are purely for scripting so that a calling script can add variables
        // retrieve them at will, alter or delete when done with them.
        // -----------------------------------------------------------------------------------------
        bool SetScriptVariable(string name, object defaultValue);

        bool SetServerCalibrationParameters(int SpeedOfSoundThroughPlate, double PlateThicknessInMillimeters);

        bool SetSpiTracingOptions(int options);

        bool SetStallThreshold(string axisName, string whichOne, int sg);

        /// <summary>
        /// operationID defaults to -1.
        /// </summary>
        bool SetStatusLightPattern(string statusLightName, int patternID, int operationID = -1);

        /// <summary>
        /// resetDAQPrograms defaults to true, which resets the loaded programs before this one is
        /// set. SetWaveformXml shares the same default.
        /// </summary>
        bool SetWaveform(string programName, DaqProgram daqProgram, bool resetDAQPrograms = true);

        bool SetWaveformXml(string programName, string daqXML, bool resetDAQPrograms = true);

        bool SetMultipleWaveformXml(List<string> daqXMLs);

        uint SpiPerformanceTest(bool useIoBoard, uint limit, uint numThreads, string data);

        bool StopAxis(string axisName);

        bool StopDaqProgram();

        bool ToggleDebug(string iopName, bool toggleDebug);

        /// <summary>
        /// Triggers a daq program with user specified wait buffer address change driven by the trigger events specified in the waveform declaration.
        /// </summary>
        /// <param name="programName">Name of the typical Daq Program XML file entry that contains all the application's daq programs.</param>
        /// <param name="completionTimeoutSeconds">Used when waiting for the completion of the daq program, defaults to 0 which would wait forever.</param>
        bool TriggerWaveformCaptureData(string programName, uint segTimeoutSeconds = 5, uint completionTimeoutSeconds = 0);

        /// <summary>
        /// Triggers a particular daq program without returning any capture data.
        /// </summary>
        /// <param name="bufferIndex">The target buffer for the capture data</param>
        /// <param name="programName">Name of the typical Daq Program XML file entry that contains all the application's daq programs.</param>
        /// <param name="fireEvent">indicates whether the capture data will fire off an event when its processed, this invokes
        /// the ASYNC call back routine occasionally enables caller to store a large number of captures before competing with itself with event firings</param>
        /// <param name="stopCaptureWhenMIPCompletes">If true, stops Ping() capture when MIP generation completes. Defaults to false.</param>
        /// <param name="completionTimeoutSeconds">Used when waiting for the completion of the daq program, defaults to 0 which would wait forever.</param>
        /// <param name="resetDelayTriggerTimer">Defaults to false so that any call to the daq program will NOT reset this timer and preserve the
        /// setDelayCaptureWindows value.</param>
        /// <param name="msToDelaySinceReset">This defaults to zero, but if the value passed in is non-zero and the resetDelayTriggerTimer value is true
        /// reset the timer counter and start the wait similar to the init call.  NOTE: If this is enabled and the daq program in question is all called with the
        /// same buffer / continuous captures as is the case with a drop eval extra care must be taken as the brainstem code may overflow the capture buffer.
        /// this is to support very specific pulser timing yet yield back waiting with callers of this method.
        /// </param>
        bool TriggerWaveform(int bufferIndex, string programName, bool fireEvent, bool stopCaptureWhenMIPCompletes = false, uint segTimeoutSeconds = 5, uint completionTimeoutSeconds = 0, bool resetDelayTriggerTimer = false, int msToDelaySinceReset = 0);

        bool UnpauseMotionEvents(string axisName);

        // -----------------------------------------------------------------------------------------
        // Fetch existing configurations from server
        // -----------------------------------------------------------------------------------------
        UInt16[] UploadTransducerEqLUT();

        float[] UploadOutputVoltageGainLUT();

        UInt16[] UploadChirpLUT();

        bool VerifyNodeImage(NodeAddress nodeAddress, bool silent);

        /// <summary>
        /// The position may be offset by a named position, and the wait ends at timeoutInMs.
        /// </summary>
        bool WaitForAxisPosition(string axisName, double pos, string relativeNamedPos, double tolerance, int timeoutInMs);

        bool WaitForIO(string ioName, bool value, int Timeout);

        /// <summary>
        /// The port is returned through the out parameter.
        /// </summary>
        bool IsIoNodeStubbed(string iopName, out IOPort port);

        bool WaitForCaptureDataReady(uint timeoutMs);

        bool WaitForProgramToComplete(uint waitTimeout);

        List<Teachpoint> WhereAmI(double tolerence = double.NaN);

        bool WriteAxisParametersToBoard(string axisName);

        bool WriteEEProm(NodeAddress nodeAddress, int externalEEPROMId, int offset, int length, byte[] data);

        bool WriteStatusLightPatternColors(string statusLightName, int patternID, List<XMLColor> rgbColors);

        bool WriteStatusLightPatternOneColor(string statusLightName, int patternID, XMLColor rgbColor);

        bool ClearCurrentlyRunningStatusLightPattern(string statusLightName, int patternID);

        /// <summary>
        /// This method works in both text and graphics mode.  In text mode, only use the line number and text;
        /// it assume position is set to 0.  In graphics mode, you can specify both the line and the column, and there's no
        /// guarantee that a particular column aligns with a 'character' because it's all 1's and 0's - the exception
        /// to this is a known font which has preset character locations.
        /// </summary>
        bool WriteToLCD(string displayPeripheralName, int lineNumber, string text, int column = -1);

        /// <summary>
        /// LCD Clean Room
        /// </summary>
        /// <param name="displayPeripheralName"></param>
        /// <param name="lineNumber"></param>
        /// <returns></returns>
        bool ClearLCD(string displayPeripheralName, int lineNumber = -1);

        /// <summary>
        /// Rectangle Drawing
        /// </summary>
        /// <param name="displayPeripheralName"></param>
        /// <param name="line"></param>
        /// <param name="column"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        bool LCDDrawBlock(string displayPeripheralName, int line, int column, int length = -1);

        /// <summary>
        /// -1 defaults leave the line and row unspecified.
        /// </summary>
        bool ShowCommonMessage(string displayPeripheralName, int messageID, int lineNumber = -1, int displayAtRow = -1);

        /// <summary>
        /// Used ONLY to modify the common messages during boot up!!!  MOST things
        /// should use the .uix defined format for the LCDs!!!!
        /// </summary>
        bool SetCommonMessage(string displayPeripheralName, int messageID, int line, string text);

        /// <summary>
        /// A timeoutMs of 0 is the default.
        /// </summary>
        bool WaitForSwitchGroupState(string group, int waitState, int timeoutMs = 0);

        bool ConfigurePerformanceTimer(bool enable);

        List<string> GetPerformanceTimerData();

        bool AnalogWrite(string analogOutName, double value);

        bool ArmAnalogSensorEventFiring(string sensorName);

        bool DisarmAnalogSensorEventFiring(string sensorName);

        bool ProgramTahoeIoNode(bool checkForUpgrade);

        bool WriteTahoeIOParametersToBoard();

        string GetTahoeIOFirmwareVersion();

        string GetTahoeIOFirmwareBuildDate();

        double GetTahoeIOBoardTempC();

        bool IsTahoe24VPowerEnabled();

        bool ReadTahoeDigitalInput(int snsrID);

        bool AllDoorsClosed();

        SwitchGroup.State GetSwitchGroupState(int id);

        SwitchGroup.State GetSwitchGroupStateByName(string name);

        bool UltraVoltEnable(bool enable);

        bool IsUltraVoltEnabled();

        bool SetUltraVoltOutputVoltage(double vout);

        bool SetUltraVoltCurrentLimit(double limit);

        double GetUltraVoltOutputVoltage();

        double GetUltraVoltCurrent();

        bool IsDeIonizerEnabled();

        bool EnableDeIonizer(bool enable);

        int GetECageFanSpeedRPM(int fan);

        int GetPlateSensorState();

        bool SetPlateSensorThresh(double thresh);

        string ReadBarcode();

        bool TurnBarcodeLaserOnOff(bool on);

        bool ResetBarcodeReader();

        bool ProgramFluidicsController(bool checkForUpgrade);

        double GetCouplingFluidTemperature();

        double GetFluidicsBoardTemperature();

        double GetVaccumPressure();

        double GetCompressedAirPressure(string sensorName);

        string GetFluidicsControllerFirmwareVersion();

        string GetFluidicsControllerFirmwareBuildDate();

        string GetFluidicsControllerFirmwareBuildTime();

        bool SetFluidicsPumpSpeed(string pumpName, int pumpSpeed);

        int GetFluidicsPumpSpeed(string pumpName);

        Pump.State GetFluidicsPumpState(string pumpName);

        LeakSensor.State GetFluidicsLeakSensorState(string leakSensorName);

        Float.State GetFluidicsFloatSensorState(string floatName);

        double GetFluidLevel(string floatName);

        bool SetFluidicsSolenoidState(string solenoidName, Solenoid.State state);

        Solenoid.State GetFluidicsSolenoidState(string solenoidName);

        bool EnablePowerSwitch(int powerSwitchId);

        bool EnablePowerSwitchByName(NodeType nodeType, string name);

        bool DisablePowerSwitch(int powerSwitchId);

        bool DisablePowerSwitchByName(NodeType nodeType, string name);

        List<ProbePowerResults> ProbeNodes();

        /// <summary>
        /// Call this function to reset all date received via the TCP client and
        /// retrieve new data from the IO board on startup.
        /// </summary>
        bool ReprogramNodes(bool checkForAutoUpgrade, bool systemBoardReset);

        /// <summary>
        /// Powers off the Instrument for the specified number of seconds.  Note that the Instrument is intended
        /// to be run on a 12v battery backup; so when the door is open the PC and Firmware on the System Board 
        /// are powered by the main power switch.  When the door is closed, the main power switch is engaged so
        /// only for a while should this method be exercised with the door completely closed.
        /// </summary>
        /// <param name="seconds">Values in the range [1...59] shall cause brainstem to issue a shell command to shutdown linux.
        /// A value of 'seconds' that is 60 or greater, shall cause brainstem to issue a shell command to reboot linux at a later time.
        /// This provides up-to one minute to effect a command sequence of shutting down linux, powering off SB, letting battery drain, then power back on and
        /// have the operating system on SB come up.</param>
        /// <returns></returns>
        bool PowerSystemOff(int seconds);

        /// <summary>
        /// If the enclosure temp goes over this value, set the lights red
        /// </summary>
        bool SetEncloserTempThresholdWarning(int tempThreshold);

        bool SetEnclosureFailureTempLimit(int tempFailureLimit);

        /// <summary>
        /// This method sets the power LED status in the bottom bar on the instrument to inform the operator
        /// to only leave the system powered by battery for a very short period of time.  The values of sceneName come
        /// from the .conf files and are hard coded offline.
        /// </summary>
        /// <param name="sceneName"></param>
        /// <returns></returns>
        bool SetPowerLedScene(string sceneName);

        double GetSystemBoardTemp();

        double GetEnclosureTemp();

        double GetBatteryVoltage();

        bool GetPcPowerOn();

        bool GetIsEstopActuated();

        int GetSystemBoardFanSpeedRPM();

        // ========================================================================
        // Legacy instrument power functions, some where used only for boost
        // ========================================================================
        List<int> GetPoweredOnPorts();

        /// <summary>
        /// If the system is in default state (i.e. nothing off or inactive) inactive loads and power errors conditions
        /// will result in error.  If the instrument has transitioned into an intentional state (e.g. one that was done to
        /// exercise this corresponding port), then an inactive load is not considered an error as in this method
        /// we are at default state, this should be insured by the WaitForPwrStatusConsistency() method.
        /// </summary>
        /// <returns>A list of active loads/ports deemed error</returns>
        List<int> GetActiveLoadPorts();

        /// <summary>
        /// Port consistency check to ensure that the port we are transitioning to and the instrument in general
        /// entered an expected state.
        /// </summary>
        /// <returns>A list of ports that have a power error</returns>
        List<int> GetPowerErrorPorts();

        /// <summary>
        /// Ensures that all ports are in inactive open condition.  To be called typically after a call to WaitForPwrStatusConsistency
        /// to insure that thoses ports where one is expecting inactive states (to ensure a good working default).
        /// </summary>
        /// <returns>A list of ports that have a unexpectedly open or active states</returns>
        List<int> GetOpenPowerPorts();

        /// <summary>
        /// Ports are addressed by number, as in the lists returned above.
        /// </summary>
        PowerStatus GetPowerStatus(int portNumber);

        int GetPowerSwitchID(NodeType nodeType, string name);

        bool ProgramSystemBoard(bool checkForUpgrade);

        List<SimIOData> GetSimIODataList();

        bool DisableMotor(string axisName);

        bool EnableMotor(string axisName);

        /// <summary>
        /// Return a list of all log file names known by the CoreServer
        /// </summary>
        /// <returns>List of all log file names known by the CoreServer</returns>
        List<string> GetConsoleLogFileNames();

        /// <summary>
        /// Returns the contents of the log files in a List of strings
        /// The number of items in fileNames as well as the order of
        /// the strings is the same as the number of items in fileNames
        /// and order of strings in fileNames.
        /// If any fileName in fileNames is not valid, there will be an
        /// empty string in the corresponding position in the returned
        /// list.
        /// </summary>
        /// <param name="fileNames">list of file names for which the
        /// corresponding file contents are to be returned</param>
        /// <returns>List of strings, each containing the contents of
        /// a log file.</returns>
        List<string> GetConsoleLogContents(List<string> fileNames);

        /// <summary>
        /// Instruct the CoreServer to delete log files whose names
        /// are provided in the string list that is passed as a parameter
        /// </summary>
        /// <param name="fileNames">List of file names of the files to
        /// be deleted</param>
        /// <returns>True/False to indicate successful completion
        /// of this request</returns>
        bool DeleteConsoleLogs(List<string> fileNames);
    }
}
