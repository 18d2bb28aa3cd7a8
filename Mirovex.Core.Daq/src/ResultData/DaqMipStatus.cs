/*
 * Converts one native mip/fire status record into a serializable object whose values are in
 * engineering units. The native struct MipStatus is filled by marshalling and then passed to the
 * converting constructor. That constructor scales amplitudes to volts and tick or decapeak counts
 * to microseconds through DaqBase helpers. Null frequencies that are not positive, and
 * out-of-range pre-ping offsets, become NaN. The default constructor uses the same NaN
 * conventions, so a freshly made instance reads as "nothing measured". Each power field wraps its
 * own DaqPowerResult built from the matching nested native struct.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Runtime.Serialization;
using Mirovex.Core.Daq.Attributes;


namespace Mirovex.Core.Daq.ResultData
{
	/// <summary>
	/// Wrapper around RTOS type sDaqMipStatus.
	/// Contains information and results regarding
	/// an individual mip/fire attempt.
	/// </summary>
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(SerializableExpandableObjectConverter))]
	public class DaqMipStatus
	{
		/// <summary>
		/// Enum values are taken straight from the native UInt32 by a cast, so a code the enums do
		/// not define still gets through unchanged.
		/// </summary>
		[DataMember]
		public DaqMipResult.MipState state { get; set; }
		[DataMember]
		public DaqMipResult.MipReason reason { get; set; }
		[DataMember]
		public bool mipAmplitudeFound { get; set; }
		[DataMember]
		public float mipAmplitudePercent { get; set; }
		[DataMember]
		public float mipVolts { get; set; }
		[DataMember]
		public float uncorrectedMipVolts { get; set; }
		[DataMember]
		public float mipWidth { get; set; }
		[DataMember]
		public float nullSpacingMhz { get; set; }
		/// <summary>
		/// The null arrays are public fields rather than properties but are still data members.
		/// After either constructor they always hold two elements, and NaN marks a slot with no
		/// usable value.
		/// </summary>
		[DataMember]
		public float[] nullsMhz;
		[DataMember]
		public float nullPeakMhz;
		[DataMember]
		public float[] validNullRangeMhz;
		[DataMember]
		public float[] validNullPeakRangeMhz;
		[DataMember]
		public double coefficientA { get; set; }
		[DataMember]
		public double coefficientAR2Value { get; set; }
		[DataMember]
		public UInt32 numMipAttempts { get; set; }
		[DataMember]
		public UInt32 numMipHoldoffCycles { get; set; }
		[DataMember]
		public UInt32 ejectCount { get; set; }
		[DataMember]
		public float ejectVolts { get; set; }
		[DataMember]
		public float ejectThresholdVolts { get; set; }
		[DataMember]
		public UInt32 numEjectionThresholdAttempts { get; set; }
		[DataMember]
		public float coefficientB { get; set; }
		[DataMember]
		public UInt32 numOscilations { get; set; }
		[DataMember]
		public UInt32 numRepRateAdjustments { get; set; }
		[DataMember]
		public float finalRepRate { get; set; }
		[DataMember]
		public bool usedMoundHeight { get; set; }
		[DataMember]
		public double moundHeightUs { get; set; }
		[DataMember]
		public float overPowerFrequencyPower1 { get; set; }
		[DataMember]
		public float overPowerFrequencyPower2 { get; set; }
		[DataMember]
		public double minPrePingSrToFOffset { get; set; }
		[DataMember]
		public double maxPrePingSrToFOffset { get; set; }
		/// <summary>
		/// Each constructor allocates both power results, so they are not null unless reassigned.
		/// </summary>
		[DataMember]
		public DaqPowerResult totalPower { get; set; }
		[DataMember]
		public DaqPowerResult ejectPower { get; set; }
	 
		/// <summary>
		/// Default constructor
		/// </summary>
		public DaqMipStatus()
        {
			state = DaqMipResult.MipState.None;
			reason = DaqMipResult.MipReason.NotApplicable;
			mipAmplitudeFound = false;
			mipAmplitudePercent = 0.0f;
			mipVolts = 0.0f;
			uncorrectedMipVolts = 0.0f;
			mipWidth = 0.0f;
			nullSpacingMhz = 0.0f;
			// NaN rather than zero is the default for the null frequencies, which matches what the
			// converting constructor produces for a non-positive native value.
			nullsMhz = new float[2];
			nullsMhz[0] = Single.NaN;
			nullsMhz[1] = Single.NaN;
			nullPeakMhz = Single.NaN;
			validNullRangeMhz = new float[2];
			validNullRangeMhz[0] = Single.NaN;
			validNullRangeMhz[1] = Single.NaN;
			validNullPeakRangeMhz = new float[2];
			validNullPeakRangeMhz[0] = Single.NaN;
			validNullPeakRangeMhz[1] = Single.NaN;
			coefficientA = 0.0;
			// The fit quality starts as NaN while coefficientA starts at 0, so an unfitted default
			// is recognisable by its R² value alone.
			coefficientAR2Value = Double.NaN;
			numMipAttempts = 0;
			ejectCount = 0;
			ejectVolts = 0.0f;
			ejectThresholdVolts  = 0.0f;
			numEjectionThresholdAttempts = 0;
			coefficientB = 0.0f;
			numOscilations = 0;
			numRepRateAdjustments = 0;
			finalRepRate = 0.0f;
			usedMoundHeight = false;
			moundHeightUs = 0.0;
			overPowerFrequencyPower1 = Single.NaN;
			overPowerFrequencyPower2 = Single.NaN;
			minPrePingSrToFOffset = Double.NaN;
			maxPrePingSrToFOffset = Double.NaN;
			totalPower = new DaqPowerResult();
			ejectPower = new DaqPowerResult();
		}

		/// <summary>
		/// Constructor to convert RTOS structures
		/// to C# serializable attributes.
		/// </summary>
		/// <param name="structure"></param>
		public DaqMipStatus(MipStatus structure)
		{
			state = (DaqMipResult.MipState)structure.state;
			reason = (DaqMipResult.MipReason)structure.reason;
			mipAmplitudeFound = structure.mipAmplitudeFound;
			// The native value is a fraction and is stored as a percentage, for example 0.42
			// becomes 42.
			mipAmplitudePercent = structure.mipAmpPercent * 100.0f;
			mipVolts = DaqBase.ConvertScaledAmplifierOutToVoltage(structure.mipAmp);
			uncorrectedMipVolts = DaqBase.ConvertScaledAmplifierOutToVoltage(structure.uncorrectedMipVolts);
			mipWidth = DaqBase.ConvertTicksToMicroSeconds(structure.mipWidth);
			nullSpacingMhz = structure.nullSpacingMhz;

			// The three arrays are always allocated with length 2 here. The loop below reads
			// indices 0 and 1 of the native arrays, which the marshaller sizes to exactly two.
			nullsMhz = new float[2];
			validNullRangeMhz = new float[2];
			validNullPeakRangeMhz = new float[2];

			// A lower limit of 0 means a reading of 0 or below becomes NaN. For example, 0.0
			// becomes NaN and 12.5 stays 12.5.
			nullPeakMhz = GetValueOrNan(structure.nullPeakMhz, 0.0f);
			for (int i = 0; i < validNullRangeMhz.Length; i++)
			{
				nullsMhz[i] = GetValueOrNan(structure.nullsMhz[i], 0.0f);
				validNullRangeMhz[i] = GetValueOrNan(structure.validNullRangeMhz[i], 0.0f);
				validNullPeakRangeMhz[i] = GetValueOrNan(structure.validNullPeakRangeMhz[i], 0.0f);
			}
			// The native coefficients are Single and are widened to double. The R² value's native
			// range is noted on the struct field.
			coefficientA = structure.coefficientA;
			coefficientAR2Value = structure.coefficientAR2Value;
			numMipAttempts = structure.numMipAttempts;
			numMipHoldoffCycles = structure.numMipHoldoffCycles;
			ejectCount = structure.ejectCount;
			ejectVolts = DaqBase.ConvertScaledAmplifierOutToVoltage(structure.ejectAmp);
			ejectThresholdVolts = DaqBase.ConvertScaledAmplifierOutToVoltage(structure.ejectThresholdAmp);
			numEjectionThresholdAttempts = structure.numEjectionThresholdAttempts;
			coefficientB = structure.coefficientB;
			numOscilations = structure.numOscilations;
			numRepRateAdjustments = structure.numRepRateAdjustments;
			finalRepRate = structure.finalRepRate;
			usedMoundHeight = structure.usedMoundHeight;
			// The decapeak count is cast from UInt32 to int before it is converted to
			// microseconds.
			moundHeightUs = DaqBase.ConvertDecaPeakToMicroseconds((int)structure.moundHeight);
			overPowerFrequencyPower1 = structure.overPowerFrequencyPower[0];
			overPowerFrequencyPower2 = structure.overPowerFrequencyPower[1];
			// Only the minimum offset is tested against the bound. When it is 20470 or more, both
			// min and max become NaN, whatever value max holds.
			if (structure.minPrePingSrToFOffset < 20470u)
			{
				minPrePingSrToFOffset = DaqBase.ConvertDecaPeakToMicroseconds((int)structure.minPrePingSrToFOffset);
				maxPrePingSrToFOffset = DaqBase.ConvertDecaPeakToMicroseconds((int)structure.maxPrePingSrToFOffset);
			}
			else
			{
				minPrePingSrToFOffset = Double.NaN;
				maxPrePingSrToFOffset = Double.NaN;
			}
			totalPower = new DaqPowerResult(structure.totalPower);
			ejectPower = new DaqPowerResult(structure.ejectPower);
		}

		/// <summary>
		/// Returns NaN for any value at or below lowerLimit and returns the value otherwise. A NaN
		/// input compares false, so it comes back as NaN too.
		/// </summary>
		private float GetValueOrNan(float value, float lowerLimit)
		{
			return value <= lowerLimit ? Single.NaN : value;
		}

		/// <summary>
		/// Marshalling reads this struct by position with 2-byte packing, so the order and types of
		/// its fields must match the native record exactly. Adding, removing or reordering fields
		/// shifts every later value. The bool fields use the default struct marshalling, a 4-byte
		/// BOOL. Fields such as unusedValue and baselineSrToF keep their slots in the layout but
		/// are not copied by the constructor.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		[Browsable(false)]
		public struct MipStatus
		{
			public UInt32 state;
			public UInt32 reason;
			public bool mipAmplitudeFound;
			public Single mipAmpPercent;
			public uint mipAmp;
			public uint uncorrectedMipVolts;
			public uint mipWidth;
			public Single nullSpacingMhz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public Single[] nullsMhz;
			public Single nullPeakMhz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public Single[] validNullRangeMhz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public Single[] validNullPeakRangeMhz;
			public Single coefficientA;
			public Single unusedValue;
			public Single coefficientAR2Value;  // [-1.0,+1.0f)
			public UInt32 numMipAttempts;
			public UInt32 numMipHoldoffCycles;
			public UInt32 ejectCount;
			public UInt32 ejectAmp; //	scaled 7.24 fixed point.
			public UInt32 ejectThresholdAmp; // scaled 7.24 fixed point.
			public UInt32 numEjectionThresholdAttempts;
			public Single coefficientB;
			public UInt32 numOscilations;
			public UInt32 numRepRateAdjustments;
			public Single finalRepRate;
			public bool usedMoundHeight;
			public UInt32 baselineSrToF;    // time in Decapeaks
			public UInt32 moundHeight;       // time in Decapeaks
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public Single[] overPowerFrequencyPower; // Power ratio.
			public UInt32 minPrePingSrToFOffset;//!< The minimum offset from s/r-to-frequency of the analysis window.
			public UInt32 maxPrePingSrToFOffset;//!< The maximum offset from s/r-to-frequency of the analysis window.
			public DaqPowerResult.sPowereResults totalPower;
			public DaqPowerResult.sPowereResults ejectPower;
		}
	}
}
