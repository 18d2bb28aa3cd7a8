/*
 * Defines two data-contract enums for capture results: a bit mask of analyzers and an index naming
 * each result type. Both also carry alias names that reuse values already declared.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Daq.ResultData
{
	// Warning!!!
	// Please keep this enum in sync with 'CaptureResultType' type defined in 'DAQ_Client' SW component
	// These results require more memory to store:
	//  - SMOOTH_ENVELOPE
	//  - FREQUENCY
	[DataContract]
	public enum AnalyzerType
	{
		/// <summary>
		/// Each mask is 1 shifted left by the matching CaptureResultType value, e.g.
		/// ANALYZER_MASK_PEAKS is 1 &lt;&lt; 2 = 0x4 for CaptureResultTypePeaks = 2, so masks can
		/// be OR-ed to request several results at once.
		/// </summary>
		[EnumMember]
		ANALYZER_MASK_NONE = 0,
		[EnumMember]
		ANALYZER_MASK_RAW = 0x1,
		[EnumMember]
		ANALYZER_MASK_ENVELOPE = 0x2,
		[EnumMember]
		ANALYZER_MASK_PEAKS = 0x4,
		[EnumMember]
		ANALYZER_MASK_MIP = 0x8,
		[EnumMember]
		ANALYZER_MASK_POWER = 0x10,
		[EnumMember]
		ANALYZER_MASK_SMOOTH_ENVELOPE = 0x20,
		[EnumMember]
		ANALYZER_MASK_FREQUENCY = 0x40,
		[EnumMember]
		Power = ANALYZER_MASK_POWER,
	};

	[DataContract]
	public enum CaptureResultType
	{
		[EnumMember]
		CaptureResultTypeRaw = 0,
		[EnumMember]
		CaptureResultTypeEnvelope = 1,
		[EnumMember]
		CaptureResultTypePeaks = 2,
		[EnumMember]
		CaptureResultTypeMIP = 3,
		[EnumMember]
		CaptureResultTypePower = 4,
		[EnumMember]
		CaptureResultTypeSmoothEnvelope = 5,
		[EnumMember]
		CaptureResultTypeFrequency = 6,
		/// <summary>
		/// Count of the distinct result types 0 through 6; the names below it are aliases, not new
		/// types.
		/// </summary>
		[EnumMember]
		MaxCaptureTypes = 7,
		[EnumMember]
		RawData = CaptureResultTypeRaw,
		[EnumMember]
		Envelope = CaptureResultTypeEnvelope,
		[EnumMember]
		CAP_ENVELOPE_RESULT = CaptureResultTypeEnvelope,
		[EnumMember]
		MinMaxData = CaptureResultTypePeaks,
		[EnumMember]
		MipResults = CaptureResultTypeMIP,
		[EnumMember]
		PowerMeasurement = CaptureResultTypePower,
		[EnumMember]
		SmoothEnvelope = CaptureResultTypeSmoothEnvelope,
		[EnumMember]
		FrequencyMeasurement = CaptureResultTypeFrequency,
		[EnumMember]
		CAP_DMA_RESULT = CaptureResultTypeFrequency
	};
}
