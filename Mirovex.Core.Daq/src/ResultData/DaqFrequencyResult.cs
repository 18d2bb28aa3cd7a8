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
	public class DaqFrequencyResult
	{
		/// <summary>
		/// The fixed sizes below must match the array lengths the device fills, or marshalling the
		/// structure misreads every later field.
		/// </summary>
		public const int NUM_SPECTURM_DATA_POINTS = 64;
		public const int MAX_FREQUENCY_NULLS = 4;
		public const int MAX_RTOS_NULLS = 8;

		/// <summary>
		/// Raw device layout; field order and the SizeConst values define the marshalled bytes, so
		/// fields must not be reordered or resized.
		/// </summary>
		[Browsable(false)]
		public struct sFrequencyResults
		{
			public uint type;
			public uint startTime;
			public uint length;  // this is the length of the report, not the length of the full frequency scan

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_FREQUENCY_NULLS)]
			public ushort[] nulls;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_FREQUENCY_NULLS)]
			public ushort[] unqualifiedNulls;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_RTOS_NULLS)]
			public ushort[] rtosNulls;
			public float startingFrequencyMhz;
			public float endingFrequencyMhz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_SPECTURM_DATA_POINTS)]
			public ushort[] data;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public byte[] overPowerStart;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public byte[] overPowerEnd;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			public float[] overPowerFrequencyPower;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public ushort[] peakLocations;
		}


		[DataContract]
		public enum FrequencyType : int
		{
			[EnumMember] None = 0x00,
			[EnumMember] NullSpacing = 0x01,
			[EnumMember] OverPowerDetection = 0x02,
			[EnumMember] Report = 0x03 
		}

        #region Datamembers

        [DataMember]
        public float[] peakLocations;

        #endregion

        #region Data members.

		[DataMember]
		public FrequencyType type { get; set; }

		[DataMember]
		public float startTimeUs { get; set; }  // not the start time of the report, this is the start time for a null spacing frequency scan

		[DataMember]
		public float lengthUs { get; set; }  // not the length of the report, this is the length of the null spacing frequency scan

		[DataMember]
		public float[] nulls { get; set; }

		[DataMember]
		public float[] unqualifiedNulls { get; set; }

		[DataMember]
		public float[] rtosNulls { get; set; }

		[DataMember]
		public float startingFrequencyMhz { get; set; }  // if this is a null spacing frequency scan, this is the start frequency, otherwise it's the same as the starting frequency of the report

		[DataMember]
		public float endingFrequencyMhz { get; set; }  // if this is a null spacing frequency scan, this is the end frequency, otherwise it's the same as ending frequency of the report
		
		[DataMember]
		public DaqMipFrequencyRange[] overPowerFrequencyRanges { get; set; }

		[DataMember]
		public float[] overPowerFrequencyPower { get; set; }

		[DataMember]
		public UInt16[] data { get; set; } // always the same as the frequency report

		#endregion

		#region Constructors.

		public DaqFrequencyResult()
		{
			type = FrequencyType.None;
			startTimeUs = 0;
			lengthUs = 0;
			startingFrequencyMhz = 0;
			endingFrequencyMhz = 0;

			data = new UInt16[NUM_SPECTURM_DATA_POINTS];
			nulls = new float[0];
			unqualifiedNulls = new float[0];
			rtosNulls = new float[0];
			overPowerFrequencyRanges = new DaqMipFrequencyRange[2] { new DaqMipFrequencyRange(float.NaN, float.NaN), new DaqMipFrequencyRange(float.NaN, float.NaN) };
			overPowerFrequencyPower = new float[2] { float.NaN, float.NaN };
            peakLocations = new float[0];
		}

		/// <summary>
		/// Reads entries until the first zero, which ends the list, and divides by 10. Example:
		/// 125, 310, 0 gives 12.5 and 31.0. A leading zero yields an empty array; the input must
		/// hold at least maxNulls entries or no zero within them.
		/// </summary>
		private float[] GetNullsOrPeaks(ushort[] structureNulls, int maxNulls)
		{
			int i = 0;
			float[] nulls = new float[0];

			for (i = 0; i < maxNulls; ++i)
			{
				if (structureNulls[i] == 0)
					break;
			}

			if (i != 0)
			{
				nulls = new float[i];
				for (int j = 0; j < i; ++j)
					nulls[j] = ((float)structureNulls[j]) / 10;
			}

			return nulls;
		}

		/// <summary>
		/// overPowerStart and overPowerEnd are bin indices; they are turned into MHz only after the
		/// start and end frequencies are set above, since FrequencyIndexMhz reads those properties.
		/// </summary>
		public DaqFrequencyResult(sFrequencyResults structure)
		{
			type = (FrequencyType)structure.type;
			startTimeUs = DaqBase.ConvertTicksToMicroSeconds(structure.startTime);
			lengthUs = DaqBase.ConvertTicksToMicroSeconds(structure.length);
			startingFrequencyMhz = structure.startingFrequencyMhz;
			endingFrequencyMhz = structure.endingFrequencyMhz;
			data = structure.data;
			nulls = GetNullsOrPeaks(structure.nulls, MAX_FREQUENCY_NULLS);
			unqualifiedNulls = GetNullsOrPeaks(structure.unqualifiedNulls, MAX_FREQUENCY_NULLS);
			rtosNulls = GetNullsOrPeaks(structure.rtosNulls, MAX_RTOS_NULLS);
			overPowerFrequencyRanges = new DaqMipFrequencyRange[2];

			for(int j = 0; j < 2; j++)
				overPowerFrequencyRanges[j] = new DaqMipFrequencyRange(FrequencyIndexMhz(structure.overPowerStart[j]), FrequencyIndexMhz(structure.overPowerEnd[j]));

			overPowerFrequencyPower = structure.overPowerFrequencyPower;

            // Peaks use the same zero-terminated, tenths encoding as nulls.
            peakLocations = GetNullsOrPeaks(structure.peakLocations, MAX_RTOS_NULLS);

        }
		#endregion 

		#region Public methods

		/// <summary>
		/// The 64 bins span start to end inclusive, so there are 63 steps. Example: 10 to 73 MHz
		/// gives 1 MHz per bin, and bin 5 is 15 MHz.
		/// </summary>
		public float FrequencyIndexMhz(float frequencyIndex)
		{
			// Calculate space in Mhz per bin.   64 bins in specturm

			float mhzPerBin = (endingFrequencyMhz - startingFrequencyMhz) / 63F;

			// Calculate the frequency this bin is at.

			return startingFrequencyMhz + (frequencyIndex * mhzPerBin);
		}

		/// <summary>
		/// Walks the unqualified nulls in order and keeps those separated by a peak high enough on
		/// both sides. The null values are truncated to bin indices, so they must lie below
		/// NUM_SPECTURM_DATA_POINTS. Returns an empty array when there are no unqualified nulls or
		/// none qualify.
		/// </summary>
		public float[] QualifyNulls(bool useLocalMaxForDelta, float minPeakToValleyFactor)
		{
			//  A peak after a qualifying null has to rise above the null on both sides by more than the given fraction of either the local peak or the highest data point in the spectrum
			float floorValue;
			ushort minDelta;
			ushort peakValue;
			ushort valleyValue;
			int i;
			int nextNullPoint;
			int nextProspectiveNull;
			int candidateSeeds = 0;
			int nextPeakFrequency;
			// At most 8 seeds fit; more qualifying nulls would overflow this buffer.
			float[] seeds = new float[8];
			float maxDataValue = 0;

			if (unqualifiedNulls.Length != 0)
			{
				// Find the max data point( we need this to calculate the min floor depth and min peak height ).

				for (i = 0; i < NUM_SPECTURM_DATA_POINTS; i++)
				{
					if (maxDataValue < data[i])
						maxDataValue = data[i];
				}

				for (candidateSeeds = 0, nextProspectiveNull = 1, peakValue = 0, nextNullPoint = 0, valleyValue = (ushort)unqualifiedNulls[0], seeds = new float[8], i = valleyValue; i < NUM_SPECTURM_DATA_POINTS && nextProspectiveNull < unqualifiedNulls.Length; )
				{
					for (nextPeakFrequency = (ushort)unqualifiedNulls[nextProspectiveNull]; i < nextPeakFrequency; i++)
					{
						if (peakValue < data[i])
							peakValue = data[i];
					}

					// The factor scales either the local peak or the spectrum maximum; the product
					// is truncated to a whole data unit.
					minDelta = (ushort)((useLocalMaxForDelta ? peakValue : maxDataValue) * minPeakToValleyFactor);

					if (peakValue > data[valleyValue] && peakValue - data[valleyValue] > minDelta && peakValue > data[nextPeakFrequency] && peakValue - data[nextPeakFrequency] > minDelta)
					{
						// The first qualifying peak also records the null before it, so the result
						// starts with the left valley.
						if (candidateSeeds == 0)
							seeds[candidateSeeds++] = unqualifiedNulls[nextNullPoint];

						// we have to record every peak here due to how SR automatically sends out MIP, Pulse, MIP, Pulse, etc. regardless if the eject frequencies are correct
						seeds[candidateSeeds++] = unqualifiedNulls[nextProspectiveNull];

						valleyValue = (ushort)nextPeakFrequency;
						nextNullPoint = nextProspectiveNull;
						peakValue = 0;
					}
					else if (candidateSeeds == 0)
					{
						// Until a first peak qualifies, the left valley slides to whichever null
						// is deeper.
						if (data[valleyValue] > data[nextPeakFrequency])
						{
							valleyValue = (ushort)nextPeakFrequency;
							nextNullPoint = nextProspectiveNull;
							peakValue = 0;
						}
					}

					nextProspectiveNull++;
				}
			}

			float[] qualifiedNulls = new float[candidateSeeds];

			for (i = 0; i < candidateSeeds; ++i)
			{
				qualifiedNulls[i] = seeds[i];
			}

			return qualifiedNulls;
		}
		#endregion
	}
}
