/*
 * Error codes shared across the engine, grouped by tens into subsystem blocks whose header
 * comments give a severity. Codes up to 187 carry explicit values; members after
 * MAIN_BOARD_LOG_PROCESSOR take implicit values counting on from 188, and a final block declares
 * alias names that reuse existing values. Every member has EnumMember and the enum is a
 * DataContract, so the member names are what gets serialized, and renaming a member changes what
 * is written and read.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public enum ErrorCode
    {
        // General Errors 00 ----------------------- Severity Medium
        [EnumMember]NONE = 0,
        /// <summary>
        /// TEST = 1 is the only non-zero code in the general block; 2 to 9 are unassigned.
        /// </summary>
        [EnumMember]TEST = 1,


        // Node I/O  10 -------------------------- Severity High
        [EnumMember]NODE_IO_INVALID_CONFIGURATION = 10,

        // DAQ 20 ------------------------- Severity High - comm issue
        [EnumMember]DAQ_MOTION_TRIGGER = 20,
        [EnumMember]DAQ_COLLECT_DATA = 21,  // busy DAQ resend start coll command  
        [EnumMember]DAQ_COLLECT_TIMEOUT = 22,
        [EnumMember]DAQ_GET_MIP_STATUS = 23,
        [EnumMember]DAQ_PROGRAM_TIMEOUT = 24,
        [EnumMember]DAQ_PROGRAM_ERROR = 25,
        [EnumMember]DAQ_PROGAM_EXECUTION = 26,
        [EnumMember]DAQ_COMPILATION_ERROR = 27,
        [EnumMember]DAQ_PROGRAM_NOT_FOUND = 28,
        /// <summary>
        /// Closes the DAQ block at 29, the last value before the motion codes start at 30.
        /// </summary>
        [EnumMember]DAQ_FORMAT_ERROR = 29,         // Severity High

        // motion  ----  30  ------- Severity High
        [EnumMember]MOTION_TIMEOUT = 30,
        [EnumMember]AXIS_NOT_HOMED = 31,
        [EnumMember]MOVE_OUT_OF_RANGE = 32,
        [EnumMember]WHEREAMI_ERROR = 33,
        [EnumMember]INVALID_TEACHPOINT = 34,
        [EnumMember]NODE_POWERED_OFF = 35,
        [EnumMember]AXIS_NOT_FOUND = 36,
        [EnumMember]AXIS_POSITION_ERR = 37,
        [EnumMember]MOTION_COMPLETE_ERR = 38,
        /// <summary>
        /// The motion block skips 39 and resumes at 40 for the encoder codes.
        /// </summary>
        [EnumMember]NO_ENCODER_SET = 40,
        [EnumMember]ENCODER_READ_FAILED = 41,
        [EnumMember]ENCODER_ERROR = 42,
        [EnumMember]UNSAFE_MOVE = 43,

        // Path finding ---- 50  -------  Severity High..
        [EnumMember]PATH_SETUP = 50,
        [EnumMember]PATH_CALCULATION = 51,
        [EnumMember]PATH_COMPLETE_TIMEOUT = 52,
        [EnumMember]PATH_EXECUTION = 53,
        [EnumMember]NO_PATH_FOUND = 54,

        // Script Manager  ----- 55 - 59 ------ not used..

        // PLATE CLASSIFICATION  60 - 69 -----  severity Medium
        [EnumMember]PLATE_CLASSIFICATION_STOPPED = 60,
        [EnumMember]PLATE_CLASSIFICATION_DATA_ACQ = 61,
        [EnumMember]PLATE_CLASSIFICATION_NO_DATA = 62,
        [EnumMember]PLATE_CLASSIFICATION_SETUP = 63,
        [EnumMember]PLATE_CLASSIFICATION_BAD_ARGS = 64,

        // User Script 70  ------ Severity Medium..
        [EnumMember]USER_SCRIPT_LOAD = 70,
        [EnumMember]USER_SCRIPT_SAVE = 71,
        [EnumMember]USER_SCRIPT_EXECUTION = 72,

        // Data base extraction  80-89  --------  Severity Medium - this is most likely machine corruption.
        [EnumMember]DATA_BASE_OBJ_INVALID = 80,
        [EnumMember]DATA_BASE_SERIALIZE = 81,
        [EnumMember]DATA_BASE_DESERIALIZE = 82,
        [EnumMember]DATA_BASE_UPDATE_ZIP = 83,
        [EnumMember]DEVICE_NOT_FOUND = 84,
        [EnumMember]DATA_NOT_FOUND = 85,
        /// <summary>
        /// INVALID_TEACHOPOINT is 86 and distinct from INVALID_TEACHPOINT at 34, so code that
        /// checks for either condition has to test both values.
        /// </summary>
        [EnumMember]INVALID_TEACHOPOINT = 86,

        // daq support -- 87  ------- Severity Medium
        [EnumMember]DAQ_CUSTOMIZATION_ERROR = 87,

        // support 90
        [EnumMember]DATA_BASE_READ_ZIP = 88,


        [EnumMember]SSL_SOCKET_ERROR = 90,
        [EnumMember]CORE_SERVER_CMD_TIMEOUT = 91,
        [EnumMember]DATA_TYPE_NOT_SUPPORTED = 92,
        [EnumMember]DATA_FORMAT_ERROR = 93,
        [EnumMember]FILE_IO_ERROR = 94,
        [EnumMember]DOWNLOAD_CONFIG_ERROR = 95,
        [EnumMember]DESERIALIZATION_ERROR = 96,
        [EnumMember]COMMAND_PLAYBACK_ERROR = 97,

        // Node Manager ----- 100  Severity High - communiition loss..
        [EnumMember]UNKNOWN_NODE_TYPE = 100,
        [EnumMember]UNKNOWN_BOARD_TYPE = 101,
        [EnumMember]INVALID_BOOTLDR_RESP = 102,
        [EnumMember]INVALID_HAIL_MSG = 103,
        [EnumMember]PIC_SEND_FAILURE = 104,
        [EnumMember]IMAGE_CRC_ERROR = 105,
        [EnumMember]IMAGE_CRC_MISMATCH = 106,
        [EnumMember]GET_NODE_INFO_ERROR = 107,
        [EnumMember]LOAD_NODE_ERROR = 108,
        [EnumMember]VERIFY_IMAGE_ERROR = 109,
        [EnumMember]DISCOVER_NODES_ERROR = 110,
        [EnumMember]READ_EEPROM_FAILED = 111,

        /// <summary>
        /// Node manager codes continue through 126 across the EEPROM and SPI groups below, all
        /// under the 100 header.
        /// </summary>
        [EnumMember]WRITE_EEPROM_FAILED = 112,
        [EnumMember]INVALID_HEX_STRING = 113,
        [EnumMember]PROGRAM_NODE = 114,
        [EnumMember]UNKNOWN_HARDWARE_VERSION = 115,
        [EnumMember]EEPROM_CRC_INVALID = 116,
        [EnumMember]EEPROM_DATA_LEN_INVALID = 117,
        [EnumMember]EEPROM_FORMAT_UNKNOWN = 118,
        [EnumMember]EEPROM_INVALID_DATA = 119,

        [EnumMember]SPI_NO_REF_ID = 120,
        [EnumMember]SPI_READ_FAILED = 121,
        [EnumMember]SPI_INVALID_REFID = 122,
        [EnumMember]SPI_INVALID_RESP_FMT = 123,
        [EnumMember]SPI_COMM_FAILURE = 124,
        [EnumMember]POWER_NODE_ON = 125,
        [EnumMember]SPI_COMMAND_FAILED = 126,

        // RTOS  ------ 130-139  Severity - Medium
        [EnumMember]INVALID_RTOS_VERSION = 130,
        [EnumMember]RTOS_INIT_ERROR = 131,
        [EnumMember]RTOS_CMD_ERROR = 132,


        // Driver error  140 -  severity Medium
        [EnumMember]PULSER_COMMAND_ERROR = 140,
        [EnumMember]PULSER_LUT_ERROR = 141,

        // DVA bootstrapping error  150 - 169 - severity Medium
        [EnumMember]INVALID_PARAMETER = 150,
        [EnumMember]MEMORY_LIMIT = 151,
        /// <summary>
        /// Jumps from 151 to 160, which leaves 152 to 159 unassigned between the parameter and
        /// bootstrap codes.
        /// </summary>
        [EnumMember]FEATURE_FAILURE = 160,
        [EnumMember]BOOTSTRAP_MOTION_FAILURE = 161,
        [EnumMember]BOOTSTRAP_NO_FEATURE = 162,
        [EnumMember]BOOTSTRAP_LIMIT = 163,
        [EnumMember]BOOTSTRAP_FAILED = 164,
        [EnumMember]FIND_CENTER_FAILED = 165,
        [EnumMember]GRID_SURVEY_FAILED = 166,

        [EnumMember]MIP_FAILURE = 167,
        [EnumMember]PERF_TIMER_ALREADY_RUNNING = 168,
        [EnumMember]HEALTH_CHECK_FAILED = 169,
        /// <summary>
        /// Values 170 to 173 continue past the 169 end of the range stated above and have no header
        /// of their own.
        /// </summary>
        [EnumMember]PUMP_COMMAND_FAILED = 170,
        [EnumMember]AMP_COMMAND_FAILED = 171,

        [EnumMember]EMO_IS_ACTIVE = 172,
        [EnumMember]LEAK_DETECTED = 173,

        [EnumMember]RUNLOG_NAVIGATION = 180,
        [EnumMember]RUNLOG_READ_ERROR = 181,
        [EnumMember]NO_RUNLOG_SESSION_DEFINED = 182,

        [EnumMember]INVALID_TARGET_FREQUENCY_RESPONSE_LUT = 183,
        [EnumMember]IO_TIMEOUT = 184,
        // Codes that arrived later 5/29/2013
        [EnumMember]LUT_INTERPOLATION_VALUE_OUT_OF_RANGE = 185,
        /// <summary>
        /// 186 and 187 are the last explicit values; every member after them, up to the alias
        /// block, is numbered implicitly.
        /// </summary>
        [EnumMember]MAIN_BOARD_IO_PROCESSOR = 186,
        [EnumMember]MAIN_BOARD_LOG_PROCESSOR = 187,
        /// <summary>
        /// INTERNAL_ERROR is implicitly 188, and each following member adds one, ending at
        /// GetCouplingFluidTemperatureError = 236. No explicit code above reaches 188, so these
        /// values do not collide. Inserting or removing a member in this run shifts every later
        /// number; for example, a new line before HARDWARE moves it from 189 to 190, which changes
        /// the integer form of all codes below it.
        /// </summary>
        [EnumMember]INTERNAL_ERROR,
        [EnumMember]HARDWARE,
        [EnumMember]INVALID_DAQ_PROGRAM,
        [EnumMember]StartProgramFailed,
        [EnumMember]WaitForProgramFailed,
        [EnumMember]AdcFailure,
        [EnumMember]Data_Verification_Failed,
        [EnumMember]Firmware_File_Error,
        [EnumMember]Image_File_Error,
        [EnumMember]Invalid_File_Format,
        [EnumMember]Generic_File_Error,
        [EnumMember]PACKAGE_FILE_INVALID,
        /// <summary>
        /// SPI_Error is 200, which differs from SPI_COMM_FAILURE (124) and from the alias for it
        /// below.
        /// </summary>
        [EnumMember]SPI_Error,
        [EnumMember]CDC_CAN_COMMUNICATION_ERROR,
        [EnumMember]CDC_CMDEXEC_ERROR,
        [EnumMember]CDC_CMDEXEC_FAILURE,
        [EnumMember]CDC_CMD_SEND_ERROR,
        [EnumMember]CONFIGFILE_ERROR,
        [EnumMember]CommandParseError,
        [EnumMember]DataCoercionError,
        [EnumMember]FailedRequestedMove,
        [EnumMember]Motion_AxisEnableFailed,
        [EnumMember]Motion_AxisDisableFailed,
        [EnumMember]Motion_CommandFailed,
        [EnumMember]Motion_HomeFailed,
        [EnumMember]Motion_PowerSwitch_NACK,
        [EnumMember]Motion_error,
        [EnumMember]motionSendError,
        [EnumMember]motionTriggerError,
        [EnumMember]encoderParameterError,
        [EnumMember]InstrumentPathOutOfBounds,
        [EnumMember]Invalid_path,
        /// <summary>
        /// Pathing_error is 220 by implicit count, and pathingError at the end of the enum aliases
        /// it.
        /// </summary>
        [EnumMember]Pathing_error,
        [EnumMember]Not_at_location,
        [EnumMember]Teachpoint_not_found,
        [EnumMember]NAMED_LOCATION_NOT_FOUND,
        [EnumMember]HardwareErrorRange,
        [EnumMember]HardwareErrorResponse,
        [EnumMember]HardwareMissingSubcomponent,
        [EnumMember]HardwareOperationFailed,
        [EnumMember]HardwareResponseInvalid,
        [EnumMember]InstrumentPcPowerControl,
        [EnumMember]InstrumentPowerFailControlIODevice,
        [EnumMember]InstrumentSpi,
        [EnumMember]IO_BadTempRead,
        [EnumMember]IO_DataCommandFailed,
        [EnumMember]Board_CommandFailed,
        [EnumMember]SPIEndpointError,
        [EnumMember]GetCouplingFluidTemperatureError,
        /// <summary>
        /// Every member from here on is an alias that gives an existing value another name and
        /// declares no new code. Because the values are shared, a switch over ErrorCode cannot list
        /// both an alias and its original as case labels, and converting a shared value to a string
        /// may yield any of the names that carry it. None equals NONE, 0, which is also the value
        /// of any ErrorCode that was never assigned.
        /// </summary>
        [EnumMember]None = NONE,
        /// <summary>
        /// These three names all map to AXIS_NOT_FOUND (36).
        /// </summary>
        [EnumMember]Axis_not_found = AXIS_NOT_FOUND,
        [EnumMember]ConfigAxisNameNotFoundForCard = AXIS_NOT_FOUND,
        [EnumMember]Motion_AxisUnknown = AXIS_NOT_FOUND,
        /// <summary>
        /// Both names map to INVALID_PARAMETER (150).
        /// </summary>
        [EnumMember]INCORRECT_PARAMETER = INVALID_PARAMETER,
        [EnumMember]InvalidParameter = INVALID_PARAMETER,
        /// <summary>
        /// Both names map to EMO_IS_ACTIVE (172).
        /// </summary>
        [EnumMember]EMERGENCY_OFF_ERROR = EMO_IS_ACTIVE,
        [EnumMember]Emo_EmergencyOffDetected = EMO_IS_ACTIVE,
        [EnumMember]FluidicsLeakDetected = LEAK_DETECTED,
        [EnumMember]SPI_COMMUNICATION_ERROR = SPI_COMM_FAILURE,
        [EnumMember]SPI_COMMUNICATION_ERROR_CONTENT_MALFORMED = SPI_INVALID_RESP_FMT,
        /// <summary>
        /// The NodeFirmware names map onto node manager codes 106 to 112; for example,
        /// NodeFirmware_Flash_Error is IMAGE_CRC_MISMATCH (106).
        /// </summary>
        [EnumMember]NodeFirmware_EEprom_Error = READ_EEPROM_FAILED,
        [EnumMember]NodeFirmware_EEprom_Write_Error = WRITE_EEPROM_FAILED,
        [EnumMember]NodeFirmware_Load_Error = LOAD_NODE_ERROR,
        [EnumMember]NodeFirmware_Verify_Error = VERIFY_IMAGE_ERROR,
        [EnumMember]NodeFirmware_Discovery_Error = DISCOVER_NODES_ERROR,
        [EnumMember]NodeFirmware_Version_Error = GET_NODE_INFO_ERROR,
        [EnumMember]NodeFirmware_Flash_Error = IMAGE_CRC_MISMATCH,
        /// <summary>
        /// Both names map to AXIS_POSITION_ERR (37).
        /// </summary>
        [EnumMember]Motion_PositionError = AXIS_POSITION_ERR,
        [EnumMember]POSITION_ERROR_DETECTED = AXIS_POSITION_ERR,
        [EnumMember]OUT_OF_RANGE = MOVE_OUT_OF_RANGE,
        [EnumMember]encoderReadError = ENCODER_READ_FAILED,
        [EnumMember]encoderConfigError = NO_ENCODER_SET,
        /// <summary>
        /// DaqProgramError is 25 and GetMipStateFailed is 23, both from the DAQ block.
        /// </summary>
        [EnumMember]DaqProgramError = DAQ_PROGRAM_ERROR,
        [EnumMember]GetMipStateFailed = DAQ_GET_MIP_STATUS,
        /// <summary>
        /// This aliases an implicitly numbered member, so unlike the other aliases its value, 220
        /// now, moves if members above Pathing_error are inserted or removed.
        /// </summary>
        [EnumMember]pathingError = Pathing_error,

    }
}
