using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace Mirovex.Core.Daq.ResultData
{
	/// <summary>
	/// Wrapper around RTOS type sPowereResults.
	/// Contains sum of squared volts and number of 
	/// samples used for a power calculation.  Includes
	/// convenience/calculated values.
	/// </summary>
	[Serializable]
	[DataContract]
	public class DaqPowerResult
	{
		[DataMember]
		public double MeasurementLengthUs;


		[DataMember]
		public double SumOfSquaredVoltsInCounts { get; set; }
		
		
		/// <summary>
		/// Default constructor (actually does nothing)
		/// </summary>
		public DaqPowerResult()
		{
		}

		/// <summary>
		/// Conversion constructor that takes an RTOS structure
		/// and constructs an instance of the corresponding
		/// C# wrapper with convenience properties.
		/// </summary>
		/// <param name="results">The RTOS structure from which to construct the C# class</param>
		public DaqPowerResult(sPowereResults results)
		{
			// The sum is kept in the raw firmware counts; only the sample count is converted to
			// time.
			this.SumOfSquaredVoltsInCounts = results.sumOfSquaredVolts;
			// numSamples is passed through the tick conversion, so the length in microseconds
			// assumes one sample per tick.
			MeasurementLengthUs = DaqBase.ConvertTicksToMicroSeconds(results.numSamples);
		}

		public override string ToString()
		{
			return string.Format("{0} sqv over {1} us", SumOfSquaredVoltsInCounts, MeasurementLengthUs);
		}

		/// <summary>
		/// Layout with Pack = 2 must match the firmware struct, since it is embedded in MipStatus
		/// and marshalled with it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		[Browsable(false)]
		public struct sPowereResults
		{
			public double sumOfSquaredVolts;
			public uint numSamples;
		}
	}
}
