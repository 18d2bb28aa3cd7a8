using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Mirovex.Core.Daq.ResultData
{
	/// <summary>
	/// Serializible equivalent of DPF OnCaptureComplete event args.
	/// </summary>
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class DaqRTOSResultData
	{
		/// <summary>
		/// Captured result type (RTOSDLL.CaptureResultType).
		/// </summary>
		[DataMember]
		public CaptureResultType ResultType { get; set; }

		/// <summary>
		/// Length of data (in bytes).
		/// </summary>
		[DataMember]
		public int DataLength { get; set; }

		/// <summary>
		/// Header of captured data block.
		/// </summary>
		[DataMember]
		public DaqResultHeader.ResultsHeader Header { get; set; }

		/// <summary>
		/// Captured data block.
		/// </summary>
		[DataMember]
		public byte[] Data { get; set; }


		/// <summary>
		/// Default (empty) constructor.
		/// </summary>
		public DaqRTOSResultData()
		{
			Header = new DaqResultHeader.ResultsHeader();
		}

		/// <summary>
		/// Constructor, creates instance from DPF OnCaptureComplete event args..
		/// </summary>
		/// <param name="resultType">Captured result type (RTOSDLL.CaptureResultType).</param>
		/// <param name="dataLength">Length of data (in bytes).</param>
		/// <param name="header">Header of captured data block.</param>
		/// <param name="dataArray">Captured data block.</param>
		public DaqRTOSResultData(CaptureResultType resultType, int dataLength, DaqResultHeader.ResultsHeader header, IntPtr dataArray)
		{
			ResultType = resultType;
			DataLength = dataLength;
			Header = header;
			// Data holds its own copy, so this object stays valid after the unmanaged buffer is
			// released; dataArray must point to at least dataLength readable bytes.
			Data = new byte[dataLength];
			Marshal.Copy(dataArray, Data, 0, dataLength);
		}
	}
}
