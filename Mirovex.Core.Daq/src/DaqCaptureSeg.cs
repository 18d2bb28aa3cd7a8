using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Mirovex.Core.Daq.Attributes;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
	/// <summary>
	/// A capture in the Daq Software is an interval from some offset time which from that offset time the DN hardware 
	/// will capture analog input data from a BST located in a DN-4.
	/// 
	/// DaqCaptureSegs can be nested to allow capture windows for MIP frequnecy reporting, saturation detection, drop detection, and peak analysis.
	/// The nesting of segments gives the Daq a programmible method of reporting intervals of analog recordings.
	/// </summary>
	/// <param name="sampleRateMhz">This paramter set to 200 for a DN-4 systems</param>
	/// <param name="startSegmentus">The offset time in microseconds to start recording</param>
	/// <param name="segmentLength">The number of microseconds to record after the offset time</param>
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(SerializableExpandableObjectConverter))]
	public class DaqCaptureSeg
	{
		#region Nested structs
		[Browsable(false)]
		public struct sCaptureSegmentS
		{
			public uint sampleRateMhz;
			public uint startSegment;
			public uint segmentLength;
		};
		#endregion

		#region Segment properties

		/// <summary>
		/// sampleRateMhz is stored only so the structure keeps the same layout; the conversions use
		/// the DaqBase constants instead.
		/// </summary>
		public DaqCaptureSeg()
		{
			this.startSegment = 0;
			this.segmentLength = 0;
			this.sampleRateMhz = DaqBase.SAMPLE_RATE_MHZ;
		}

		[DataMember]
		[XmlAttribute("sampleRateMhz")]
		[Browsable(false)]
		[Description("Sample rate in MHz")]
		public float sampleRateMhz;//Unused except to conserve structure symetry

		private float _startSegment = 0;		// Start time, relative to Daq start
		[DataMember]
		[XmlAttribute("start")]
		[Browsable(true)]
		[Description("Delay in microseconds before capture")]
		public float startSegment
		{
			get
			{
				return _startSegment;
			}
			set
			{
				if (value < 0)
				{
					_startSegment = 0;
				}
				else if (value > 0xffff * 5 / 1000.0)
				{
					_startSegment = (float)(0xffff * 5 / 1000.0);
				}
				else
				{
					_startSegment = value;
				}
			}
		}

		private float _segmentLength = 0;		// Capture length
		[DataMember]
		[XmlAttribute("length")]
		[Browsable(true)]
		[Description("Amount of time to sample in microseconds")]
		public float segmentLength
		{
			get
			{
				return _segmentLength;
			}
			set
			{
				if (value < 0)
				{
					_segmentLength = 0;
				}
				else if (value > 81.92)
				{
					_segmentLength = 81.92f;
				}
				else
				{
					_segmentLength = value;
				}
			}
		}

		#endregion
	}
}
