/*
 * Carries a result as flat float arrays, Image and DNNInputs, together with the NumPings,
 * FrequencyLength and NumChannels counts that describe them, all marked as data-contract members.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Mirovex.Core.Daq;
using Mirovex.Core.Daq.Attributes;

#endregion

namespace Mirovex.Core.Daq.ResultData
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(SerializableExpandableObjectConverter))]
	public class DaqDpaResult
	{
		#region Data members.
		[DataMember]
		public int NumPings { get; set; }

		[DataMember]
		public int FrequencyLength { get; set; }

		[DataMember]
		public int NumChannels { get; set; }

		[DataMember]
		public float[] Image { get; set; }

		[DataMember]
		public float[] DNNInputs { get; set; }

		#endregion

		#region Constructors.

		/// <summary>
		/// Leaves the counts at zero and both arrays null.
		/// </summary>
		public DaqDpaResult()
		{
		}

		/// <summary>
		/// numPingDelays is stored as NumPings; both arrays are kept by reference, so later changes
		/// made through the caller's arrays show through this object.
		/// </summary>
		public DaqDpaResult(int numPingDelays, int frequencyLength, int numChannels, float[] image, float[] dnnInputs)
		{
			NumPings = numPingDelays;
			FrequencyLength = frequencyLength;
			NumChannels = numChannels;
			Image = image;
			DNNInputs = dnnInputs;
		}

		#endregion
	}
}
