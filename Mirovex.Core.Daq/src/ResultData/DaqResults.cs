using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;


namespace Mirovex.Core.Daq.ResultData
{
	/// <summary>
	/// Class defining result types to be captured for a given firing.
	/// </summary>
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class DaqResults
	{
		private AnalyzerType[] _analyzerTypes;

		[DataMember]
		[XmlIgnore]
		[Category("Results")]
		[Browsable (true)]
		[Description("Collection of analyzer types")]
		public AnalyzerType[] analyzerTypes
		{
			get { return _analyzerTypes; }
			set
			{
				_analyzerTypes = value;

				// Parameter objects are saved before everything is cleared so that types still
				// present keep their existing settings instead of being reset to defaults.
				var peaksOriginal = Peaks;
				var smoothingOriginal = SmoothEnvelope;
				var freqParmsOriginal = Frequency;

				// Every flag is cleared first, so any type not in the new array is turned off;
				// null therefore means nothing is captured.
				Raw = null;
				Peaks = null;
				Envelope = null;
				MIP = null;
				// Ping is not cleared or set here, so its selection is independent of
				// analyzerTypes.
				Peaks = null;
				SmoothEnvelope = null;
				Frequency = null;
				Power = null;

				if (value != null)
				{
					// Set analyzer flags for all analysis types.
					for (int i = 0; i <= value.GetUpperBound (0); i++)
					{
						switch (value[i])
						{
							case AnalyzerType.ANALYZER_MASK_ENVELOPE:
								// An empty string is enough to mark the type as collected; only
								// null means off.
								Envelope = "";
								break;
							case AnalyzerType.ANALYZER_MASK_RAW:
								Raw = "";
								break;
							case AnalyzerType.ANALYZER_MASK_PEAKS:
								if (peaksOriginal != null)
								{
									Peaks = peaksOriginal;
								}
								else
								{
									Peaks = new DaqPeaksParms();
								}
								break;
							case AnalyzerType.ANALYZER_MASK_MIP:
								MIP = "";
								break;
							case AnalyzerType.ANALYZER_MASK_POWER:
								Power = "";
								break;
							case AnalyzerType.ANALYZER_MASK_SMOOTH_ENVELOPE:
								if (smoothingOriginal != null)
								{
									SmoothEnvelope = smoothingOriginal;
								}
								else
								{
									SmoothEnvelope = new DaqSmoothingParms();
								}
								break;
							case AnalyzerType.ANALYZER_MASK_FREQUENCY:
								Frequency = freqParmsOriginal != null ? freqParmsOriginal : new DaqFreqParms();
								break;
						}
					}
				}
			}
		}
		

		/// <summary>
		/// Empty property, collect raw waveform if not null.
		/// </summary>
		[DataMember]
		[XmlElement("Raw")]
		[Browsable (false)]
		public string Raw { get; set; }

		/// <summary>
		/// Collect ping if not null.
		/// </summary>
		[DataMember]
		[XmlElement("Ping")]
		[Browsable(false)]
		public string Ping { get; set; }

		/// <summary>
		/// Empty property, collect envelope if not null.
		/// </summary>
		[DataMember]
		[XmlElement("Envelope")]
		[Browsable(false)]
		public string Envelope { get; set; }

		/// <summary>
		/// Empty property, collect MIP if not null.
		/// </summary>
		[DataMember]
		[XmlElement("MIP")]
		[Browsable(false)]
		public string MIP { get; set; }

		/// <summary>
		/// Result spec for peak analysis. Collect peaks if not null.
		/// </summary>
		[DataMember]
		[XmlElement("Peaks")]
		[Browsable(false)]
		public DaqPeaksParms Peaks { get; set; }

		/// <summary>
		/// Empty property, collect power if not null.
		/// </summary>
		[DataMember]
		[XmlElement("Power")]
		[Browsable(false)]
		public string Power { get; set; }
		
		/// <summary>
		/// Result spec for smoothing.  Collect smoothed envelope if not null.
		/// </summary>
		[DataMember]
		[XmlElement("SmoothEnvelope")]
		[Browsable (false)]
		public DaqSmoothingParms SmoothEnvelope { get; set; }

		/// <summary>
		/// Result spec for frequency.  Collect frequency analysis if not null.
		/// </summary>
		[DataMember]
		[XmlElement("Frequency")]
		[Browsable(false)]
		public DaqFreqParms Frequency { get; set; }

		/// <summary>
		/// Default (empty) constructor.
		/// </summary>
		public DaqResults()
		{
		}
  

		/// <summary>
		/// Run tasks normally called by base class i.e. DaqResults constructor.
		/// </summary>
		public void RunDeserializeTasks()
		{
			// Rebuilds the array from the individual properties, since analyzerTypes is XmlIgnore
			// and only those properties survive XML deserialization. It writes the backing field
			// directly so the setter does not clear the restored parameter objects.
			List<AnalyzerType> analyzerTypesList = new List<AnalyzerType>();
			foreach (AnalyzerType analyzerType in Enum.GetValues(typeof(AnalyzerType)))
			{
				if (IsCaptureTypeSet(analyzerType))
				{
					analyzerTypesList.Add(analyzerType);
				}
			}

			// If no type is set the previous array is left unchanged rather than cleared.
			if (analyzerTypesList != null && analyzerTypesList.Count > 0)
			{
				_analyzerTypes = new AnalyzerType[analyzerTypesList.Count];
				analyzerTypesList.CopyTo(_analyzerTypes);
			}
		}


		/// <summary>
		/// Test if a capture type is set for collection.
		/// </summary>
		/// <param name="captureType">Capture type to test.</param>
		/// <returns>True - capture type is set for collection, otherwise false.</returns>
		public bool IsCaptureTypeSet(AnalyzerType captureType)
		{
			bool isSet = false;

			switch (captureType)
			{
				case AnalyzerType.ANALYZER_MASK_RAW:
					isSet = Raw != null;
					break;
				case AnalyzerType.ANALYZER_MASK_ENVELOPE:
					isSet = Envelope != null;
					break;
				case AnalyzerType.ANALYZER_MASK_PEAKS:
					isSet = Peaks != null;
					break;
				case AnalyzerType.ANALYZER_MASK_MIP:
					isSet = MIP != null;
					break;
				case AnalyzerType.ANALYZER_MASK_POWER:
					isSet = Power != null;
					break;
				case AnalyzerType.ANALYZER_MASK_SMOOTH_ENVELOPE:
					isSet = SmoothEnvelope != null;
					break;
				case AnalyzerType.ANALYZER_MASK_FREQUENCY:
					isSet = Frequency != null;
					break;
			}

			return isSet;
		}


		/// <summary>
		/// Create UInt32 with bits set corresponding to analyzer types set.
		/// </summary>
		/// <returns>UInt32 with bits set corresponding to analyzer types.</returns>
		public UInt32 GetOredAnalyzerTypes()
		{
			UInt32 analyzerTypesOred = 0;

			if (analyzerTypes != null)
			{
				for (int i = 0; i <= analyzerTypes.GetUpperBound(0); i++)
				{
					// Each AnalyzerType value is treated as a bit mask, so duplicates in the array
					// have no effect on the result.
					analyzerTypesOred |= (UInt32)analyzerTypes[i];
				}
			}

			return analyzerTypesOred;
		}
	}
}
