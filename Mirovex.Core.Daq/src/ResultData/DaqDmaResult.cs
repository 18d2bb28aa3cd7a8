#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Authentication.ExtendedProtection;
using System.Runtime.Serialization;
using Mirovex.Core.Daq.Attributes;

#endregion

namespace Mirovex.Core.Daq.ResultData
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(SerializableExpandableObjectConverter))]
	public class DaqDmaResult
	{
		#region Data members.

		[DataMember]
		public List<List<UInt16[]>> image { get; set; } // 2D list of a frequency for each pingDelay configured in the DAQ

		#endregion

		#region Constructors.

		public DaqDmaResult()
		{
		}

		/// <summary>
		/// Creates one empty frequency list per ping delay, so AddFrequency can index straight into
		/// image; zero or negative gives an empty outer list.
		/// </summary>
		public DaqDmaResult(int numPingDelays)
		{
			image = new List<List<UInt16[]>>();

			for (int i = 0; i < numPingDelays; i++)
			{
				image.Add(new List<UInt16[]>());
				image[i] = new List<UInt16[]>();
			}

		}

		#endregion

		#region Public methods.

		/// <summary>
		/// A delayIndex past the configured ping delays is silently dropped; a negative index is
		/// not guarded and throws. Throws if built with the parameterless constructor, since image
		/// is then null.
		/// </summary>
		public void AddFrequency(int delayIndex, UInt16[] frequencyData)
		{
			// Add the frequency to the end of the queue for that ping delay.

			if(delayIndex < image.Count)
				image[delayIndex].Add(frequencyData);
		}

		/// <summary>
		/// Scales every sample by the one minimum and maximum of the whole image, so values across
		/// all ping delays stay comparable. Example: min 100, max 300 maps 200 to 0.5. Returns null
		/// when image is null.
		/// </summary>
		public List<List<float[]>> GetNormalizedImage()
		{
			List<List<float[]>> normalizedImage = null;

			// Pass 1.
			//
			// Find the lowest and highest amplitude in the image

			if (image != null)
			{
				// Starting at the float extremes lets the first sample set both bounds.
				float minValue = float.MaxValue;
				float maxValue = float.MinValue;

				foreach (List<UInt16[]> pd in image)
					foreach (UInt16[] frequency in pd)
						foreach (UInt16 value in frequency)
						{
							minValue = Math.Min(minValue, value);
							maxValue = Math.Max(maxValue, value);
						}

				// Pass 2.
				//
				// Normalize the data using the previously calculated minimum and maximum values to get
				// to a zero to one range.

				float diff = maxValue - minValue;

				// Create the output list.

				normalizedImage = new List<List<float[]>>();

				// Loop through all the frequencies.

				foreach (List<UInt16[]> pd in image)
				{
					List<float[]> n_pd = new List<float[]>();
					normalizedImage.Add(n_pd);

					// Loop through ever frequency data point.

					foreach (UInt16[] data in pd)
					{
						// Create the output buffer.

						float[] n_values = new float[data.Length];
						n_pd.Add(n_values);

						// Compute the normalized values.

						for (int i = 0; i < data.Length; ++i)
							n_values[i] = diff > 0 ? (float)(data[i] - minValue) / diff : 0f;
					}
				}
			}

			// Return the normalized data.

			return normalizedImage;
		}
		#endregion
	}
}
