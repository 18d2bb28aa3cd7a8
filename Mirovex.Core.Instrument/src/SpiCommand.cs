namespace Mirovex.Core.Instrument
{
        /// <summary>
        /// A SPI Command to send to an embedded device (e.g. LabView Windows Agent -vs- VxWorks Agent
        /// </summary>
        public class SpiCommand
        {
            #region IO Processor
            /// <summary>
            /// Gets the IO response.
            /// </summary>
            public const string GetIOResponse = "gior {0} {1}";
            /// <summary>
            /// IO processor commands are top-level and carry no node or location placeholders.
            /// </summary>
            public const string EnableAmplifier = "EnableAmp {0}";
            public const string ReadAmplifier = "AmpState?";
            public const string EnablePulser = "EnablePulser {0}";
            public const string ClearAmpFault = "ClrAmpFault";
            public const string SetAmpGain = "Gain {0}";
            public const string GetAmpGain = "Gain?";
            public const string GetPulserTemp = "PulserTemp?";
            public const string GetMainBoardTemperature = "BoardTemp?";
            /// <summary>
            /// Two values separated by a space, unlike the packed node parameter commands.
            /// </summary>
            public const string SetIoProcessorEventPriority = "SetEventPriority {0} {1}";
            public const string SetIoProcessorEventPeriods = "SetEventPeriods {0} {1}";
            public const string SetPulserTempThrehsold = "SetPulserTempThreshold {0}";
            /// <summary>
            /// The nio debug, thermistor, ADC and sensor templates put the channel straight after a
            /// one-letter code: "nio 1 0 T3".
            /// </summary>
            public const string ToggleDebug = "nio {0} {1} B{2}";
            public const string GetThermistorTemp = "nio {0} {1} T{2}";
            public const string GetRawAdcValue = "nio {0} {1} A{2}";
            /// <summary>
            /// Sensor index and type are written back to back as {2}{3}.
            /// </summary>
            public const string SetAdcSensorType = "nio {0} {1} S{2}{3}";
            #endregion

            #region Motion
            /// <summary>
            /// Gets the motion response.
            /// </summary>
            public const string GetMotionResponse = "getr {0} {1}";
            public const string IODisplay = "Display {0}";
            public const string IOLCDDisplay = "LCD {0} {1}";
            public const string HomeAxis = "Home {0} {1}";
            public const string HomeAxisAbsolute = "HomeAbs {0} {1} {2}";
            public const string AxisGO = "AxisGO {0} {1}";
            public const string MotionGO = "GO {0}";
            public const string VoidAllAxisHomedStates = "VoidAllHome {0}";
            public const string MoveAxisAbsolute = "Move {0} {1} {2}";
            public const string MoveAxisAbsoluteWait = "SetMove {0} {1} {2}";
            public const string ArmEventTrigger = "Arm {0} {1} {2}";
            public const string MoveAxisRelative = "Rel {0} {1} {2}";
            public const string MoveAxisRelativeWait = "SetRel {0} {1} {2}";
            public const string IsMotionComplete = "IsComplete {0} {1}";
            public const string IOVersion = "Version";
            /// <summary>
            /// The "~" queries carry no "can" prefix and are sent as top-level commands, like
            /// Version and GetIOResponse.
            /// </summary>
            public const string IsAllMotionComplete = "~A";
            /// <summary>
            /// Takes device and channel right after the letter: "~C{0} {1}" with 3 and 1 gives "~C3
            /// 1".
            /// </summary>
            public const string IsAxisComplete = "~C{0} {1}";
            public const string NonTCLDisplay = "~D{0}";
            public const string IsEventFired = "~F{0} {1}";
            public const string GetCompletedSegCount = "~S{0} {1}";
            public const string GetHomingError = "can {0} {1} ?e";
            /// <summary>
            /// "?w" reads position and "?W" at ReadEncoderPosition reads the encoder. Only the case
            /// of the letter tells them apart.
            /// </summary>
            public const string GetPosition = "can {0} {1} ?w";
            public const string GetVelocity = "can {0} {1} ?V";
            public const string GetAcceleration = "can {0} {1} ?A";
            public const string GetDeceleration = "can {0} {1} ?a";
            public const string GetFirmwareVersion = "can {0} {1} ?F";
            public const string GetTemperature = "can {0} {1} ?T";
            public const string GetHomeStatus = "can {0} {1} ?H";
            public const string ReadHomeSensor = "can {0} {1} ?L";
            public const string StopAxis = "can {0} {1} XC";
            /// <summary>
            /// {2:X} renders the value in uppercase hexadecimal with no padding, so 26 goes out as
            /// "can n c EA1A". The argument must be an integral type, or string.Format throws
            /// FormatException.
            /// </summary>
            public const string SetMotionEvent = "can {0} {1} EA{2:X}";
            /// <summary>
            /// The event distance goes out in hex like SetMotionEvent, so 4096 becomes "ES1000",
            /// not "ES4096".
            /// </summary>
            public const string SetMotionEventDistance = "can {0} {1} ES{2:X}";
            public const string SetNumberOfMotionEvents = "can {0} {1} EN{2}";
            public const string ClearMotionEvents = "can {0} {1} EC";
            public const string ResetMotionEvents = "can {0} {1} ER";
            public const string PauseMotionEvents = "can {0} {1} EP";
            public const string UnpauseMotionEvents = "can {0} {1} EU";
            public const string GetSentEventCount = "can {0} {1} ?I";
            public const string GetEventsFired = "can {0} {1} ?N";
            public const string SetVelocity = "can {0} {1} T{2}";
            public const string SetStartVelicity = "can {0} {1} B{2}";
            /// <summary>
            /// Acceleration goes out in hex while SetVelocity at T{2} goes out in decimal. 1000
            /// gives "A3E8" here but "T1000" there.
            /// </summary>
            public const string SetAcceleration = "can {0} {1} A{2:X}";
            /// <summary>
            /// Lowercase "a" sets deceleration and uppercase "A" sets acceleration. Command letters
            /// differ only by case throughout this class, so never change their case.
            /// </summary>
            public const string SetDeceleration = "can {0} {1} a{2:X}";
            public const string SetPostitiveDirection = "can {0} {1} Pd{2}";
            public const string SetCurrent = "can {0} {1} Pc{2}";
            public const string SetHoldCurrent = "can {0} {1} Ph{2}";
            public const string SetMicrosteps = "can {0} {1} Pm{2}";
            public const string SetDefaultHomeSensor = "can {0} {1} PL{2}";
            public const string SetOverTravel = "can {0} {1} Po{2}";
            public const string SetMaxHomeBacktravelInMicroSteps = "can {0} {1} Pk{2}";
            public const string SetMaximumTravelInFullSteps = "can {0} {1} Pl{2}";
            public const string SetAxisBacklashInMicroSteps = "can {0} {1} Pbc{2}";
            public const string SetAxisBacklashDirection = "can {0} {1} Pbd{2}";
            public const string SetHomeVelocity = "can {0} {1} Ps{2}";
            public const string SetHomeFineVelocity = "can {0} {1} Pf{2}";
            /// <summary>
            /// {2} and {3} are written back to back with no separator, so each part must already be
            /// in the form the controller expects.
            /// </summary>
            public const string SetStallThreshold = "can {0} {1} DT{2}{3}";
            public const string SetAccelerationStallGuard = "can {0} {1} DTa{2}";
            public const string SetVelocityStallGuard = "can {0} {1} DTv{2}";
            public const string SetAccelAndVelStallGuard = "can {0} {1} DTb{2}";
            /// <summary>
            /// Segment acceleration, velocity, trigger and end values all take hex {2:X}, so
            /// integral arguments are required.
            /// </summary>
            public const string SetSegAcceleration = "can {0} {1} SA{2:X}";
            public const string SetProfileDirection = "can {0} {1} SD{2}";
            public const string SetSegVelocity = "can {0} {1} SV{2:X}";
            public const string SetSegTrigger = "can {0} {1} ST{2:X}";
            /// <summary>
            /// SE also takes a hex argument, for example 10 becomes "SE A".
            /// </summary>
            public const string EndSegment = "can {0} {1} SE{2:X}";
            public const string ClearProfile = "can {0} {1} SC";
            /// <summary>
            /// SX and Sx differ only in case, one starting the path now and the other waiting. Keep
            /// the case exact.
            /// </summary>
            public const string StartPathNow = "can {0} {1} SX{2}";
            public const string StartPathWait = "can {0} {1} Sx{2}";
            public const string SwitchProfile = "can {0} {1} SW{2}";
            public const string GetPathDirection = "can {0} {1} S?D{2}";
            public const string GetPathLength = "can {0} {1} S?L{2}";
            public const string GetCurrentSegNum = "can {0} {1} S?S";
            public const string GetCurrentPathNum = "can {0} {1} S?W";
            public const string GetPathReadyStatus = "can {0} {1} S?R{2}";
            public const string GetMaxNumberOfProfiles = "can {0} {1} S?P";
            public const string GetMaxSegments = "can {0} {1} S?M";
            /// <summary>
            /// Top-level profile move with three space-separated arguments. MoveProfileR differs
            /// only by its keyword.
            /// </summary>
            public const string MoveProfile = "MvProfile {0} {1} {2}";
            public const string MoveProfileR = "RvProfile {0} {1} {2}";
            public const string SetProgrammedParameters = "can {0} {1} Pp{2}";
            public const string GetProgrammedParameterStatus = "can {0} {1} ?p";
            public const string EnableMotor = "can {0} {1} n";
            public const string DisableMotor = "can {0} {1} f";
            public const string IsMotorEnabled = "can {0} {1} ?n";
            public const string GetTrinamicRegisterState = "can {0} {1} D?R{2}";
            /// <summary>
            /// The register value goes out in hex, while GetTrinamicRegisterState sends its
            /// register index {2} as given.
            /// </summary>
            public const string SendTrinamicRegisterState = "can {0} {1} DS{2:X}";
            public const string ReadTrinamic = "can {0} {1} D??";
            public const string SetLimitMode = "can {0} {1} L{2}";
            public const string SetEncoderType = "can {0} {1} c{2}";
            public const string GetEncoderType = "can {0} {1} ?U";
            public const string ReadEncoderPosition = "can {0} {1} ?W";
            public const string GetEncodersLastStatBits = "can {0} {1} ?Y";
            public const string ClearEncoderErrors = "can {0} {1} C";
            public const string AdjustPosition = "can {0} {1} J{2}";
            public const string ZeroEncoderPosition = "can {0} {1} Z";
            /// <summary>
            /// P+ stores the parameters set with the P commands above in the axis flash.
            /// </summary>
            public const string SaveFlashParameters = "can {0} {1} P+";
            #endregion

            #region System Controller
            /// <summary>
            /// Enables a power switch port.
            /// </summary>
            public const string EnablePowerSwitch = "sys n{0}";
            /// <summary>
            /// System controller commands take no device or channel placeholder, only the port or
            /// value in {0}.
            /// </summary>
            public const string DisablePowerSwitch = "sys f{0}";
            public const string TurnOffOnPowerFail = "sys PEF{0}";
            public const string TurnOffOnEMO = "sys PES{0}";
            public const string PowerOffSystem = "sys PF{0}";
            public const string SetEncloserTempWarningThreshold = "sys Tw{0}";
            public const string SetEnclosureFailureTempLimit = "sys Tf{0}";
            public const string SetSystemBoardWarningEventPeriod = "sys ETw{0}";
            public const string SetSystemBoardErrorEventPeriod = "sys ETe{0}";
            public const string SetEventPriorityNodePowerOK = "sys EPK{0}";
            public const string SetEventPriorityNodePowerDisconnected = "sys EPD{0}";
            public const string SetEventPriorityNodePowerShort = "sys EPO{0}";
            /// <summary>
            /// The sub-code digit is fixed in the template and the value follows with no separator:
            /// a value of 3 gives "sys EPT03".
            /// </summary>
            public const string SetEventPriorityCaseTempOK = "sys EPT0{0}";
            public const string SetEventPriorityCaseTempWarning = "sys EPT1{0}";
            public const string SetEventPriorityCaseTempError = "sys EPT2{0}";
            /// <summary>
            /// Fan priorities work like the case-temperature ones. Digits 0 to 2 select OK,
            /// disconnected or stalled, and {0} is appended directly after them.
            /// </summary>
            public const string SetEventPriorityCaseFanOK = "sys EPF0{0}";
            public const string SetEventPriorityCaseFanDisconnected = "sys EPF1{0}";
            public const string SetEventPriorityCaseFanStalled = "sys EPF2{0}";
            /// <summary>
            /// {0} selects the LED and sits between "L" and the action letter, so "sys L2o" turns
            /// LED 2 on.
            /// </summary>
            public const string SetPowerLedOn = "sys L{0}o";
            public const string SetPowerLedOff = "sys L{0}f";
            /// <summary>
            /// {1} is written right after "b" with no separator.
            /// </summary>
            public const string SetPowerLedBlink = "sys L{0}b{1}";
            public const string SetPowerLedRamp = "sys L{0}r{1}";
            /// <summary>
            /// Index and value are written back to back: "sys M{0}{1}" with 1 and 50 gives "sys
            /// M150".
            /// </summary>
            public const string SetPowerLedMax = "sys M{0}{1}";
            /// <summary>
            /// Queries with no placeholders can be sent as they stand, without string.Format.
            /// </summary>
            public const string GetSytemControllerTemp = "sys ?Tb";
            public const string GetEnclosureTemp = "sys ?Te";
            public const string GetBatteryVoltage = "sys ?Bv";
            public const string GetPcPowerOn = "sys ?PC";
            public const string GetEstopActuated = "sys ?E";
            public const string GetSystemBoardFanSpeedRPM = "sys ?f";
            public const string GetPoweredOnPorts = "sys ?s";
            public const string GetActiveLoadPorts = "sys ?c";
            public const string GetPowerErrorPorts = "sys ?e";
            public const string GetOpenPowerPorts = "sys ?o";
            #endregion

            #region Fluidics
            /// <summary>
            /// Turns on a pump.
            /// </summary>
            public const string TurnOnPump = "fc {0} {1} F{2}1{3}";
            /// <summary>
            /// Turning off uses the fixed digit 0 and needs only three arguments. TurnOnPump
            /// appends a fourth value after the fixed 1.
            /// </summary>
            public const string TurnOffPump = "fc {0} {1} F{2}0";
            public const string PowerPumpOn = "fc {0} {1} n{2}";
            public const string PowerPumpOff = "fc {0} {1} f{2}";
            public const string TurnOnSolenoid = "fc {0} {1} S{2}1";
            public const string TurnOffSolenoid = "fc {0} {1} S{2}0";
            public const string SetCouplingFluidTempSetpoint = "fc {0} {1} Pt{2}";
            public const string SetCouplingFluidTempWarningTolerance = "fc {0} {1} Pw{2}";
            public const string SetCouplingFluidTempErrorTolerance = "fc {0} {1} Pe{2}";
            public const string SetPumpSpeed = "fc {0} {1} Pf{2}{3}";
            public const string SetPumpForwardDirection = "fc {0} {1} PF{2}{3}";
            public const string SetMinVacuumPressure = "fc {0} {1} PV{2}";
            public const string SetMinCDAPressure = "fc {0} {1} PC{2}{3}";
            public const string GetCouplingFluidTemperature = "fc {0} {1} ?Tw";
            public const string GetFluidicsBoardTemperature = "fc {0} {1} ?Ta";
            public const string GetLeakStatus = "fc {0} {1} ?W";
            /// <summary>
            /// This string is identical to Is24VPowerEnabled. Either name yields the same command.
            /// </summary>
            public const string GetLeakStatusFromIONode = "nio {0} {1} ?W";
            public const string GetFluidLevelStatus = "fc {0} {1} ?Fl{2}";
            public const string GetPumpSpeed = "fc {0} {1} ?Fr{2}";
            public const string GetPumpState = "fc {0} {1} ?Fs{2}";
            public const string GetFluididsSolenoidStatus = "fc {0} {1} ?S";
            public const string GetVacuumPressure = "fc {0} {1} ?V";
            public const string GetCompressedAirPressure = "fc {0} {1} ?C{2}";
            public const string GetFluidicsControllerFirmwareVersion = "fc {0} {1} ?F";
            public const string GetFluidicsControllerFirmwareBuildDate = "fc {0} {1} ?D";
            public const string GetFluidicsControllerFirmwareBuildTime = "fc {0} {1} ?t";
            public const string SetEventPriorities = "fc {0} {1} PE{2}{3}{4}";
            /// <summary>
            /// The digit after PL picks the level (1 empty, 2 low, 4 high, 5 full), and {2}{3}
            /// follow it directly.
            /// </summary>
            public const string SetFluidLevelEmpty = "fc {0} {1} PL1{2}{3}";
            public const string SetFluidLevelLow = "fc {0} {1} PL2{2}{3}";
            public const string SetFluidLevelHigh = "fc {0} {1} PL4{2}{3}";
            public const string SetFluidLevelFull = "fc {0} {1} PL5{2}{3}";
            public const string SetFluidicsWarningInterval = "fc {0} {1} PPw{2}";
            public const string SetFluidicsErrorInterval = "fc {0} {1} PPe{2}";
            #endregion

            #region Tahoe IO
            /// <summary>
            /// Base command of the Tahoe IO node.
            /// </summary>
            public const string TahoeIOSpiCmdBase = "nio";
            /// <summary>
            /// "?D" alone is the build date, while ReadTahoeDIO appends {2}. Passing an empty {2}
            /// to ReadTahoeDIO produces this same command.
            /// </summary>
            public const string GetTahoeIOBuildDate = "nio {0} {1} ?D";
            /// <summary>
            /// "?F" alone is the firmware version. GetECageFanSpeedRPM with an empty {2} sends the
            /// same text.
            /// </summary>
            public const string GetTahoeIOFWVersion = "nio {0} {1} ?F";
            public const string GetTahoeIOHWVersion = "nio {0} {1} ?H";
            /// <summary>
            /// "?T" alone is the board temperature.
            /// </summary>
            public const string GetTahoeIOBoardTemp = "nio {0} {1} ?T";
            public const string Is24VPowerEnabled = "nio {0} {1} ?W";
            /// <summary>
            /// Needs a non-empty {2}, otherwise the command equals GetTahoeIOBuildDate.
            /// </summary>
            public const string ReadTahoeDIO = "nio {0} {1} ?D{2}";
            public const string ReadTahoeADC = "nio {0} {1} ?A{2}";
            /// <summary>
            /// Equals GetSwitchGroupState with {2} set to "D".
            /// </summary>
            public const string AllDoorsClosed = "nio {0} {1} ?SD";
            public const string GetSwitchGroupState = "nio {0} {1} ?S{2}";
            public const string SetRHWarningThresh = "nio {0} {1} PMw{2}";
            public const string SetRHErrorThresh = "nio {0} {1} PMe{2}";
            public const string UltraVoltEnable = "nio {0} {1} VE{2}";
            public const string IsUltraVoltEnabled = "nio {0} {1} ?VE";
            public const string ReadUltraVoltsCurrent = "nio {0} {1} ?VI";
            public const string ReadUltraVoltsVoltage = "nio {0} {1} ?VV";
            public const string ReadUltraVoltsTempC = "nio {0} {1} ?VT";
            public const string SetUltraVoltCurrentLimit = "nio {0} {1} PVi{2}";
            public const string SetUltraVolOutputtVoltage = "nio {0} {1} PVv{2}";
            public const string EnableDeionizer = "nio {0} {1} IE";
            public const string DisableDeionizer = "nio {0} {1} ID";
            /// <summary>
            /// Equals the fluidics-style "?I" with no group. GetDigitalInFromIONode appends a group
            /// after it.
            /// </summary>
            public const string IsDeionizerEnabled = "nio {0} {1} ?I";
            public const string GetECageFanSpeedRPM = "nio {0} {1} ?F{2}";
            public const string GetPlateSensorState = "nio {0} {1} ?L";
            public const string SetPlateSensorThresh = "nio {0} {1} PL{2}";
            public const string SetTahoeWarningIntervalSec = "nio {0} {1} EIw{2}";
            public const string SetTahoeErrorIntervalSecl = "nio {0} {1} EIe{2}";
            public const string SetTahoeEventPriority = "nio {0} {1} EP{2}{3}{4}";
            /// <summary>
            /// Needs six arguments, one more than SetTahoeEventPriority. The extra value is
            /// appended with no separator.
            /// </summary>
            public const string SetTahoeEventPriorityID = "nio {0} {1} EP{2}{3}{4}{5}";
            /// <summary>
            /// These start with "I" rather than "nio", as do the door event texts the node reports.
            /// </summary>
            public const string RobotDoorOpenedEvent = "I {0} {1} do";
            public const string RobotDoorClosedEvent = "I {0} {1} dc";
            #endregion

            #region Barcode
            /// <summary>
            /// Triggers a barcode read.
            /// </summary>
            public const string ReadBarcode = "nio {0} {1} BC";
            /// <summary>
            /// BC starts a read and B? fetches the result, so a read is triggered before it is
            /// fetched.
            /// </summary>
            public const string GetBarcode = "nio {0} {1} B?";
            public const string TurnBarcodeLaserOn = "nio {0} {1} BLn";
            public const string TurnBarcodeLaserOff = "nio {0} {1} BLf";
            public const string ResetBarcodeReader = "nio {0} {1} BR";
            #endregion

            #region ATF
            /// <summary>
            /// Gets the ATF response.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (can or net)
            /// { 1 } Connection Index
            /// </value>
            public const string GetATFResponse = "gior {0} {1}";

            /// <summary>
            /// Enables the ATF amplifier.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string EnableATFAmplifier = "nio {0} {1} AE";

            /// <summary>
            /// Disables the ATF amplifier.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string DisableATFAmplifier = "nio {0} {1} AD";

            /// <summary>
            /// Gets the state of the ATF amplifier.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string GetATFAmplifierState = "nio {0} {1} ?A";

            /// <summary>
            /// Selects the ATF transducer to drive.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } Transducer No (0,1,2,3)
            /// </value>
            public const string SelectATFTransducer = "nio {0} {1} CS{2}";

            /// <summary>
            /// Gets the ATF currently selected transducer.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string GetATFCurrentTransducer = "nio {0} {1} ?C";

            /// <summary>
            /// Enables the ATF counter.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string EnableATFCounter = "nio {0} {1} CA";

            /// <summary>
            /// Disables the ATF counter.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string DisableATFCounter = "nio {0} {1} CO";

            /// <summary>
            /// Gets the ATF counter state.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string GetATFCounterState = "nio {0} {1} ?S";

            /// <summary>
            /// Resets the ATF counter.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string ResetATFCounter = "nio {0} {1} CR";

            /// <summary>
            /// Sets the ATF maximum count.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } Counter Max
            /// </value>
            public const string SetATFMaxCount = "nio {0} {1} CM{2}";
        #endregion

        #region Responses and Events
        /// <summary>
        /// Command response keywords
        /// </summary>
        public const string CommandOK = "ok";
        public const string CommandBusy = "busy";
        public const string CommandError = "err";

        /// <summary>
        /// Motion event patterns
        /// </summary>
        public const string MotionCompleteEvent = "M {0} {1} cc";
        /// <summary>
        /// ".+" reads as a regular-expression wildcard, so this matches a completion event from any
        /// device and channel. MotionCompleteEvent matches only the given pair.
        /// </summary>
        public const string AnyMotionCompleteEvent = "M .+ cc";
        /// <summary>
        /// Same wildcard form as AnyMotionCompleteEvent, but for the "pc" partial or segment
        /// completion event.
        /// </summary>
        public const string AnySegmentComplete = "M .+ pc";
        /// <summary>
        /// Format with device and channel before matching, as with MotionCompleteEvent. The event
        /// code "st" follows them.
        /// </summary>
        public const string AxisStall = "M {0} {1} st";
        public const string PartialCompleteEvent = "M {0} {1} pc";
        #endregion

        /// <summary>
        /// The set digital out
        /// </summary>
        public static string SetDigitalOutFromIONode = "nio " + SpiCommand.DigitalIO.SetDigitalOutput;

        /// <summary>
        /// The get digital out
        /// </summary>
        public static string GetDigitalOutFromIONode = "nio " + SpiCommand.DigitalIO.GetDigitalOutput;

        /// <summary>
        /// The get digital in
        /// </summary>
        public static string GetDigitalInFromIONode = "nio " + SpiCommand.DigitalIO.GetDigitalInput;

        /// <summary>
        /// The set digital out
        /// </summary>
        public static string SetDigitalOutFromFluidics = "fc " + SpiCommand.DigitalIO.SetDigitalOutput;

        /// <summary>
        /// The get digital out
        /// </summary>
        public static string GetDigitalOutFromFluidics = "fc " + SpiCommand.DigitalIO.GetDigitalOutput;

        /// <summary>
        /// The get digital in
        /// </summary>
        public static string GetDigitalInFromFluidics = "fc " + SpiCommand.DigitalIO.GetDigitalInput;

        #region Digital IO
        /// <summary>
        /// Common prameters and queries
        /// </summary>
        public static class Common
        {
            /// <summary>
            /// Command/Query indicators
            /// </summary>
            public static string ParameterCmd = "P";
            /// <summary>
            /// ParameterCmd is prepended to the CommonEvents templates, so "P" + "Pw{2}" yields
            /// "PPw{2}". That is the same code as the fluidics warning interval.
            /// </summary>
            public static string QueryCmd = "?";
        }

        /// <summary>
        /// Common event settings
        /// </summary>
        public static class CommonEvents
        {
            /// <summary>
            /// Set the event priority (0=Highest 8=Lowest)
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (can or net)
            /// { 1 } Connection Index
            /// { 2 } Evend ID (decimal)
            /// { 3 } Enable (0 or 1)
            /// { 4 } Highest/Lowest Value [0-9]
            /// { 5 } Event Mask (0 or 1) Mask(1) | non-mask(0)
            /// </value>
            public static string SetEventPriority =
                SpiCommand.Common.ParameterCmd + "E{2}{3}{4}{5}";
            /// <summary>
            /// Sets the warning event period SEC.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (can or net)
            /// { 1 } Connection Index
            /// { 2 } Period (integer seconds)
            /// </value>
            public static string SetWarningEventPeriodSec =
                SpiCommand.Common.ParameterCmd + "Pw{2}";
            /// <summary>
            /// Sets the error event period SEC.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (can or net)
            /// { 1 } Connection Index
            /// { 2 } Period (integer seconds)
            /// </value>
            public static string SetErrorEventPeriodSec =
                SpiCommand.Common.ParameterCmd + "Pe{2}";
        }
        /// <summary>
        /// Digital IO Commands
        /// </summary>
        public static class DigitalIO
        {
            /// <summary>
            /// Sets the digital output.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (can or net or nio)
            /// { 1 } Connection Index
            /// { 2 } 4 Bit IO Group Number (0-7 Input, 8-F Output) see AgileA2DO for group definition
            /// { 3 } 4-Bit MSB eight circuit selector
            /// { 3 } 4-Bit LSB eight circuit value
            /// </value>
            public static string SetDigitalOutput = "{0} {1} W{2}{3}";
            /// <summary>
            /// Gets the digital output.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (can or net or nio)
            /// { 1 } Connection Index
            /// { 2 } 4 Bit IO Group Number (0-7 Input, 8-F Output) see AgileA2DO for group definition
            /// </value>
            public static string GetDigitalOutput = "{0} {1} ?W{2}";
            /// <summary>
            /// Gets the digital input.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (can or net or nio)
            /// { 1 } Connection Index
            /// { 2 } 4 Bit IO Group Number (0-7 Input, 8-F Output) see AgileA2DO for group definition
            /// </value>
            public static string GetDigitalInput = "{0} {1} ?I{2}";
        }
        #endregion
        #region Status Light
        /// <summary>
        /// Status light commands
        /// </summary>
        public static class StatusLight
        {
            /// <summary>
            /// Prefix of the status light commands
            /// </summary>
            public const string CommandPrefix = "L";
            /// <summary>
            /// Sets the number of LEDs.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (net or can)
            /// { 1 } Connection Index
            /// { 2 } LED count
            /// </value>
            public const string SetLEDCount = "LN{2}";
            /// <summary>
            /// Used once the number of LEDs and colors are set to specify colors
            /// Use this to setup LEDs before switching displays
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (net or can)
            /// { 1 } Connection Index
            /// { 2 } Display (A-L, R, or O)
            /// { 3 } two byte value for red
            /// { 4 } two byte value for green
            /// { 5 } two byte value for blue
            /// </value>
            public const string SetPatternLEDColor = "A{2}{3:X2}{4:X2}{5:X2}";
            /// <summary>
            /// Sets the pattern to uniform color.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (net or can)
            /// { 1 } Connection Index
            /// { 2 } Display (A-L, R, or O)
            /// { 3 } two byte value for red
            /// { 4 } two byte value for green
            /// { 5 } two byte value for blue
            /// </value>
            public const string SetPatternToUniformColor = "O{2}{3:X2}{4:X2}{5:X2}";

            /// <summary>
            /// Sets the display pattern.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (net or can)
            /// { 1 } Connection Index
            /// { 2 } Display (A-L, R, or O)
            /// </value>

            public const string SetDisplayPattern = "LP{2}";
            /// <summary>
            /// Sets the display pattern option.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (net or can)
            /// { 1 } Connection Index
            /// { 2 } Display (A-L, R, or O)
            /// { 3 } Display Options (0 is FULL one time, 1 is infinitie full, 4 is mirror, 5 is mirror and repeat)
            /// </value>
            public const string SetDisplayPatternOption = "LP{2}{3}";

            /// <summary>
            /// Sets all LEDs to uniform color.
            /// </summary>
            /// <value>
            /// { 0 } Protocol Type (net or can)
            /// { 1 } Connection Index
            /// { 2 } two byte value for R
            /// { 3 } two byte value for G
            /// { 4 } two byte value for B
            /// </value>
            public const string SetAllLEDsToUniformColor = "LC{2:X2}{3:X2}{4:X2}";

            /// <summary>
            /// Prefix of the status light parameters
            /// </summary>
            public const string ParameterPrefix = "PL";

            /// <summary>
            /// Clears a pattern.
            /// </summary>
            public const string ClearPattern = "PLC{0}";

            /// <summary>
            /// Color Byte to command
            /// </summary>
            /// <param name="color">The color.</param>
            /// <returns>
            /// A string for displaying the color
            /// </returns>
            public static string ColorByteToCommandString(byte color)
            {
                // X2 gives two uppercase hex digits with zero padding, so a byte always yields
                // exactly two characters: 10 gives "0A" and 255 gives "FF".
                return string.Format("{0:X2}", color);
            }
            /// <summary>
            /// Color Byte to command
            /// </summary>
            /// <param name="r">The red color value.</param>
            /// <param name="g">The green color value.</param>
            /// <param name="b">The blue color value.</param>
            /// <returns>
            /// A string for displaying the color
            /// </returns>
            public static string RGBColorToCommandString(byte r, byte g, byte b)
            {
                // Each channel is two hex characters, so the result is always six characters in R,
                // G, B order: (255, 128, 0) gives "FF8000".
                return ColorByteToCommandString(r) + ColorByteToCommandString(g) + ColorByteToCommandString(b);
            }
        }
        #endregion

        #region IO Node
        /// <summary>
        /// IO node commands
        /// </summary>
        public static class IONodeCommands
        {
            /// <summary>
            /// Base command
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string BaseFormat = "nio {0} {1} ";
            /// <summary>
            /// Analogs the write.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } ADC Channel
            /// { 3 } Raw Value
            /// </value>
            public const string AnalogWrite = "A{2}{3}";
            /// <summary>
            /// Analogs the read.
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } ADC Channel
            /// </value>
            public const string AnalogRead = "?A{2}";
            /// <summary>
            /// Sets the error threshold for analog inputs montoring
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } ADC Channel
            /// { 3 } Raw Value
            /// </value>
            public const string SetAnalogInputErrorThreshold = "PMU{2}{3}";
            /// <summary>
            /// Sets the warning threshold for analog inputs montoring
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } ADC Channel
            /// { 3 } Raw Value
            /// </value>
            public const string SetAnalogInputWarningThreshold = "PML{2}{3}";
            /// <summary>
            /// Sets indicator whether monitored input is inverted
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } ADC Channel
            /// { 3 } 0 for inverted 1 for not
            /// </value>
            public const string SetAnalogInputInvertedThreshold = "PMI{2}{3}";
            /// <summary>
            /// Sets the monitoring timeout
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// { 2 } ADC Channel
            /// { 3 } MS delay in milliseconds
            /// </value>
            public const string SetAnalogInputMonitorTimeoutMS = "PMT{2}{3}";  //Normal polling interval MS
            /// <summary>
            /// Start analog input monitoring
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string StartAnalogInputMonitoring = "MS";
            /// <summary>
            /// abort analog input monitoring
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string AbortAnalogInputMonitoring = "MX";
            /// <summary>
            /// clear analog input monitoring
            /// </summary>
            /// <value>
            /// { 0 } Node ID
            /// { 1 } Location
            /// </value>
            public const string ClearAnalogInputMonitoring = "MC";
        }
        #endregion
    }
}
