/*
 * Turns a raw MIP report, sMipResults, whose overPowerFrequencyPower array is marshaled by value
 * as two floats, into a serializable DaqMipResult of enum codes, converted amplitudes and
 * microsecond times. The converting constructor casts the four code fields to the enums, runs tick
 * counts through DaqBase.ConvertTicksToMicroSeconds, amplitudes through the DaqBase voltage
 * converters and peak positions through DaqBase.ConvertDecaPeakToMicroseconds, and adds startTime
 * to positions but not to widths or heights. A position that is zero in the raw report is left at
 * zero instead of being offset. The parameterless constructor gives zeros, a null MipStatus and
 * NaN for the coefficient and over-power fields.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Mirovex.Core.Daq.Attributes;

#endregion

namespace Mirovex.Core.Daq.ResultData
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(SerializableExpandableObjectConverter))]
	public class DaqMipResult
	{
		[Browsable(false)]
		public struct sMipResults
		{
			/// <summary>
			/// Raw code cast unchecked to MipType; a value with no named member is kept as a bare
			/// number rather than rejected.
			/// </summary>
			public uint type;
			public uint state;
			public uint action;
			public uint reason;

			/// <summary>
			/// Fraction that the converting constructor multiplies by 100, so 0.25 here becomes 25
			/// in percentAmplitude.
			/// </summary>
			public float percentAmplitude;
			/// <summary>
			/// Converted with ConvertScaledAmplifierOutToVoltage, unlike the peak and reference
			/// amplitudes below, which go through ConvertScaledAmplitudeInToVoltage.
			/// </summary>
			public uint amplitude;

			// Measurement bounds

			public uint width;
			/// <summary>
			/// Tick count; this and endOfMound are converted and offset by startTime only when at
			/// least one of them is nonzero, so a zero start next to a nonzero end still becomes
			/// ConvertTicksToMicroSeconds(0) + startTime.
			/// </summary>
			public uint startOfMound;
			public uint endOfMound;

			// Measurement Window

			public uint startOfWindow;
			/// <summary>
			/// Same pairing rule as the mound bounds, and likewise for the unsmoothed and smooth
			/// mound bounds: both ends stay at zero only when both raw values are zero.
			/// </summary>
			public uint endOfWindow;

			// Measurement Mound

			public uint unsmoothedWidth;
			public uint startOfUnsmoothedMound;
			public uint endOfUnsmoothedMound;

			// Measurement Mound Smoothed

			public uint smoothWidth;
			public uint startOfSmoothMound;
			public uint endOfSmoothMound;

			// Window adjusted for smoothing
			public uint unadjustedStartOfWindow;
			/// <summary>
			/// Unlike the bound pairs, adjustedWindowStart and unadjustedStartOfWindow are each
			/// tested on their own: a raw zero stays zero, anything else becomes microseconds plus
			/// startTime.
			/// </summary>
			public uint adjustedWindowStart;
			public uint adjustedWindowMoundWidth;

			// Irregular peak within the window.

			public int peakValue;
			/// <summary>
			/// Read only when peakValue converts to a nonzero amplitude; cast to int before
			/// ConvertDecaPeakToMicroseconds and offset by startTime, otherwise peakLocation stays
			/// zero.
			/// </summary>
			public uint peakLocation;

			/// <summary>
			/// Its location field is signed, so it reaches ConvertDecaPeakToMicroseconds without
			/// the cast that peakLocation gets; it is read only when this value converts to
			/// nonzero.
			/// </summary>
			public int maxUnwindowedPeakValue;
			public int maxUnwindowedPeakLocation;

			public int leftHandReferenceAmplitude;
			/// <summary>
			/// Both reference amplitudes are converted without any zero test, so a raw zero becomes
			/// whatever the converter returns for zero.
			/// </summary>
			public int rightHandReferenceAmplitude;
			public int smoothPeakValue;
			/// <summary>
			/// Handled like peakLocation: used only when smoothPeakValue converts to nonzero.
			/// </summary>
			public uint smoothPeakLocation;

			// The nominal ET peak to peak spacing in MHz

			public float nullSpacingMhz;

			// The calculated coefficient A values used for the pulse and the time index of the sr to see what the unpowered baseline was. 

			public float pairwiseCoefficientA;
			/// <summary>
			/// Copied unchanged and widened to double; the parameterless constructor uses NaN here,
			/// but the converting constructor always overwrites it with the raw value.
			/// </summary>
			public float coefficientA;
			/// <summary>
			/// Zero means not present and leaves baselineSrToFUs at zero; otherwise it goes through
			/// ConvertDecaPeakToMicroseconds plus startTime.
			/// </summary>
			public uint baselineSrToF;
			/// <summary>
			/// Also passed through ConvertDecaPeakToMicroseconds, but as a height with no startTime
			/// offset and no zero test.
			/// </summary>
			public uint moundHeight;
			public float signalStrength;


			/// <summary>
			/// The converting constructor reads indexes 0 and 1; a managed instance built with a
			/// null or shorter array makes it throw.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public float[] overPowerFrequencyPower;

			public float coefficientAR2Value;
		}


		/// <summary>
		/// EjectionCountAdvance shares value 3 with ThresholdMeasurement, so a raw 3 matches both
		/// names and its text form may show either.
		/// </summary>
		[DataContract]
		public enum MipType : int
		{
			[EnumMember] None = 0x00,
			[EnumMember] PrePing = 0x01,
			[EnumMember] MipMeasurement = 0x02,
			[EnumMember] ThresholdMeasurement = 0x03,
			[EnumMember] WidthReport = 0x04,
			[EnumMember] Frequency = 0x05,
			[EnumMember] MoundHeightBaseline = 0x06,
			[EnumMember] MoundHeightMeasurment = 0x07,
			[EnumMember] EjectionCountAdvance = ThresholdMeasurement
		}

		/// <summary>
		/// Completed is an alias of EjectingComplete (6); both carry EnumMember.
		/// </summary>
		[DataContract]
		public enum MipState : int
		{
			[EnumMember] None = 0x00,
			[EnumMember] FindingMIP = 0x01,
			[EnumMember] FoundMIP = 0x02,
			[EnumMember] FindMIPFailed = 0x03,
			[EnumMember] Ejecting = 0x04,
			[EnumMember] RevaluatingMIP = 0x05,
			[EnumMember] EjectingComplete = 0x06,
			[EnumMember] EjectingFailed = 0x07,
			[EnumMember] FindingThreshold = 0x08,
			[EnumMember] FoundThreshold = 0x09,
			[EnumMember] FindThresholdFailed = 0x0A,
			[EnumMember] Measure = 0x0B,
			[EnumMember] Completed = EjectingComplete

		}

		[DataContract]
		public enum MipAction : int
		{
			[EnumMember] None = 0x00,
			[EnumMember] EstablishedBaseline = 0x01,
			[EnumMember] AdjustAmplitude = 0x02,
			[EnumMember] MIPComplete = 0x03,
			[EnumMember] MIPFailed = 0x04,
			[EnumMember] EjectThresholdComplete = 0x05,
			[EnumMember] EjectThresholdSweepFailed = 0x06,
			[EnumMember] ChangeRepRate = 0x07
		}

		[DataContract]
		public enum MipReason : int
		{
			[EnumMember] NotApplicable = 0x00,
			/// <summary>
			/// Alias for value 0 without EnumMember, so it is left out of the data contract, which
			/// names value 0 only as NotApplicable; MoundToLarge and MoundToSmall below are handled
			/// the same way.
			/// </summary>
			NotAplicable = 0x00,		// Deprecated spelling
			[EnumMember] NoPeak = 0x01,
			[EnumMember] NoBaseline = 0x02,
			[EnumMember] WidthNotFound = 0x03,
			[EnumMember] InvalidWindow = 0x04,
			[EnumMember] Stable = 0x05,
			[EnumMember] Oscillating = 0x06,
			[EnumMember] CoolingOff = 0x07,
			[EnumMember] WidthExceeded = 0x08,
			[EnumMember] InvalidCoefficientA = 0x09,
			[EnumMember] InsufficientCoefficientAs = 0x0A,
			[EnumMember] MoundTooLarge = 0x0B,
			MoundToLarge = 0x0B,		// Deprecated spelling
			[EnumMember] MoundTooSmall = 0x0C,
			MoundToSmall = 0x0C,		// Deprecated spelling
			[EnumMember] MaxAttemptsExceeded = 0x0D,
			[EnumMember] EjectComplete = 0x0E,
			[EnumMember] MaxETWidthTooSmall = 0x0F,
			[EnumMember] ETWidthTooLarge = 0x10,
			[EnumMember] ETSrAmpTooSmall = 0x11,
			[EnumMember] NullSpaceTooHigh = 0x12,
			[EnumMember] NullSpacingInvalid = 0x13,
			[EnumMember] MaxETSignalTooSmall = 0x14,
			[EnumMember] ETSignalTooLarge = 0x15,
			[EnumMember] MaxAmplitudeExceeded = 0x16,
			[EnumMember] Overpowered = 0x17,
			[EnumMember] InvalidCoefficientAR2 = 0x18
		}

		#region Data members.

		[DataMember]
		public MipType type { get; set; }

		[DataMember]
		public MipState state { get; set; }

		[DataMember]
		public MipAction action { get; set; }

		[DataMember]
		public MipReason reason { get; set; }

		[DataMember]
		public float percentAmplitude { get; set; }

		[DataMember]
		public float amplitude { get; set; }

		[DataMember]
		public float width { get; set; }

		[DataMember]
		public float startOfMound { get; set; }

		[DataMember]
		public float endOfMound { get; set; }

		[DataMember]
		public float startOfWindow { get; set; }

		[DataMember]
		public float endOfWindow { get; set; }

		[DataMember]
		public float unsmoothedWidth { get; set; }

		[DataMember]
		public float startOfUnsmoothedMound { get; set; }

		[DataMember]
		public float endOfUnsmoothedMound { get; set; }

		[DataMember]
		public float smoothWidth { get; set; }

		[DataMember]
		public float startOfSmoothMound { get; set; }

		[DataMember]
		public float endOfSmoothMound { get; set; }

		[DataMember]
		public float unadjustedStartOfWindow { get; set; }

		[DataMember]
		public float adjustedWindowMoundWidth { get; set; }

		[DataMember]
		public float adjustedWindowStart { get; set; }

		[DataMember]
		public float peakValue { get; set; }

		[DataMember]
		public double peakLocation { get; set; }

		[DataMember]
		public float maxUnwindowedPeakValue { get; set; }

		[DataMember]
		public double maxUnwindowedPeakLocation { get; set; }

		/// <summary>
		/// Both constructors leave it null; a caller has to assign it.
		/// </summary>
		[DataMember] 
		public DaqMipStatus MipStatus { get; set; }

		[DataMember]
		public float leftHandReferenceAmplitude { get; set; }

		[DataMember]
		public float rightHandReferenceAmplitude { get; set; }

		/// <summary>
		/// Neither constructor takes it from the raw report; it is zero until assigned.
		/// </summary>
		[DataMember]
		public float WindowOffsetUs { get; set; }

		[DataMember]
		public float smoothPeakValue { get; set; }

		[DataMember]
		public double smoothPeakLocation { get; set; }

		[DataMember]
		public float nullSpacingMhz { get; set; }

		[DataMember]
		public double coefficientA { get; set; }

		[DataMember]
		public double pairwiseCoefficientA { get; set; }

		[DataMember]
		public double coefficientAR2Value { get; set; }

		[DataMember]
		public double baselineSrToFUs { get; set; }

		[DataMember]
		public double moundHeightUs { get; set; }

		[DataMember]
		public float signalStrength { get; set; }
		
		/// <summary>
		/// Together with overPowerFrequencyPower2, holds the two entries of the raw
		/// overPowerFrequencyPower array; NaN from the parameterless constructor.
		/// </summary>
		[DataMember]
		public float overPowerFrequencyPower1 { get; set; }
		
		[DataMember]
		public float overPowerFrequencyPower2 { get; set; }

		#endregion

		#region Constructors.

		/// <summary>
		/// Starts the coefficient and over-power fields at NaN and every other numeric field at
		/// zero; the converting constructor does not chain to this one.
		/// </summary>
		public DaqMipResult()
		{
			type = MipType.None;
			state = MipState.None;
			action = MipAction.None;
			reason = MipReason.NotApplicable;
			percentAmplitude = 0;
			amplitude = 0;
			width = 0;
			startOfMound = 0;
			endOfMound = 0;
			startOfWindow = 0;
			endOfWindow = 0;
			unsmoothedWidth = 0;
			startOfUnsmoothedMound = 0;
			endOfUnsmoothedMound = 0;
			smoothWidth = 0;
			startOfSmoothMound = 0;
			endOfSmoothMound = 0;
			unadjustedStartOfWindow = 0;
			adjustedWindowMoundWidth = 0;
			adjustedWindowStart = 0;
			peakValue = 0;
			peakLocation = 0;
			maxUnwindowedPeakValue = 0;
			maxUnwindowedPeakLocation = 0;
			MipStatus = null;
			WindowOffsetUs = 0F;
			leftHandReferenceAmplitude = 0F;
			rightHandReferenceAmplitude = 0F;
			smoothPeakValue = 0F;
			smoothPeakLocation = 0F;
			nullSpacingMhz = 0F;
			coefficientA = double.NaN;
			pairwiseCoefficientA = double.NaN;
			coefficientAR2Value = double.NaN;
			baselineSrToFUs = 0;
			moundHeightUs = 0;
			signalStrength = 0;
			overPowerFrequencyPower1 = float.NaN;
			overPowerFrequencyPower2 = float.NaN;
		}

		/// <summary>
		/// startTime is added to each absolute position, so those come out as startTime plus the
		/// converted offset; fields skipped because of zero tests, plus MipStatus and
		/// WindowOffsetUs, keep the type's defaults of zero and null.
		/// </summary>
		public DaqMipResult(float startTime, sMipResults structure)
		{
			type = (MipType)structure.type;
			state = (MipState)structure.state;
			action = (MipAction)structure.action;
			reason = (MipReason)structure.reason;
			percentAmplitude = structure.percentAmplitude * 100;

			amplitude = DaqBase.ConvertScaledAmplifierOutToVoltage(structure.amplitude);
			width = DaqBase.ConvertTicksToMicroSeconds(structure.width);

			if (structure.startOfMound != 0 || structure.endOfMound != 0)
			{
				startOfMound = DaqBase.ConvertTicksToMicroSeconds(structure.startOfMound) + startTime;
				endOfMound = DaqBase.ConvertTicksToMicroSeconds(structure.endOfMound) + startTime;
			}

			if (structure.startOfWindow != 0 || structure.endOfWindow != 0)
			{
				startOfWindow = DaqBase.ConvertTicksToMicroSeconds(structure.startOfWindow) + startTime;
				endOfWindow = DaqBase.ConvertTicksToMicroSeconds(structure.endOfWindow) + startTime;
			}

			unsmoothedWidth = DaqBase.ConvertTicksToMicroSeconds(structure.unsmoothedWidth);

			if (structure.startOfUnsmoothedMound != 0 || structure.endOfUnsmoothedMound != 0)
			{
				startOfUnsmoothedMound = DaqBase.ConvertTicksToMicroSeconds(structure.startOfUnsmoothedMound) + startTime;
				endOfUnsmoothedMound = DaqBase.ConvertTicksToMicroSeconds(structure.endOfUnsmoothedMound) + startTime;
			}

			smoothWidth = DaqBase.ConvertTicksToMicroSeconds(structure.smoothWidth);

			if (structure.startOfSmoothMound != 0 || structure.endOfSmoothMound != 0)
			{
				startOfSmoothMound = DaqBase.ConvertTicksToMicroSeconds(structure.startOfSmoothMound) + startTime;
				endOfSmoothMound = DaqBase.ConvertTicksToMicroSeconds(structure.endOfSmoothMound) + startTime;
			}


			if(structure.unadjustedStartOfWindow != 0)
				unadjustedStartOfWindow = DaqBase.ConvertTicksToMicroSeconds(structure.unadjustedStartOfWindow) + startTime;;

			adjustedWindowMoundWidth = DaqBase.ConvertTicksToMicroSeconds(structure.adjustedWindowMoundWidth);

			if(structure.adjustedWindowStart != 0)
				adjustedWindowStart = DaqBase.ConvertTicksToMicroSeconds(structure.adjustedWindowStart) + startTime;;

			peakValue = DaqBase.ConvertScaledAmplitudeInToVoltage(structure.peakValue);
			// A peak whose converted value is exactly zero keeps peakLocation at zero even if the
			// raw location is set.
			if (peakValue != 0)
				peakLocation = DaqBase.ConvertDecaPeakToMicroseconds((int)structure.peakLocation) + startTime;

			maxUnwindowedPeakValue = DaqBase.ConvertScaledAmplitudeInToVoltage(structure.maxUnwindowedPeakValue);
			if (maxUnwindowedPeakValue != 0)
				maxUnwindowedPeakLocation = DaqBase.ConvertDecaPeakToMicroseconds(structure.maxUnwindowedPeakLocation) + startTime;

			leftHandReferenceAmplitude = DaqBase.ConvertScaledAmplitudeInToVoltage(structure.leftHandReferenceAmplitude);
			rightHandReferenceAmplitude = DaqBase.ConvertScaledAmplitudeInToVoltage(structure.rightHandReferenceAmplitude);

			smoothPeakValue = DaqBase.ConvertScaledAmplitudeInToVoltage(structure.smoothPeakValue);
			if (smoothPeakValue != 0)
				smoothPeakLocation = DaqBase.ConvertDecaPeakToMicroseconds((int)structure.smoothPeakLocation) + startTime;

			nullSpacingMhz = structure.nullSpacingMhz;
			coefficientA = structure.coefficientA;
			pairwiseCoefficientA = structure.pairwiseCoefficientA;
			coefficientAR2Value = structure.coefficientAR2Value;

			if (structure.baselineSrToF != 0)
				baselineSrToFUs = DaqBase.ConvertDecaPeakToMicroseconds((int)structure.baselineSrToF) + startTime;

			moundHeightUs = DaqBase.ConvertDecaPeakToMicroseconds((int)structure.moundHeight);
			signalStrength = structure.signalStrength;
			overPowerFrequencyPower1 = structure.overPowerFrequencyPower[0];
			overPowerFrequencyPower2 = structure.overPowerFrequencyPower[1];
		}

		#endregion
	}
}
