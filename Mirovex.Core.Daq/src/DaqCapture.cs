/*
 * Holds one capture window and its analysis options, and packs them into the flat sDaqCapture
 * struct. The window's start and length live in a DaqCaptureSeg, which its setters clamp to
 * 0–327.675 µs and 0–81.92 µs. RunDeserializeTasks moves any legacy Segments entry into that
 * segment and rescales peak settings that are still in volts or samples. ToStructure then reads
 * Results, MIP, DMA and DVA and converts microsecond values to hardware ticks at 5 ns each, so 1
 * µs becomes 200 ticks.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Mirovex.Core.Daq.ResultData;

namespace Mirovex.Core.Daq
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class DaqCapture
	{
		public const int MAX_ADC_SEGMENTS = 8;
		#region Instance variables
		/// <summary>
		/// Can be null, for example after the CaptureSegment setter is given null; the getter then
		/// replaces it with a zeroed segment.
		/// </summary>
		private DaqCaptureSeg _captureSegment = null;
		#endregion

		#region public structures
		[Browsable(false)]
		public struct sDaqCapture
		{
			public uint captureStart;
			public uint captureLength;
			public uint saturationThreshold;
			public uint analyzerTypes;
			public DaqPeaksParms.sDaqPeakParms peaksParms;
			public uint powerLengthUs;
			public DaqSmoothingParms.sDaqSmoothingParms smoothingParms;
			public DaqFreqReportParms.sFreqReportParms frequencyReportParms;
			public DaqMipParms.sDaqMipParms mipParms;
		};
		#endregion

		#region Public properties

		[Browsable(false)]
		[XmlIgnore]
		public DaqCaptureSeg CaptureSegment
		{
			get
			{
				// Creating the segment here means captureStart and captureLength never dereference
				// null, even if a null segment was assigned.
				if (_captureSegment == null)
				{
					_captureSegment = new DaqCaptureSeg();
				}
				return _captureSegment;
			}
			set
			{
				_captureSegment = value;
			}
		}

		[DataMember]
		[XmlAttribute("start")]
		[Browsable(true)]
		[Description("Delay in microseconds before start of capture")]
		public float captureStart
		{
			get { return CaptureSegment.startSegment; }
			set { CaptureSegment.startSegment = value; }
		}

		[DataMember]
		[XmlAttribute("length")]
		[Browsable(true)]
		[Description("Length of capture in microseconds")]
		public float captureLength
		{
			get { return CaptureSegment.segmentLength; }
			set { CaptureSegment.segmentLength = value; }
		}

		[DataMember]
		[XmlAttribute("saturationThreshold")]
		[Category("Header")]
		[Browsable(true)]
		[Description("Number of consecutive saturated points to consider the signal saturated. 0 disables saturation detection")]
		public uint saturationThreshold
		{
			get;
			set;
		}
	
		[DataMember]
		[XmlAttribute("smoothingKernel")]
		[Category("Header")]
		[Browsable(true)]
		[Description("Size of the kernel used for smoothing")]
		public uint smoothingKernel
		{
			get;
			set;
		}

		[DataMember]
		[XmlAttribute("powerLengthUs")]
		[Category("Header")]
		[Browsable(true)]
		[Description("Length of the power measurement, in uSeconds")]
		public float powerLengthUs
		{
			get;
			set;
		}
		#endregion

		#region Other public properties

		[DataMember]
		[XmlElement("Results")]
		[Category("DaqCapture")]
		[Browsable(true)]
		[Description("Gets or sets the analyzer type(s)")]
		public DaqResults Results
		{
			get;
			set;
		}

		[DataMember]
		[XmlIgnore]
		[Category("DaqCapture")]
		[ReadOnly(true)]
		[Browsable(false)]
		[Description("Gets or sets the ored product of the desired analyzerTypes")]
		public uint analyzerType
		{
			get;
			set;
		}


		#endregion

		#region Deprecated properties
		[DataMember]
		[XmlElement("Segments")]
		[Category("DaqCapture")]
		[ReadOnly(false)]
		[Browsable(true)]
		[Description("Obsolete.  Use start and length attributes instead")]
		public ObsoleteDaqSegments ObsoleteSegments
		{
			get;
			set;
		}

		[DataMember]
		[XmlElement("MIP")]
		[Category("DaqCapture")]
		[ReadOnly(false)]
		[Browsable(true)]
		[Description("A MIP node is a child of the Capture node and contains Mound Imaging Parameters. ")]
		public DaqMipParms MIP
		{
			get;
			set;
		}

		[DataMember]
		[XmlElement("DMA")]
		[Category("DaqCapture")]
		[ReadOnly(false)]
		[Browsable(true)]
		[Description("A DMA node is a child of the Capture node and contains Dynmic Mound Analisys Parameters. ")]
		public DaqDmaParms DMA
		{
			get;
			set;
		}

		[DataMember]
		[XmlElement("DVA")]
		[Category("DaqCapture")]
		[ReadOnly(false)]
		[Browsable(true)]
		[Description("A DVA node is a child of the Capture node and contains Dynmic Volume Analisys Parameters. ")]
		public DaqDvaParms DVA
		{
			get;
			set;
		}

	#endregion

		#region constructor

		public DaqCapture()
		{
			Results = new DaqResults();
			// Starts null, so RunDeserializeTasks migrates nothing unless loaded data supplied a
			// Segments element.
			ObsoleteSegments = null;
			MIP = new DaqMipParms();
			DMA = new DaqDmaParms();
			DVA = new DaqDvaParms();
			smoothingKernel = 10;
			saturationThreshold = 1;
			CaptureSegment = new DaqCaptureSeg();
			powerLengthUs = 0;
		}
		#endregion

		#region Public Methods

		public void RunDeserializeTasks()
		{
			// Only segment 0 is kept. Clearing ObsoleteSegments afterwards makes a second call
			// skip this step.
			if (this.ObsoleteSegments != null && this.ObsoleteSegments.segment != null && this.ObsoleteSegments.segment.Length > 0 && this.ObsoleteSegments.segment[0] != null)
			{
				CaptureSegment = this.ObsoleteSegments.segment[0];
				this.ObsoleteSegments = null;
			}

			// to accommodate the transition away from using normalized values as input
			// always convert <= 5.0 to scaled counts for processing at the level above
			// the hardware
			if (Results.Peaks != null)
			{
				// Values of 5.0 or less are taken as volts and turned into ADC counts: 2.5 gives
				// (2.5 × 2047 + 2.5) / 5 = 1024. Larger values are left as they are.
				if (Results.Peaks.threshold <= 5.0)
				{
					Results.Peaks.threshold = DaqBase.ConvertVoltageToScaledAmplitudeIn(Results.Peaks.threshold);
				}

				// A kernel above 1 is read as a sample count and becomes microseconds at 0.005 µs
				// each, so 10 becomes 0.05. That result is not above 1, so a repeat call leaves it
				// alone.
				if (Results.Peaks.kernelSize > 1)
				{
					// convert number of samples in peak to μseconds
					Results.Peaks.kernelSize = DaqBase.ConvertTicksToMicroSeconds((UInt32)Results.Peaks.kernelSize);
				}
			}
		}

		public object ToStructure()
		{
			DaqCapture.sDaqCapture s = new DaqCapture.sDaqCapture();

			s.saturationThreshold = this.saturationThreshold;
			// Reset first so that a capture with null Results reports no analyzers.
			analyzerType = 0;
			s.peaksParms = new DaqPeaksParms.sDaqPeakParms();
			s.powerLengthUs = (UInt32)DaqBase.ConvertMicroSecondsToTicks(powerLengthUs);
			s.smoothingParms = new DaqSmoothingParms.sDaqSmoothingParms();
			s.smoothingParms.kernelSize = smoothingKernel;
			s.frequencyReportParms = new DaqFreqReportParms.sFreqReportParms();
			s.frequencyReportParms.frequencyRange = new DaqMipFrequencyRange.sFrequencyRange();

			// Analsysis settings
			if ( Results != null )
			{
				analyzerType = Results.GetOredAnalyzerTypes();

				if( Results.Peaks != null )
				{
					s.peaksParms = (DaqPeaksParms.sDaqPeakParms)Results.Peaks.ToStructure();
				}

				if( Results.SmoothEnvelope != null )
				{
					s.smoothingParms = (DaqSmoothingParms.sDaqSmoothingParms)Results.SmoothEnvelope.ToStructure(smoothingKernel);
				}

				if ( Results.Frequency != null && Results.Frequency.Report != null )
				{
					s.frequencyReportParms = (DaqFreqReportParms.sFreqReportParms)Results.Frequency.Report.ToStructure();
				}
			}

			s.analyzerTypes = analyzerType;

		// The DMA bit (64) and the DVA bit (2) are ORed onto whatever analyzer bits Results
		// produced.
		if (this.DMA.enabled)
		{
			s.analyzerTypes |= 64; // ANALYZER_DMA, // 1 << 6 = 64
		}

		if (this.DVA.enabled)
		{
			s.analyzerTypes |= 2; // ANALYZER_DVA, // 1 << 1 = 2
		}

			// segment parms
			s.captureStart = (UInt32)DaqBase.ConvertMicroSecondsToTicks(captureStart);
			s.captureLength = (UInt32)DaqBase.ConvertMicroSecondsToTicks(captureLength);

			// mip parms
			if (this.MIP != null)
			{
				s.mipParms = (DaqMipParms.sDaqMipParms)this.MIP.ToStructure();
			}

			// Freq report parms
			if (Results != null)
			{
				// A Frequency.Report, when present, is used as is. Otherwise an enabled MIP with a
				// nonzero freqLength supplies a report that starts at offset 0 of the MIP window.
				// With MIP null, mipParms stays default, so enabled is false.
				if (Results.Frequency != null && Results.Frequency.Report != null)
				{
					s.frequencyReportParms = (DaqFreqReportParms.sFreqReportParms)Results.Frequency.Report.ToStructure();
				}
				else if (s.mipParms.enabled && s.mipParms.freqLength != 0)
				{
					s.frequencyReportParms.startRelativeToMipWindow = true;
					s.frequencyReportParms.startOffset = 0;
					s.frequencyReportParms.length = s.mipParms.freqLength;
					s.frequencyReportParms.frequencyRange = s.mipParms.frequencyRange;
				}
			}

			// The struct is returned boxed, and callers cast it back to sDaqCapture.
			return s;
		}
		#endregion
	}
}
