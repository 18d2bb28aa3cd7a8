/*
 * Defines three data-contract enums: the status codes a DAQ operation reports, a set of ping
 * attribute bits meant to be combined, and the pulser trigger sources. Each member carries
 * EnumMember, so DataContractSerializer writes it by name. The status enum numbers its codes
 * consecutively and adds two aliases that reuse existing values. The trigger enum gets its numbers
 * from declaration order alone.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Daq
{
	/// <summary>
	/// DAQ status codes
	/// </summary>
	[DataContract]
	public enum DaqSts
	{
		/// <summary>
		/// Codes run consecutively from 0 to 80 with no gaps, and each trailing hex comment mirrors
		/// the decimal value, so the next free code is 81; 0 is the good status and every other
		/// value names one specific condition.
		/// </summary>
		[EnumMember]DaqSts_Good						= 0,						// 0x00000000
		[EnumMember]DaqSts_NullPointer				= 1,						// 0x00000001
		[EnumMember]DaqSts_InvalidSegmentType		= 2,						// 0x00000002
		[EnumMember]DaqSts_FpgaMemoryOverflow		= 3,						// 0x00000003
		[EnumMember]DaqSts_ProgramOverflow			= 4,						// 0x00000004
		[EnumMember]DaqSts_LoopLimitExceeded		= 5,						// 0x00000005
		[EnumMember]DaqSts_InvalidGain				= 6,						// 0x00000006
		[EnumMember]DaqSts_InvalidCaptureDepth		= 7,						// 0x00000007
		[EnumMember]DaqSts_InvalidFrameCount		= 8,						// 0x00000008
		[EnumMember]DaqSts_InvalidDelaySamples		= 9,						// 0x00000009
		[EnumMember]DaqSts_AfeSyncTimeout			= 10,						// 0x0000000A
		[EnumMember]DaqSts_GicLookupFailed			= 11,						// 0x0000000B
		[EnumMember]DaqSts_AfeCaptureInterruptInstall = 12,						// 0x0000000C
		[EnumMember]DaqSts_InvalidWfgVersion			= 13,					// 0x0000000D
		[EnumMember]DaqSts_InvalidWfgId				= 14,						// 0x0000000E
		[EnumMember]DaqSts_StringOverflow				= 15,					// 0x0000000F
		[EnumMember]DaqSts_InvalidPingString			= 16,					// 0x00000010
		[EnumMember]DaqSts_InvalidCycleLength			= 17,					// 0x00000011
		[EnumMember]DaqSts_InvalidToneLength			= 18,					// 0x00000012
		[EnumMember]DaqSts_InvalidFrequency			= 19,						// 0x00000013
		[EnumMember]DaqSts_InvalidArgumentCount		= 20,					// 0x00000014
		[EnumMember]DaqSts_InvalidArgument			= 21,						// 0x00000015
		[EnumMember]DaqSts_AfeTriggerFailed			= 22,						// 0x00000016
		[EnumMember]DaqSts_AdcCaptureTimedOut			= 23,					// 0x00000017
		[EnumMember]DaqSts_TaskCreationError			= 24,					// 0x00000018
		[EnumMember]DaqSts_InvalidXmlParameter		= 25,						// 0x00000019
		[EnumMember]DaqSts_IncompleteXml				= 26,					// 0x0000001A
		[EnumMember]DaqSts_NoToneburstStartTag		= 27,						// 0x0000001B
		[EnumMember]DaqSts_SegmentOverflow			= 28,						// 0x0000001C
		[EnumMember]DaqSts_InvalidXmlValue			= 29,						// 0x0000001D
		[EnumMember]DaqSts_InvalidToneBurst			= 30,						// 0x0000001E
		[EnumMember]DaqSts_InvalidXmlHeader			= 31,						// 0x0000001F
		[EnumMember]DaqSts_UnknownXmlTag				= 32,					// 0x00000020
		[EnumMember]DaqSts_MissingXmlEndTag			= 33,						// 0x00000021
		[EnumMember]DaqSts_ContinousModeNotAllowed	= 34,						// 0x00000022
		[EnumMember]DaqSts_LoopsTooDeeplyNested		= 35,						// 0x00000023
		[EnumMember]DaqSts_UnmatchedLoops				= 36,					// 0x00000024
		[EnumMember]DaqSts_TooMuchAdcDataCaptured		= 37,					// 0x00000025
		[EnumMember]DaqSts_RingBufferOverflow			= 38,					// 0x00000026
		[EnumMember]DaqSts_RingBufferUnderflow		= 39,						// 0x00000027
		[EnumMember]DaqSts_LoopCountPrecisionExceeded	= 40,					// 0x00000028
		[EnumMember]DaqSts_NotImplemented			        = 41,						// 0x00000029
		[EnumMember]DaqSts_MissingXmlAttribute			= 42,					// 0x0000002A
		[EnumMember]DaqSts_LoopPeriodTooShort			= 43,					// 0x0000002B
		[EnumMember]DaqSts_InvalidWaitForTrigger		= 44,					// 0x0000002C
		[EnumMember]DaqSts_InvalidRingBufferHandle	= 45,						// 0x0000002D
		[EnumMember]DaqSts_AdcCaptureBusy				= 46,					// 0x0000002E
		[EnumMember]DaqSts_InvalidRingBuffer			= 47,					// 0x0000002F
		[EnumMember]DaqSts_MaxProgramsExceeded		= 48,						// 0x00000030
		[EnumMember]DaqSts_InvalidProgramHandle		= 49,						// 0x00000031
		[EnumMember]DaqSts_InvalidSegmentStart		= 50,						// 0x00000032
		[EnumMember]DaqSts_InvalidKernelSize			= 51,					// 0x00000033
		[EnumMember]DaqSts_InvalidVoltage				= 52,					// 0x00000034
		[EnumMember]DaqSts_PrematureCaptureDoneInterrupt = 53,					// 0x00000035
		[EnumMember]DaqSts_SigProcNotDone				= 54,					// 0x00000036
		[EnumMember]DaqSts_InvokeServiceFailed		= 55,						// 0x00000037
		[EnumMember]DaqSts_FailedToCreateSemaphore	= 56,						// 0x00000038
		[EnumMember]DaqSts_FailedToCreateQueue		= 57,						// 0x00000039
		[EnumMember]DaqSts_MissedCapture				= 58,					// 0x0000003A
		[EnumMember]DaqSts_Impossible					= 59,					// 0x0000003B
		[EnumMember]DaqSts_WriteToQueueFailed			= 60,					// 0x0000003C
		[EnumMember]DaqSts_ReadQueueFailed			= 61,						// 0x0000003D
		[EnumMember]DaqSts_PowerProcNotDone			= 62,						// 0x0000003E
		[EnumMember]DaqSts_ServiceSegmentationFailure = 63,						// 0x0000003F
		/// <summary>
		/// TIMEOUT below is an alias for this value, so a status of 64 matches both names.
		/// </summary>
		[EnumMember]DaqSts_MsgTimeout					= 64,					// 0x00000040
		[EnumMember]DaqSts_RpcInitFailed				= 65,					// 0x00000041
		[EnumMember]DaqSts_PingAttrViolation			= 66,					// 0x00000042
		[EnumMember]DaqSts_MipParameterViolation		= 67,					// 0x00000043
		[EnumMember]DaqSts_InvalidMipWindow			= 68,						// 0x00000044
		[EnumMember]DaqSts_ProgramExecutionTimeout	= 69,						// 0x00000045
		[EnumMember]DaqSts_ProgramDataStale			= 70,						// 0x00000046
		[EnumMember]DaqSts_FAProcNotDone				= 71,					// 0x00000047
		[EnumMember]DaqSts_FPGACaptureOverrun			= 72,					// 0x00000048
		[EnumMember]DaqSts_AmplitudeChangingTooFast	= 73,						// 0x00000049
		[EnumMember]DaqSts_InvalidDaqProgramFormatVersion = 74,					// 0x0000004A
		[EnumMember]DaqSts_InvalidDaqProgramHeaderSize = 75,					// 0x0000004B
		[EnumMember]DaqSts_FPGAFAOverrun				= 76,					// 0x0000004C
		[EnumMember]DaqSts_OutputVoltageTooLow			= 77,					// 0x0000004D
		[EnumMember]DaqSts_OutputVoltageTooHigh		= 78,						// 0x0000004E
		[EnumMember]DaqSts_CaptureBufferOutOfRange	= 79,			    		// 0x0000004F
		[EnumMember]DaqSts_DisableWfgLegacyModeFailed	= 80,						// 0x00000050
		/// <summary>
		/// SUCCESS and TIMEOUT add no new codes but reuse 0 and 64, so comparing with SUCCESS is
		/// the same as comparing with DaqSts_Good; Enum.ToString on those values may return either
		/// name, because .NET does not guarantee which duplicate it picks.
		/// </summary>
		[EnumMember]SUCCESS = DaqSts_Good,
		[EnumMember]TIMEOUT = DaqSts_MsgTimeout,
	};

	/// <summary>
	/// Each attribute occupies its own bit, 0x1 through 0x20, so several can be combined with
	/// bitwise OR and tested with AND; for example PING_ATTR_PRE_MIP_PING | PING_ATTR_REPORT_WIDTH
	/// is 0x9, and 0x9 &amp; PING_ATTR_MIP_PING is 0, meaning that bit is clear. PING_ATTR_NONE is
	/// the empty set.
	/// </summary>
	[DataContract]
	public enum PingAttrMask
	{
		[EnumMember]
		PING_ATTR_NONE = 0,
		[EnumMember]
		PING_ATTR_PRE_MIP_PING = 0x1,
		[EnumMember]
		PING_ATTR_MIP_PING = 0x2,
		[EnumMember]
		PING_ATTR_EJECTION_THRESHOLD = 0x4,
		[EnumMember]
		PING_ATTR_REPORT_WIDTH = 0x8,
		[EnumMember]
		PING_ATTR_FREQ_ANALISYS = 0x10,
		[EnumMember]
		PING_ATTR_FREQ_REPORT = 0x20,
	}

	/// <summary>
	/// No explicit values are given, so members are numbered by position: OEM0 is 0, Event0 is 4,
	/// immediate is 8, None is 9 and GenericCan2 is 11. Inserting or reordering members shifts
	/// every later number, which matters wherever the numeric value is stored or compared.
	/// </summary>
	[DataContract]
	public enum PulserTriggerType
	{
		[EnumMember]OEM0,
		[EnumMember]OEM1,
		[EnumMember]OEM2,
		[EnumMember]OEM3,
		[EnumMember]Event0,
		[EnumMember]Event1,
		[EnumMember]Event2,
		[EnumMember]Event3,
		[EnumMember]immediate,
		[EnumMember]None,
		[EnumMember]GenericCan1,
		[EnumMember]GenericCan2
	};
}
