/*
 * Builds a list of compressed envelopes: each AddEnvelope call averages consecutive groups of
 * compressionFactor samples into one float and appends the resulting array to envelopes, next to a
 * serialized dropIndex.
 */
#region Using Directives

using Mirovex.Core.Daq.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

#endregion

namespace Mirovex.Core.Daq.ResultData
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(SerializableExpandableObjectConverter))]
	public class DaqDvaResult
	{
		#region Data members.

		[DataMember]
		public int dropIndex { get; set; }

		[DataMember]
		public List<float[]> envelopes { get; set; }

		#endregion

		#region Constructors.

		public DaqDvaResult()
		{
			envelopes = new List<float[]>();
		}

		#endregion 

		#region Public methods.

		/// <summary>
		/// Example: 10 samples, length 4, factor 3 give the means of samples 0-2, 3-5 and 6-8, then
		/// sample 9 alone; running past the data ends the outer loop, and any slots left, or all of
		/// them when the factor is zero, stay 0.
		/// </summary>
		public void AddEnvelope(Int16[] data, int compressedEnvolopeLength, int compressionFactor)
		{
			float[] envelope = new float[compressedEnvolopeLength];
			bool complete = false;

			for (int i = 0; i < compressedEnvolopeLength && !complete; i++)
			{
				float sum = 0;
				int totalSums = 0;
				int value = (i * compressionFactor);

				for (int j = 0; j < compressionFactor; j++)
				{
					if (value < data.Length)
					{
						sum += data[value++];
						++totalSums;
					}
					else
					{
						complete = true;
					}
				}

				// If there were elements summed, then compute the average.

				if (totalSums != 0)
					envelope[i] = sum / totalSums;
			}

			envelopes.Add(envelope);
		}
		#endregion
	}
}
