/*
 * Holds one detected peak from an acquired signal: its kind, time of flight in microseconds and in
 * samples, amplitude, its index in the source peak list, and saturation and ghost flags, all as
 * data-contract members. The value constructors copy the numbers they are given. The raw-array
 * constructor reads one position from parallel peak and value arrays and converts the sample
 * position to microseconds through DaqBase.
 */
using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Daq.Feature
{
	/// <summary>
    /// Peak based Feature
    /// </summary>
	[Serializable]
	[System.Runtime.Serialization.DataContract]
	public class Feature
	{
	  public const int MaxNonClippedVPP = 2047;
	  /// <summary>
	  /// The value constructors chain here through this(), so any field they do not assign keeps
	  /// these starting values; OriginalIndex is left at 0.
	  /// </summary>
	  public Feature()
	  {
	  	FeatureType = FeatureEnum.None;
	  	ToF = 0;
	  	VPP = 0;
	  	ToFInSamples = 0;
	  	IsSaturated = false;
	  	IsGhost = false;
	  }

	  public Feature(FeatureEnum featureType, double tof, double amplitude, bool isSaturated = false) : this()
	  {
		FeatureType = featureType;
		ToF = tof;
		VPP = amplitude;
		IsSaturated = isSaturated;
	  }

	  public Feature(FeatureEnum featureType, double tof, double amplitude, int originalIndex, bool[] peakIsSaturated = null) : this()
	  {
		FeatureType = featureType;
		ToF = tof;
		VPP = amplitude;
		OriginalIndex = originalIndex;
		// Saturation is looked up at originalIndex, and a null array or an index at or past its
		// end leaves the flag false instead of throwing.
		IsSaturated = peakIsSaturated != null && originalIndex < peakIsSaturated.Length && peakIsSaturated[originalIndex];
	  }

	  public Feature(FeatureEnum featureType, double tof, double amplitude, int originalIndex, double toFInSamples, bool[] peakIsSaturated = null) : this()
	  {
		FeatureType = featureType;
		ToF = tof;
		VPP = amplitude;
		OriginalIndex = originalIndex;
		ToFInSamples = toFInSamples;
		IsSaturated = peakIsSaturated != null && originalIndex < peakIsSaturated.Length && peakIsSaturated[originalIndex];
	  }

	  /// <summary>
	  /// This constructor does not chain to the default one, so IsGhost keeps the bool default
	  /// false. With originalBaseIndex 100 and index 3, OriginalIndex becomes 103 while all three
	  /// arrays are read at position 3.
	  /// </summary>
	  public Feature(int originalBaseIndex, FeatureEnum featureType, int index, int[] rawPeaks, short[] rawValues, bool[] peakIsSaturated)
	  {
		FeatureType = featureType;
		ToF = DaqBase.ConvertDecaPeakToMicroseconds(rawPeaks[index]);
		VPP = rawValues[index];
		OriginalIndex = originalBaseIndex + index;
		ToFInSamples = rawPeaks[index];
		// The bounds check and the read both use index, the same position used for rawPeaks and
		// rawValues.
		IsSaturated = peakIsSaturated != null && index < peakIsSaturated.Length && peakIsSaturated[index];
	  }

	  [DataMember]
	  public int OriginalIndex { get; set; }
	  [DataMember]
	  public FeatureEnum FeatureType { get; set; }
	  [DataMember]
	  public double ToF { get; set; }
	  [DataMember]
	  public double VPP { get; set; }
	  [DataMember]
	  public double ToFInSamples { get; set; }
	  [DataMember]
	  public bool IsSaturated { get; set; }
	  [DataMember]
	  public bool IsGhost { get; set; }
	}
}
