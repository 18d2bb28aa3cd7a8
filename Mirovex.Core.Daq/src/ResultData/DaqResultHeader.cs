using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Mirovex.Core.Daq.Attributes;


namespace Mirovex.Core.Daq.ResultData
{
	/// <summary>
	/// Wrapper around RTOS type sDaqResultsHeader.
	/// Holds a 32-bit timestamp, the frame number
	/// the data was taken, and the program
	/// the whole system was running during capture.
	/// </summary>
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(SerializableExpandableObjectConverter))]
	public class DaqResultHeader
	{
		[DataMember]
		public UInt32 TimeStamp { get; set; }
		[DataMember]
		public UInt16 FrameNumber { get; set; }
		[DataMember]
		public byte ProgramIndex { get; set; }

		/// <summary>
		/// Default constructor
		/// </summary>
		public DaqResultHeader()
		{
			TimeStamp = 0;
			ProgramIndex = 0;
			FrameNumber = 0;
		}

		/// <summary>
		/// Constructor to initialize all properties
		/// independently.
		/// </summary>
		/// <param name="timeStamp"></param>
		/// <param name="programIndex"></param>
		/// <param name="frameNumber"></param>
		public DaqResultHeader(UInt32 timeStamp, byte programIndex, UInt16 frameNumber)
		{
			TimeStamp = timeStamp;
			ProgramIndex = programIndex;
			FrameNumber = frameNumber;
		}

		/// <summary>
		/// Constructor to convert RTOS structures
		/// to C# serializible attributes.
		/// </summary>
		/// <param name="resultsHeader"></param>
		public DaqResultHeader(ResultsHeader resultsHeader)
		{
			TimeStamp = resultsHeader.timeStamp;
			ProgramIndex = resultsHeader.programIndex;
			FrameNumber = resultsHeader.frameNumber;
		}


		/// <summary>
		/// Sequential layout with no Pack setting: the unused byte keeps programIndex at offset 7,
		/// so the struct stays eight bytes and matches the firmware header.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		[Serializable]
		[Browsable (false)]
		public struct ResultsHeader
		{
			public UInt32 timeStamp;
			public UInt16 frameNumber;
			/// <summary>
			/// Must remain even though it is never read, or programIndex would move to offset 6.
			/// </summary>
			public byte unused;
			public byte programIndex;  // Indicates the Safeapp program in place when the data was captured.
		}
	}
}
