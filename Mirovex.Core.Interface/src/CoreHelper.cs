/*
 * Converts values to and from two forms: XML text through XmlSerializer, and typed binary segments
 * inside a MessageBuffer, where each segment is a type code and a byte length followed by the
 * payload. ToSegment picks an encoding from the runtime type and appends it. FromSegment reads the
 * header at an offset and rebuilds the value, reporting how many bytes it used so callers can step
 * to the next segment. Composite values reserve a header first, nest further segments, and then
 * patch the header with the payload length, so the encoder and decoder must keep matching field
 * orders. Well-name parsing and formatting, error-list joining and a 16-bit CRC sit alongside as
 * stateless helpers.
 */
using Mirovex.Core.Daq;
using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;

using MsgPack.Serialization;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface
{
	/// <summary>
	/// All members are static. The only static field is the CRC lookup table, and the shown code
	/// only reads it, so the helpers share no mutable state between calls.
	/// </summary>
	public static class CoreHelper
	{
		/// <summary>
		/// Null becomes the empty string. Primitives, strings and enums become their ToString text,
		/// so an enum yields its name and FromXMLString can parse it back with Enum.Parse. Any
		/// other object is serialized as XML for its runtime type.
		/// </summary>
		public static string ToXMLString(this object objectInstance, bool preserveCrLf = false)
		{
			if (objectInstance == null)
			{
				return "";
			}

			// Don't serialize primitives or enums
			if ((objectInstance.GetType().IsPrimitive || objectInstance is string) || objectInstance.GetType().IsEnum)
			{
				return objectInstance.ToString();
			}

			// The serializer is built from the runtime type rather than a static type, so a
			// derived instance is written with its own members.
			var serializer = new XmlSerializer(objectInstance.GetType());
			StringBuilder sbuild = new StringBuilder();

			string xmlString;
			using (TextWriter writer = new StringWriter(sbuild))
			{
				serializer.Serialize(writer, objectInstance);
			}
			xmlString = sbuild.ToString();
			if (!preserveCrLf)
			{
				// Each CR and each LF becomes one space, so "a\r\nb" turns into "a  b" with two
				// spaces and the result fits on one line.
				xmlString = xmlString.Replace('\r',' ').Replace('\n', ' '); // remove \r\n so that it's one clean string
			}
			return xmlString;
		}

		/// <summary>
		/// The cast to T succeeds only when the non-generic overload returns a T. A null result is
		/// also possible when T is a reference type.
		/// </summary>
		public static T FromXMLString<T>(this string xmlString) {
			return (T)FromXMLString( xmlString, typeof(T));
		}

		/// <summary>
		/// This mirrors ToXMLString. Primitive and string targets go through Convert.ChangeType,
		/// enums through Enum.Parse on the name, and all other types through XmlSerializer. A null
		/// string for a non-primitive type returns null.
		/// </summary>
		public static object FromXMLString(string xmlString, Type type)
		{
			object result = null;
			try {
				if (type.IsPrimitive || type == typeof(string))
				{
					return Convert.ChangeType( xmlString, type);
				}
				else if (type.IsEnum)
				{
					return Enum.Parse(type, xmlString);
				}
				else
				{
					var serializer = new XmlSerializer(type);
					if (xmlString != null) {
						using (TextReader reader = new StringReader(xmlString))
						{
							return serializer.Deserialize(reader);
						}
					}
					return result;
				}
			}
			catch (Exception e) {
				// Every failure, including a bad enum name or malformed XML, is written to the
				// console with the input text and then rethrown as a CoreException, so callers see
				// a single exception type.
				System.Console.WriteLine( "Deserialization failure: {0}\r\nString: {1}", e.Message, xmlString);
				throw new CoreException(ErrorCode.DATA_BASE_DESERIALIZE, SubsystemCode.RPC_SYSTEM, e.Message);
			}
		}

		/// <summary>
		/// Add the given parameter to the given messageBuffer as a segment.
		/// </summary>
		/// <param name="param"></param>
		/// <param name="messageBuffer"></param>
		/// <returns>The byte count added to the message buffer.</returns>
		public static int ToSegment(Object param, MessageBuffer messageBuffer) {
			// The return value is the growth of the buffer across this call, headers included.
			// Composite branches add up these returns to fill in their own header lengths.
			int oldLength = messageBuffer.Length;
			// A null value still produces a segment with an empty payload, so the decoder keeps
			// its position and returns null.
			if (param == null) {
				// write placeholder for null value
				// nothing follows in message buffer for this type
				messageBuffer.Add(DataTypeEnum.Null, new byte[0]);
			} else if (param is byte) {
				// Add the Type and length to the messagebuffer
				messageBuffer.Add(DataTypeEnum.Byte, new byte[] { (byte)param });
			} else if (param is bool) {
				// BitConverter writes the machine's byte order, and FromSegment reads it back the
				// same way, so both ends must share endianness.
				messageBuffer.Add(DataTypeEnum.Bool, BitConverter.GetBytes((bool)param));
			} else if (param is Int16) {
				messageBuffer.Add(DataTypeEnum.Int16, BitConverter.GetBytes((Int16)param));
			} else if (param is Int32) {
				messageBuffer.Add(DataTypeEnum.Int32, BitConverter.GetBytes((Int32)param));
			} else if (param is Int64) {
				messageBuffer.Add(DataTypeEnum.Int64, BitConverter.GetBytes((Int64)param));
			} else if (param is UInt16) {
				messageBuffer.Add(DataTypeEnum.UInt16, BitConverter.GetBytes((UInt16)param));
			} else if (param is UInt32) {
				messageBuffer.Add(DataTypeEnum.UInt32, BitConverter.GetBytes((UInt32)param));
			} else if (param is UInt64) {
				messageBuffer.Add(DataTypeEnum.UInt64, BitConverter.GetBytes((UInt64)param));
			} else if (param is float) {
				messageBuffer.Add(DataTypeEnum.Float, BitConverter.GetBytes((float)param));
			} else if (param is double) {
				messageBuffer.Add(DataTypeEnum.Double, BitConverter.GetBytes((double)param));
			} else if (param is String) {
				// The string is stored as raw UTF-8 with no terminator, and the segment's length
				// field says where it ends.
				messageBuffer.Add(DataTypeEnum.String, GetBytes((String)param));
			} else if (param is byte[]) {
				messageBuffer.Add(DataTypeEnum.ByteArray, GetBytes((byte[])param));
			} else if (param is Int16[]) {
				messageBuffer.Add(DataTypeEnum.Int16Array, GetBytes((Int16[])param));
			} else if (param is Int32[]) {
				messageBuffer.Add(DataTypeEnum.Int32Array, GetBytes((Int32[])param));
			} else if (param is Int64[]) {
				messageBuffer.Add(DataTypeEnum.Int64Array, GetBytes((Int64[])param));
			} else if (param is UInt16[]) {
				messageBuffer.Add(DataTypeEnum.UInt16Array, GetBytes((UInt16[])param));
			} else if (param is UInt32[]) {
				messageBuffer.Add(DataTypeEnum.UInt32Array, GetBytes((UInt32[])param));
			} else if (param is UInt64[]) {
				messageBuffer.Add(DataTypeEnum.Int64Array, GetBytes((UInt64[])param));
			} else if (param is float[]) {
				messageBuffer.Add(DataTypeEnum.FloatArray, GetBytes((float[])param));
			} else if (param is double[]) {
				messageBuffer.Add(DataTypeEnum.DoubleArray, GetBytes((double[])param));
			} else if (param is List<string>) {
				// Lists of strings and lists of arrays carry a ListMetaData prefix that records
				// the count and each item's length, followed by the packed item data.
				messageBuffer.Add(DataTypeEnum.ListString, GetBytes((List<string>)param));
			} else if (param is List<Int16[]>) {
				messageBuffer.Add(DataTypeEnum.ListShortArray, GetBytes((List<Int16[]>)param));
			} else if (param is List<UInt16[]>) {
				messageBuffer.Add(DataTypeEnum.ListUShortArray, GetBytes((List<UInt16[]>)param));
			} else if (param is List<Int32[]>) {
				messageBuffer.Add(DataTypeEnum.ListIntArray, GetBytes((List<Int32[]>)param));
			} else if (param is List<double[]>) {
				messageBuffer.Add(DataTypeEnum.ListDoubleArray, GetBytes((List<double[]>)param));
			} else if (param is DaqCaptureSeg) {
				DaqCaptureSeg captureSegment = (DaqCaptureSeg)param;
				// Composite pattern: reserve a header slot, append the nested segments, then write
				// the type and the measured byte count into the slot. The capture segment is
				// nested as an XML string segment.
				int headerOffset = messageBuffer.ReserveDataHeader();  /// reserver a space for data header
				int bytesAdded = ToSegment(captureSegment.ToXMLString(), messageBuffer);
				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.CaptureSegment, bytesAdded);
			} else if (param is List<DaqRTOSResultData>) {
				int headerOffset = messageBuffer.ReserveDataHeader();  /// reserver a space for data header
				List<DaqRTOSResultData> rtosResultList = (List<DaqRTOSResultData>)param;
				// Two single bytes, unused and programIndex, are written together through this
				// scratch array, which is reused on every pass of the loop.
				byte[] extraBytes = new byte[2];

				// The payload length is measured from here, after the reserved header, so the
				// header's own bytes are not counted.
				int structStartOffset = messageBuffer.Length;

				foreach (DaqRTOSResultData result in rtosResultList) {
					//structure data offset
					messageBuffer.Add(BitConverter.GetBytes((UInt16)result.ResultType));
					// The type and length are narrowed to UInt16, so a result's DataLength must
					// stay within 0 to 65535 to survive the round trip.
					messageBuffer.Add(BitConverter.GetBytes((UInt16)result.DataLength));
					// The decoder reads a fixed 12-byte record header: type 2, length 2, timeStamp
					// 4, frameNumber 2, then the two single bytes. timeStamp and frameNumber must
					// therefore keep widths of 4 and 2 bytes.
					messageBuffer.Add(BitConverter.GetBytes(result.Header.timeStamp));
					messageBuffer.Add(BitConverter.GetBytes(result.Header.frameNumber));
					extraBytes[0] = result.Header.unused;
					extraBytes[1] = result.Header.programIndex;
					// extra bytes offet
					messageBuffer.Add(extraBytes);

					// The raw result data is written at the current end of the buffer with no
					// segment header of its own; the record's DataLength alone marks where it
					// ends.
					messageBuffer.CopyTo(messageBuffer.Length, result.Data, 0, result.DataLength);
				}

				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.DaqRTOSResultStructs, messageBuffer.Length - structStartOffset);
			} else if (param is List<AnalyzedFeatures>) {
				List<AnalyzedFeatures> affeatures = (List<AnalyzedFeatures>)param;
				int headerOffset = messageBuffer.ReserveDataHeader();
				// This running total counts both the 2-byte prefixes and the blobs. For example,
				// blobs of 30 and 40 bytes give 2+30+2+40 = 74.
				int affeaturesSize = 0;
				foreach (AnalyzedFeatures features in affeatures) {
					byte[] objBytes = ObjectToByteArray<AnalyzedFeatures>(features);
					// Each MessagePack blob gets a UInt16 length prefix, which the decoder uses to
					// find where the next item starts.
					byte[] lenBytes = BitConverter.GetBytes((UInt16)objBytes.Length);
					affeaturesSize += lenBytes.Length + objBytes.Length;
					messageBuffer.CopyTo(messageBuffer.Length, lenBytes, 0, lenBytes.Length);
					messageBuffer.CopyTo(messageBuffer.Length, objBytes, 0, objBytes.Length);
				}
				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.AnalyzedFeatures, affeaturesSize);
			} else if (param is List<AxisLocation>) {
				List<AxisLocation> axisLocations = param as List<AxisLocation>;

				// The whole list is packed as one MessagePack blob, so the segment's length is
				// simply the blob's length.
				messageBuffer.Add(DataTypeEnum.AxisLocations, ObjectToByteArray<List<AxisLocation>>(axisLocations));
			} else if (param is List<Fdml>) {
				List<Fdml> fdmlDataList = param as List<Fdml>;

				messageBuffer.Add(DataTypeEnum.FdmlList, ObjectToByteArray<List<Fdml>>(fdmlDataList));
			} else if (param is List<XMLColor>) {
				List<XMLColor> xmlColorList = param as List<XMLColor>;

				messageBuffer.Add(DataTypeEnum.XMLColorList, ObjectToByteArray<List<XMLColor>>(xmlColorList));
			} else if (param is CollectedSamples) {
				CollectedSamples samples = (CollectedSamples)param;

				// Each nested ToSegment returns its full size including its own header. The sum is
				// therefore exactly the payload that follows the reserved header.
				int headerOffset = messageBuffer.ReserveDataHeader();
				int bytesAdded = 0;
				// Null members still emit a Null segment. The decoder dispatches on each nested
				// type code and skips Null entries, so the order of these calls only has to
				// produce known types.
				bytesAdded += ToSegment(samples.Segment, messageBuffer);
				bytesAdded += ToSegment(samples.DaqRTOSResultData, messageBuffer);
				bytesAdded += ToSegment(samples.AnalyzedFeatures, messageBuffer);
				bytesAdded += ToSegment(samples.DmaResult, messageBuffer);
				bytesAdded += ToSegment(samples.DvaResults, messageBuffer);
				bytesAdded += ToSegment(samples.DpaResults, messageBuffer);
				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.CollectedSamples, bytesAdded);
			} else if (param is DateTime) {
				DateTime dt = (DateTime)param;
				// Only the Ticks count is stored as 8 bytes. The DateTime Kind is not kept, so the
				// decoded value comes back with an unspecified kind.
				messageBuffer.Add(DataTypeEnum.DateTime, GetBytes(dt));
			} else if (param is NodeAddress) {
				// Each part is narrowed to one byte, so the three fields travel as values from 0
				// to 255 in the order bus, type, id.
				byte[] nodeAddressBytes = new byte[3];
				NodeAddress nodeAddress = (NodeAddress)param;

				nodeAddressBytes[0] = (byte)nodeAddress.CanBus;
				nodeAddressBytes[1] = (byte)nodeAddress.NodeType;
				nodeAddressBytes[2] = (byte)nodeAddress.NodeId;

				messageBuffer.Add(DataTypeEnum.NodeAddress, nodeAddressBytes);
			} else if (param is NodeType) {
				NodeType nodeType = (NodeType)param;
				byte[] nodeTypeBytes = new byte[1];
				nodeTypeBytes[0] = (byte)nodeType;

				messageBuffer.Add(DataTypeEnum.NodeType, nodeTypeBytes);
			} else if (param is Alert) {
				Alert alert = param as Alert;
				// Payload layout: Subsystem and Code as 4-byte fields, then Message and Detail as
				// nested string segments, so a null Message or Detail becomes a Null segment.
				int headerOffset = messageBuffer.ReserveDataHeader();
				int structStartOffset = messageBuffer.Length;

				messageBuffer.Add(BitConverter.GetBytes(alert.Subsystem));
				messageBuffer.Add(BitConverter.GetBytes(alert.Code));
				ToSegment(alert.Message, messageBuffer);
				ToSegment(alert.Detail, messageBuffer);

				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.Alert, messageBuffer.Length - structStartOffset);
			} else if (param is List<DaqDpaResult>) {
				List<DaqDpaResult> dpaResults = param as List<DaqDpaResult>;
				int headerOffset = messageBuffer.ReserveDataHeader();
				int structStartOffset = messageBuffer.Length;

				// The payload starts with the item count. Each item then has three 4-byte integers
				// followed by two nested float-array segments, the image and the DNN inputs.
				messageBuffer.Add(BitConverter.GetBytes(dpaResults.Count));
				foreach (DaqDpaResult result in dpaResults) {
					messageBuffer.Add(BitConverter.GetBytes(result.NumPings));
					messageBuffer.Add(BitConverter.GetBytes(result.FrequencyLength));
					messageBuffer.Add(BitConverter.GetBytes(result.NumChannels));
					ToSegment(result.Image, messageBuffer);
					ToSegment(result.DNNInputs, messageBuffer);
				}

				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.DaqDpaResultList, messageBuffer.Length - structStartOffset);
			} else if (param is List<DaqDvaResult>) {
				List<DaqDvaResult> dvaResults = param as List<DaqDvaResult>;
				int headerOffset = messageBuffer.ReserveDataHeader();
				int structStartOffset = messageBuffer.Length;

				messageBuffer.Add(BitConverter.GetBytes(dvaResults.Count));
				foreach (DaqDvaResult result in dvaResults) {
					// Each item is a 4-byte dropIndex, a 4-byte byte count, then the envelope list
					// in its metadata-prefixed form.
					messageBuffer.Add(BitConverter.GetBytes(result.dropIndex));

					// The length of the envelope data is not known until it is serialized, so 4
					// bytes are held here and filled in afterwards.
					int whereToAddTheEnvelopesBytes = messageBuffer.ReserveSpace(4);

					// calculate the number of bytes the serialization will use and then serialize 
					// and fill in in the length field
					messageBuffer.Add(GetBytes(result.envelopes));
					// Bytes written after the reserved slot. For example, if the slot starts at
					// 100 and Length reaches 140, the count is 140 - 104 = 36.
					int byteCountEnvelopes = messageBuffer.Length - (whereToAddTheEnvelopesBytes + 4);
					// This overwrites the held 4 bytes in place, so the decoder can read the count
					// before the envelope data.
					messageBuffer.CopyTo(whereToAddTheEnvelopesBytes, BitConverter.GetBytes(byteCountEnvelopes));
				}

				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.DaqDvaResultList, messageBuffer.Length - structStartOffset);
			} else if (param is DaqDmaResult) {
				DaqDmaResult dmaResult = (DaqDmaResult)param;

				int resultCountTotal = 0;
				int headerOffset = messageBuffer.ReserveDataHeader();
				int resultCount = 0;

				// A null image list is encoded as zero results rather than failing.
				if (dmaResult.image != null) {
					resultCount = dmaResult.image.Count;
				}

				// The 4-byte count leads the payload and is added by hand to the total, because it
				// is appended directly and not through ToSegment.
				messageBuffer.Add( BitConverter.GetBytes(resultCount));
				resultCountTotal += sizeof(Int32); // 4

				// add all of the results to the message buffer
				for (int i = 0; i < resultCount; i++) {
					// Each image entry becomes its own nested segment, and its full size is added
					// to the payload total used for the header.
					resultCountTotal += ToSegment(dmaResult.image[i], messageBuffer);
				}

				messageBuffer.UpdateHeader(headerOffset, DataTypeEnum.DaqDmaResult, resultCountTotal);
			} else if (param is List<AxisSpeedInfo>) {
				messageBuffer.Add(DataTypeEnum.AxisSpeedInfo, ObjectToByteArray<List<AxisSpeedInfo>>(param as List<AxisSpeedInfo>));
			} else {
				// Any type not matched above is refused with DATA_TYPE_NOT_SUPPORTED. Nothing is
				// appended before this throw.
				throw new CoreException(ErrorCode.DATA_TYPE_NOT_SUPPORTED, SubsystemCode.RPC_SYSTEM, "Data type not supported");
			}
			// For composite branches this also covers the reserved header, so it is the full
			// segment size a caller should add to its own totals.
			int totalBytesAdded = messageBuffer.Length - oldLength;
			return totalBytesAdded;
		}

		// List of messages supported by the above
		public static bool IsMessageSupported(Object data) {
			// Returns true only for a non-null value whose runtime type is one of those listed in
			// the check below. Null gives false.
			bool isMessageSupported = false;

			if (data != null) {
				if (data is byte ||
					data is bool ||
					data is Int16 ||
					data is Int32 ||
					data is Int64 ||
					data is UInt16 ||
					data is UInt32 ||
					data is UInt64 ||
					data is float ||
					data is double ||
					data is String ||
					data is byte[] ||
					data is Int16[] ||
					data is Int32[] ||
					data is Int64[] ||
					data is UInt16[] ||
					data is UInt32[] ||
					data is UInt64[] ||
					data is float[] ||
					data is double[] ||
					data is List<string> ||
					data is List<Int16[]> ||
					data is List<UInt16[]> ||
					data is List<Int32[]> ||
					data is List<double[]> ||
					data is DaqCaptureSeg ||
					data is List<DaqRTOSResultData> ||
					data is List<AnalyzedFeatures> ||
					data is List<AxisLocation> ||
					data is CollectedSamples ||
					data is DateTime ||
					data is NodeAddress ||
					data is NodeType ||
					data is Alert ||
					data is List<DaqDvaResult> ||
					data is DaqDmaResult ||
					data is List<AxisSpeedInfo>) {
					isMessageSupported = true;
				}
			}

			return isMessageSupported;
		}

		/// <summary>
		/// Extract the parameter from the segment that starts at the given offset of the message buffer.
		/// </summary>
		/// <param name="messageBuffer"></param>
		/// <param name="offset"></param>
		/// <param name="bytesUsed"></param>
		/// <returns></returns>
		public static Object FromSegment(MessageBuffer messageBuffer, int offset, out int bytesUsed) {
			// Reads the segment header at offset as a 4-byte type code and a 4-byte length, checks
			// that the whole payload lies inside the buffer, and decodes the payload by type.
			// Through bytesUsed it reports header plus payload so callers can move to the next
			// segment.
			int headerSize = SegHeader.HdrSize;
			int dataLength;
			bytesUsed = 0;
			// this may be signifying the end of the data in the buffer - no segment header available
			if (messageBuffer.Length < offset + headerSize) {
				throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
						"Data is not correct for FromSegment");

			} else {
				SegHeader header;
				// The header fields are read in the same order the writer uses: the type code
				// first, then the payload length.
				header.Type = (DataTypeEnum)BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
				header.Length = BitConverter.ToInt32(messageBuffer.Read(offset + 4, 4), 0);
				dataLength = header.Length;

				// not all of the data is in the byte array - could be segmented
				if (dataLength < 0 || messageBuffer.Length < (long)offset + headerSize + dataLength) {
					throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
						"Data is not correct for FromSegment");
				} else {
					// set bytesUsed before conversion stops execution if there is an exception
					bytesUsed = headerSize + dataLength;
					if (header.Type == DataTypeEnum.Null) {
						return null;
					} else if (header.Type == DataTypeEnum.Byte) {
						// The Debug.Assert checks the fixed width only in debug builds. In release
						// builds only the leading bytes of the slice are read.
						byte v = messageBuffer.Read(offset + headerSize, dataLength)[0];
						System.Diagnostics.Debug.Assert(dataLength == 1);
						return v;
					} else if (header.Type == DataTypeEnum.Bool) {
						bool v = BitConverter.ToBoolean(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 1);
						return v;
					} else if (header.Type == DataTypeEnum.Int16) {
						Int16 v = BitConverter.ToInt16(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 2);
						return v;
					} else if (header.Type == DataTypeEnum.Int32) {
						Int32 v = BitConverter.ToInt32(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 4);
						return v;
					} else if (header.Type == DataTypeEnum.Int64) {
						Int64 v = BitConverter.ToInt64(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 8);
						return v;
					} else if (header.Type == DataTypeEnum.UInt16) {
						UInt16 v = BitConverter.ToUInt16(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 2);
						return v;
					} else if (header.Type == DataTypeEnum.UInt32) {
						UInt32 v = BitConverter.ToUInt32(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 4);
						return v;
					} else if (header.Type == DataTypeEnum.UInt64) {
						UInt64 v = BitConverter.ToUInt64(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 8);
						return v;
					} else if (header.Type == DataTypeEnum.Float) {
						System.Single v = BitConverter.ToSingle(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 4);
						return v;
					} else if (header.Type == DataTypeEnum.Double) {
						Double v = BitConverter.ToDouble(messageBuffer.Read(offset + headerSize, dataLength), 0);
						System.Diagnostics.Debug.Assert(dataLength == 8);
						return v;
					} else if (header.Type == DataTypeEnum.String) {
						// The length field gives the exact UTF-8 byte count, so the string is
						// decoded without looking for a terminator.
						String v = ToString(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.DateTime) {
						// ToDateTime reads 8 bytes of ticks at the start of the slice and ignores
						// the length argument.
						DateTime v = ToDateTime(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.NodeAddress) {
						int b = 0;
						byte[] p = messageBuffer.Read(offset + headerSize, dataLength);
						// The bytes are in writer order: bus, node type, then node id.
						NodeAddress n = new NodeAddress((CanBusID)p[b], (NodeType)p[b + 1], p[b + 2]);
						return n;
					} else if (header.Type == DataTypeEnum.NodeType) {
						byte[] p = messageBuffer.Read(offset + headerSize, dataLength);
						NodeType nodetype = (NodeType)p[0];
						return nodetype;
					} else if (header.Type == DataTypeEnum.ByteArray) {
						byte[] v = messageBuffer.Read(offset + headerSize, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.Int16Array) {
						Int16[] v = ToInt16Array(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.Int32Array) {
						Int32[] v = ToInt32Array(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.Int64Array) {
						Int64[] v = ToInt64Array(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.UInt16Array) {
						UInt16[] v = ToUInt16Array(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.UInt32Array) {
						UInt32[] v = ToUInt32Array(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.UInt64Array) {
						UInt64[] v = ToUInt64Array(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.FloatArray) {
						float[] v = ToFloatArray(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.DoubleArray) {
						Double[] v = ToDoubleArray(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.ListString) {
						List<string> v = ToListString(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.ListIntArray) {
						List<Int32[]> v = ToListIntArray(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.ListShortArray) {
						List<Int16[]> v = ToListShortArray(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.ListUShortArray) {
						List<UInt16[]> v = ToListUShortArray(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.ListDoubleArray) {
						List<double[]> v = ToListDoubleArray(messageBuffer.Read(offset + headerSize, dataLength), 0, dataLength);
						return v;
					} else if (header.Type == DataTypeEnum.CaptureSegment) {
						// The payload is itself a string segment holding XML, so it is decoded
						// recursively and then deserialized into a DaqCaptureSeg.
						string xml = (string)FromSegment(messageBuffer, offset + headerSize, out dataLength);
						DaqCaptureSeg cs = FromXMLString<DaqCaptureSeg>(xml);

						return (cs);
					} else if (header.Type == DataTypeEnum.DaqRTOSResultStructs) {
						List<DaqRTOSResultData> rList = new List<DaqRTOSResultData>();
						offset += headerSize;
						// The end of the records is this start offset plus the outer header's
						// Length. The loop stops once offset reaches or passes that end.
						double endOffset = offset;
						// The record header is 2+2+4+2+1+1 = 12 bytes, matching the order
						// ToSegment writes the fields in.
						int structHeaderSize = 12;

						while (offset < (endOffset + header.Length)) {
							DaqRTOSResultData r = new DaqRTOSResultData();
							byte[] structHeader = messageBuffer.Read(offset, structHeaderSize);
							int headerOffset = 0;
							r.ResultType = (CaptureResultType)BitConverter.ToUInt16(structHeader, headerOffset);
							headerOffset += sizeof(UInt16);
							r.DataLength = BitConverter.ToUInt16(structHeader, headerOffset);
							headerOffset += sizeof(UInt16);

							// Get the Header structures
							DaqResultHeader.ResultsHeader tmpHeader = new DaqResultHeader.ResultsHeader();
							tmpHeader.timeStamp = BitConverter.ToUInt32(structHeader, headerOffset);
							headerOffset += sizeof(UInt32);
							tmpHeader.frameNumber = BitConverter.ToUInt16(structHeader, headerOffset);
							headerOffset += sizeof(UInt16);
							tmpHeader.unused = structHeader[headerOffset++];
							tmpHeader.programIndex = structHeader[headerOffset++];
							r.Header = tmpHeader;

							// headerOffset is now 12, so offset moves past the record header onto
							// the raw data, which is DataLength bytes long.
							offset += headerOffset;
							r.Data = messageBuffer.Read(offset, r.DataLength);
							offset += r.DataLength;

							rList.Add(r);
						}

						return rList;
					} else if (header.Type == DataTypeEnum.AnalyzedFeatures) {
						offset += headerSize;
						double endOffset = offset;
						List<AnalyzedFeatures> afList = new List<AnalyzedFeatures>();

						while (offset < (endOffset + header.Length)) {
							// Reads each item's 2-byte length prefix, then hands exactly that many
							// bytes to MessagePack.
							int dataLen = BitConverter.ToUInt16(messageBuffer.Read(offset, 2), 0);
							offset += sizeof(UInt16);
							AnalyzedFeatures af = ByteArrayToObject<AnalyzedFeatures>(messageBuffer.Read(offset, dataLen), 0);
							afList.Add(af);
							offset += dataLen;
						}

						return afList;
					} else if (header.Type == DataTypeEnum.AxisLocations) {
						List<AxisLocation> axisLocationList = ByteArrayToObject<List<AxisLocation>>(messageBuffer.Read(offset + headerSize, dataLength), 0);

						return axisLocationList;
					} else if (header.Type == DataTypeEnum.FdmlList) {
						List<Fdml> fdmlDataList = ByteArrayToObject<List<Fdml>>(messageBuffer.Read(offset + headerSize, dataLength), 0);

						return fdmlDataList;
					} else if (header.Type == DataTypeEnum.XMLColorList) {
						List<XMLColor> xmlColorList = ByteArrayToObject<List<XMLColor>>(messageBuffer.Read(offset + headerSize, dataLength), 0);

						return xmlColorList;
					} else if (header.Type == DataTypeEnum.CollectedSamples) {
						CollectedSamples cs = new CollectedSamples();
						offset += headerSize;
						// Nested segments are read until this end. Each one is decoded by a
						// recursive call that also returns its size.
						int endOffset = offset + dataLength;
						bool done = false;

						// Only the 4-byte type code is peeked here; the recursive FromSegment call
						// reads the full header and the payload.
						while ((offset < endOffset) && !done && (messageBuffer.Length >= offset + headerSize)) {
							int bytesAdded = 0;
							header.Type = (DataTypeEnum)BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);

							if (header.Type == DataTypeEnum.CaptureSegment) {
								cs.Segment = (DaqCaptureSeg)FromSegment(messageBuffer, offset, out bytesAdded);
							} else if (header.Type == DataTypeEnum.DaqRTOSResultStructs) {
								cs.DaqRTOSResultData = (List<DaqRTOSResultData>)FromSegment(messageBuffer, offset, out bytesAdded);
							} else if (header.Type == DataTypeEnum.AnalyzedFeatures) {
								cs.AnalyzedFeatures = (List<AnalyzedFeatures>)FromSegment(messageBuffer, offset, out bytesAdded);
							} else if (header.Type == DataTypeEnum.DaqDpaResultList) {
								cs.DpaResults = (List<DaqDpaResult>)FromSegment(messageBuffer, offset, out bytesAdded);
							} else if (header.Type == DataTypeEnum.DaqDmaResult) {
								cs.DmaResult = (DaqDmaResult)FromSegment(messageBuffer, offset, out bytesAdded);
							} else if (header.Type == DataTypeEnum.DaqDvaResultList) {
								cs.DvaResults = (List<DaqDvaResult>)FromSegment(messageBuffer, offset, out bytesAdded);
							} else if (header.Type == DataTypeEnum.Null) {
								// A Null member is decoded only to learn its size and skip it,
								// which leaves that member of the result at its default.
								FromSegment(messageBuffer, offset, out bytesAdded);
							} else {
								// An unknown type code ends the loop early, and the members filled
								// so far are returned.
								done = true;
							}

							offset += bytesAdded;
						}

						return cs;
					} else if (header.Type == DataTypeEnum.Alert) {
						offset += headerSize;
						Alert alert = new Alert();
						// Subsystem and Code are read as 4-byte integers, so the writer's fields
						// must be 4 bytes wide to keep the string segments aligned.
						alert.Subsystem = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
						offset += 4;
						alert.Code = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
						offset += 4;
						int dataSize;
						// The first call's dataSize moves offset to the Detail segment. The size
						// of the Detail segment is not needed afterwards.
						alert.Message = (String)FromSegment(messageBuffer, offset, out dataSize);
						offset += dataSize;
						alert.Detail = (String)FromSegment(messageBuffer, offset, out dataSize);

						return alert;
					} else if (header.Type == DataTypeEnum.DaqDpaResultList) {
						offset += headerSize;
						List<DaqDpaResult> dpaResults = new List<DaqDpaResult>();
						int resultCount = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
						offset += 4;
						// Each item needs at least 12 bytes of integers plus two segment headers,
						// which caps the count. For example, with an 8-byte header a 60-byte
						// payload allows (60-4)/28 = 2 items.
						if (resultCount < 0 || resultCount > (dataLength - 4) / (12 + 2 * headerSize)) {
							throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
								"Data is not correct for FromSegment");
						}

						for (int count = 0; count < resultCount; count++) {
							DaqDpaResult dpaResult = new DaqDpaResult();

							dpaResult.NumPings = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
							offset += 4;
							dpaResult.FrequencyLength = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
							offset += 4;
							dpaResult.NumChannels = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
							offset += 4;
							int dataSize;
							dpaResult.Image = (float[])FromSegment(messageBuffer, offset, out dataSize);
							offset += dataSize;
							dpaResult.DNNInputs = (float[])FromSegment(messageBuffer, offset, out dataSize);
							offset += dataSize;

							dpaResults.Add(dpaResult);
						}

						return dpaResults;
					} else if (header.Type == DataTypeEnum.DaqDvaResultList) {
						offset += headerSize;
						List<DaqDvaResult> dvaResults = new List<DaqDvaResult>();
						// fixed and variable lengths
						int resultCount = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
						offset += 4;
						// Each item needs at least 8 bytes, a dropIndex and a byte count, which
						// caps how many the payload can hold. For example, a 36-byte payload
						// allows (36-4)/8 = 4.
						if (resultCount < 0 || resultCount > (dataLength - 4) / 8) {
							throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
								"Data is not correct for FromSegment");
						}

						for (int count = 0; count < resultCount; count++) {
							DaqDvaResult dvaResult = new DaqDvaResult();
							dvaResult.dropIndex = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
							offset += 4; // dropindex doesn't serialize anything so we need to skip the 0 length

							int envelopesByteCount = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
							offset += 4; // offset should be pointing to the start of the serialized envelopes
							// The byte count from the stream must be non-negative and must fit in
							// what remains of the buffer before it is used as a read length.
							if (envelopesByteCount < 0 || envelopesByteCount > messageBuffer.Length - offset) {
								throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
									"Data is not correct for FromSegment");
							}

							dvaResult.envelopes = ToListFloatArray(messageBuffer.Read(offset, envelopesByteCount), 0, envelopesByteCount);
							offset += envelopesByteCount;

							dvaResults.Add(dvaResult);
						}

						return dvaResults;
					} else if (header.Type == DataTypeEnum.DaqDmaResult) {
						offset += headerSize;
						int resultCount = BitConverter.ToInt32(messageBuffer.Read(offset, 4), 0);
						offset += 4;
						// Each image is a nested segment of at least one header, which caps the
						// count at (payload - 4) / header size.
						if (resultCount < 0 || resultCount > (dataLength - 4) / headerSize) {
							throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
								"Data is not correct for FromSegment");
						}
						// The result is constructed with the count, and each slot of image is then
						// filled by index from the nested list segments.
						DaqDmaResult result = new DaqDmaResult(resultCount);

						for (int count = 0; count < resultCount; count++) {
							int bytesAdded = 0;
							result.image[count] = (List<UInt16[]>)FromSegment(messageBuffer, offset, out bytesAdded);
							offset += bytesAdded;
						}

						return result;
					} else if (header.Type == DataTypeEnum.AxisSpeedInfo) {
						List<AxisSpeedInfo> asi = ByteArrayToObject<List<AxisSpeedInfo>>(messageBuffer.Read(offset + headerSize, dataLength), 0);
						return asi;
					} else {
						// An unknown type code is rejected. bytesUsed has already been set to the
						// segment's full size at this point.
						throw new CoreException(ErrorCode.DATA_TYPE_NOT_SUPPORTED, SubsystemCode.RPC_SYSTEM, "Data type not supported");
					}
				}
			}
		}

		/// <summary>
		/// The string is encoded as UTF-8 with no length prefix or terminator, so the length must
		/// travel separately, as the segment header does.
		/// </summary>
		public static byte[] GetBytes(string str) {
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			return bytes;
		}

		/// <summary>
		/// count is a byte count, not a character count; a multi-byte character uses more than one
		/// byte of it.
		/// </summary>
		public static string ToString(byte[] bytes, int offset, int count) {
			string str = System.Text.Encoding.UTF8.GetString(bytes, offset, count);
			return str;
		}

		/// <summary>
		/// Returns a separate copy, so later changes to the caller's array do not reach the
		/// serialized bytes.
		/// </summary>
		public static byte[] GetBytes(byte[] parameters) {
			byte[] bytes = new byte[parameters.Length];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// This and the following overloads copy the raw element memory in native byte order. The
		/// size is the element count times the element width, e.g. 3 Int16 values give 6 bytes.
		/// </summary>
		public static byte[] GetBytes(Int16[] parameters) {
			byte[] bytes = new byte[parameters.Length * 2];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes(Int32[] parameters) {
			byte[] bytes = new byte[parameters.Length * 4];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes(Int64[] parameters) {
			byte[] bytes = new byte[parameters.Length * 8];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes(UInt16[] parameters) {
			byte[] bytes = new byte[parameters.Length * 2];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes(UInt32[] parameters) {
			byte[] bytes = new byte[parameters.Length * 4];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes(UInt64[] parameters) {
			byte[] bytes = new byte[parameters.Length * 8];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes(float[] parameters) {
			byte[] bytes = new byte[parameters.Length * 4];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes(Double[] parameters) {
			byte[] bytes = new byte[parameters.Length * 8];
			Buffer.BlockCopy(parameters, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static byte[] GetBytes( List<string> parameters )
		{
			// The metadata holds one length per string and is serialized at the front of the
			// result, so the string data starts at meta.Size().
			ListMetaData meta = new ListMetaData(parameters.Count);
			meta.Lengths = new int[parameters.Count];
			int byteCount = meta.Size();
			int offset = meta.Size();
			//for each string record its length in UTF8 and calculate the total
			for (int i=0; i<meta.Lengths.Length; i++) {
				// Lengths are stored as UTF-8 byte counts, not character counts; for example "é"
				// takes 2 bytes. ToListString relies on this to slice the data.
				int utf8CharCount = Encoding.UTF8.GetByteCount(parameters[i]);
				meta.Lengths[i] = utf8CharCount;
				byteCount += utf8CharCount;
			}
			byte[] bytes = new byte[byteCount];
			// The metadata is written first into the already-sized array, and the string bytes are
			// then placed after it in list order.
			meta.Serialize(bytes);

			//now copy the data in for all the strings
			for (int i=0; i<meta.Lengths.Length; i++) {
				string s = parameters[i];
				if (s != null) {
					Encoding.UTF8.GetBytes( s, 0, s.Length, bytes, offset);
					offset += meta.Lengths[i];
				}
			}
			return bytes;
		}

		/// <summary>
		/// Packs a list of arrays as metadata followed by each array's raw bytes, in list order.
		/// Unlike the string form, the stored lengths are element counts, and ToListArray
		/// multiplies them back by elementSize.
		/// </summary>
		public static byte[] GetBytes<T>(List<T[]> parameters, int elementSize )
		{
			ListMetaData meta = new ListMetaData(parameters.Count);
			meta.Lengths = new int[parameters.Count];
			// The size is the total element count times the width plus the metadata. For example,
			// Int16 arrays of 3 and 5 elements give 16 data bytes plus meta.Size().
			byte[] bytes = new byte[ parameters.Sum(x => x.Length) * elementSize + meta.Size()];
			int offset = meta.Size();
			for (int i = 0; i < meta.Lengths.Length; i++) {
				// Each length is stored as an element count, not a byte count.
				meta.Lengths[i] = parameters[i].Length;
			}

			meta.Serialize( bytes);

			foreach (var array in parameters) {
				if (array != null) {
					// Each array's bytes follow the previous one's with no separator, so the
					// stored lengths are the only record of where one array ends.
					Buffer.BlockCopy(array, 0, bytes, offset, array.Length * elementSize);
					offset += array.Length * elementSize;
				}
			}
			return bytes;
		}

		public static byte[] GetBytes(List<Int32[]> parameters) {
			return GetBytes<Int32>(parameters, 4);
		}

		public static byte[] GetBytes(List<Int16[]> parameters) {
			return GetBytes<Int16>(parameters, 2);
		}

		public static byte[] GetBytes(List<UInt16[]> parameters) {
			return GetBytes<UInt16>(parameters, 2);
		}

		public static byte[] GetBytes(List<double[]> parameters) {
			return GetBytes<double>(parameters, 8);
		}
		public static byte[] GetBytes(List<float[]> parameters) {
			return GetBytes<float>(parameters, 4);
		}

		/// <summary>
		/// Packs obj with the MessagePack serializer for T. A null obj gives null rather than an
		/// empty array.
		/// </summary>
		public static byte[] ObjectToByteArray<T>(object obj) {
			if (obj == null)
				return null;
			using (var stream = new MemoryStream()) {
				var serializer = MsgPack.Serialization.MessagePackSerializer.Get<T>();
				serializer.Pack( stream, obj);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Copies the requested slice into a fresh stream, rewinds it and unpacks a T. A dataLength
		/// of -1 means everything from offset to the end of arrBytes.
		/// </summary>
		public static T ByteArrayToObject<T>(byte[] arrBytes, int offset, int dataLength = -1) {
			T deserialized = default(T);
			using (var stream = new MemoryStream()) {
				// With the default of -1 the length is everything after offset, for example 50 -
				// 10 = 40 bytes.
				if (dataLength == -1) {
					dataLength = arrBytes.Length - offset;
				}

				stream.Write(arrBytes, offset, dataLength);
				stream.Seek(0, SeekOrigin.Begin);

				var serializer = MessagePackSerializer.Get<T>();
				deserialized = serializer.Unpack(stream);
			}

			return deserialized;
		}

		/// <summary>
		/// Ticks are written as 8 bytes in native order, and ToDateTime reads them back.
		/// </summary>
		public static byte[] GetBytes(DateTime dateTime) {
			return BitConverter.GetBytes(dateTime.Ticks);
		}

		/// <summary>
		/// The element count is count / elementSize, so extra trailing bytes are dropped. For
		/// example, 10 bytes with 4-byte elements give 2 elements and the last 2 bytes are ignored.
		/// </summary>
		public static T[] ToArray<T>(int elementSize, byte[] bytes, int offset, int count) {
			// test to make sure the length is right.
			T[] p = new T[count / elementSize];

			// If the source is too short for the whole copy, nothing is copied and the array comes
			// back filled with default values instead of throwing.
			if (bytes.Length >= (offset + (p.Length * elementSize))) {
				Buffer.BlockCopy(bytes, offset, p, 0, p.Length * elementSize);
			}

			return p;
		}
		public static byte[] ToByteArray(byte[] bytes, int offset, int count) {
			return ToArray<byte>(1, bytes, offset, count);
		}

		public static Int16[] ToInt16Array(byte[] bytes, int offset, int count) {
			return ToArray<Int16>(2, bytes, offset, count);
		}

		public static Int32[] ToInt32Array(byte[] bytes, int offset, int count) {
			return ToArray<Int32>(4, bytes, offset, count);
		}

		public static Int64[] ToInt64Array(byte[] bytes, int offset, int count) {
			return ToArray<Int64>(8, bytes, offset, count);
		}

		public static UInt16[] ToUInt16Array(byte[] bytes, int offset, int count) {
			return ToArray<UInt16>(2, bytes, offset, count);
		}

		public static UInt32[] ToUInt32Array(byte[] bytes, int offset, int count) {
			return ToArray<UInt32>(4, bytes, offset, count);
		}

		public static UInt64[] ToUInt64Array(byte[] bytes, int offset, int count) {
			return ToArray<UInt64>(8, bytes, offset, count);
		}

		public static float[] ToFloatArray(byte[] bytes, int offset, int count) {
			return ToArray<float>(4, bytes, offset, count);
		}

		public static double[] ToDoubleArray(byte[] bytes, int offset, int count) {
			return ToArray<double>(8, bytes, offset, count);
		}

		/// <summary>
		/// Reads the ListMetaData prefix, then cuts one array per stored length, taken as an
		/// element count, from the bytes that follow. If no metadata can be read, an empty list is
		/// returned.
		/// </summary>
		public static List<T[]> ToListArray<T>(int elementSize, byte[] bytes, int offset, int count) { 
			List<T[]> list = new List<T[]>();
			// The metadata is read from the same bytes and range that the list data follows, so
			// offset moves past meta.Size() before the first array.
			ListMetaData meta = ListMetaData.DeserializerMeta(bytes, offset, count);
			if (meta != null) {
				offset += meta.Size();
				for (int i = 0; i < meta.ListCount; i++) {
					int length = meta.Lengths[i];
					// The long multiplication keeps a large stored length from overflowing int
					// before it is compared with the bytes that remain.
					if (length < 0 || (long)length * elementSize > bytes.Length - offset) {
						throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
							"Data is not correct for list");
					}
					T[] p = new T[length];
					int numBytes = length * elementSize;
					Buffer.BlockCopy(bytes, offset, p, 0, numBytes);
					offset += numBytes;
					list.Add(p);
				}
			}
			return list;
		}

		public static List<Int32[]> ToListIntArray(byte[] bytes, int offset, int count) {
			return ToListArray<Int32>(4, bytes, offset, count);
		}

		public static List<Int16[]> ToListShortArray(byte[] bytes, int offset, int count) {
			return ToListArray<Int16>(2, bytes, offset, count);
		}

		public static List<UInt16[]> ToListUShortArray(byte[] bytes, int offset, int count) {
			return ToListArray<UInt16>(2, bytes, offset, count);
		}


		public static List<double[]> ToListDoubleArray(byte[] bytes, int offset, int count) {
			return ToListArray<double>(8, bytes, offset, count);
		}

		public static List<float[]> ToListFloatArray(byte[] bytes, int offset, int count) {
			return ToListArray<float>(4, bytes, offset, count);
		}

		/// <summary>
		/// Uses the same metadata layout as ToListArray, but the stored lengths are UTF-8 byte
		/// counts, as GetBytes(List&lt;string&gt;) writes them.
		/// </summary>
		public static List<string> ToListString(byte[] bytes, int offset, int count) {

			List<string> list = new List<string>();
			ListMetaData meta = ListMetaData.DeserializerMeta(bytes, offset, count);

			if (meta != null) {
				offset += meta.Size();
				for (int i = 0; i < meta.ListCount; i++) {
					int offsetAmount = meta.Lengths[i];
					if (offsetAmount < 0 || offsetAmount > bytes.Length - offset) {
						throw new CoreException(ErrorCode.DATA_FORMAT_ERROR, SubsystemCode.RPC_SYSTEM,
							"Data is not correct for list");
					}
					// The char buffer is sized by the byte count, which is always enough because
					// UTF-8 yields no more characters than bytes. Only charCount characters are
					// kept.
					char[] c = new char[offsetAmount];
					int charCount = Encoding.UTF8.GetChars(bytes, offset, offsetAmount, c, 0);
					offset += offsetAmount;
					list.Add(new String(c, 0, charCount));
				}
			}

			return list;
		}

		/// <summary>
		/// Exactly 8 bytes at offset are read as ticks and count is not used, so the DateTime Kind
		/// comes back unspecified.
		/// </summary>
		public static DateTime ToDateTime(byte[] bytes, int offset, int count) {
			var dt = System.BitConverter.ToInt64(bytes, offset);
			return new DateTime(dt);
		}

		/// <summary>
		/// Parses the UTF-8 text in the given range as an enum member name of enumType, the same
		/// form ToXMLString writes for enums.
		/// </summary>
		public static Enum ToGivenEnum(Type enumType, byte[] bytes, int offset, int count) {
			string serialized_enum = System.Text.Encoding.UTF8.GetString(bytes, offset, count);

			return (Enum)Enum.Parse(enumType, serialized_enum);
		}

		/// <summary>
		/// Concatenates the arrays in argument order into one array sized from the sum of their
		/// lengths.
		/// </summary>
		public static byte[] Combine(params byte[][] arrays) {
			byte[] rv = new byte[arrays.Sum(a => a.Length)];
			int offset = 0;
			foreach (byte[] array in arrays) {
				if (array != null) {
					Buffer.BlockCopy(array, 0, rv, offset, array.Length);
					offset += array.Length;
				}
			}
			return rv;
		}

		/// <summary>
		/// Copies count bytes starting at offset into a new array. Buffer.BlockCopy throws if that
		/// range runs past the source.
		/// </summary>
		public static byte[] SubArray(byte[] sourceBuffer, int offset, int count) {
			byte[] rv = new byte[count];

			Buffer.BlockCopy(sourceBuffer, offset, rv, 0, count);

			return rv;
		}

		/// <summary>
		/// Returns false with an empty string for an empty list. Otherwise every entry is followed
		/// by a newline, so ["a","b"] gives "a\nb\n" and true.
		/// </summary>
		public static bool CombineErrorList(List<string> errorList, out string errorString) {
			errorString = string.Empty;
			bool returnVal = false;

			if (errorList.Count > 0) {
				StringBuilder sbuild = new StringBuilder();
				errorList.ForEach(err => sbuild.Append(err + "\n"));
				errorString = sbuild.ToString();
				returnVal = true;
			}

			return returnVal;
		}

		/// <summary>
		/// Builds the row letters plus a 1-based column number. For example, row 1 and column 11
		/// give "B12".
		/// </summary>
		public static string GetWellNameString(int row, int col) {
			string wellName = GetWellRowString(row);

			// The column is stored 0-based and shown 1-based, which is the reverse of the "- 0x31"
			// step in ParseCol.
			col+=1; //factory row and column indexes are 0 based

			wellName += col.ToString();

			return wellName;
		}

		/// <summary>
		/// Zero-based row to letters. Rows 0 to 25 give "A" to "Z"; from 26 on, a prefix letter is
		/// added, so 26 gives "AA" and 27 gives "AB".
		/// </summary>
		public static string GetWellRowString(int row) {
			string rowFactor = "";

			// For 27, factor is 1, so the prefix is 'A' - 1 + 1 = 'A', and 27 % 26 = 1 then adds
			// 'B'.
			int factor = row / 26;
			if (factor > 0) {
				rowFactor = ((char)('A' - 1 + factor % 26)).ToString();
			}

			rowFactor += ((char)('A' + row % 26)).ToString();

			return rowFactor;
		}

		/// <summary>
		/// Reads the leading letters of a well name as a zero-based row, the reverse of
		/// GetWellRowString, and ignores whatever follows. An empty name or one that does not start
		/// with a letter throws ArgumentException.
		/// </summary>
		public static int ParseRow(string name) {
			string errorMessage = "Invalid well " + name + ". ";
			if (name.Length < 1) {
				throw new ArgumentException(errorMessage);
			}
			int row = 0;
			if (IsAlpha(name.Substring(0, 1))) {
				// The letter is upper-cased and 0x41 ('A') is subtracted, so "c" gives 2.
				row = name.Substring(0, 1).ToUpper().ToCharArray()[0] - 0x41;
				name = name.Substring(1);

				while (name.Length > 0 && IsAlpha(name.Substring(0, 1))) {
					// Each extra letter shifts by 26 with a +1 offset. For "AB": (0 + 1) * 26 + 1
					// = 27, matching GetWellRowString(27).
					row = (row + 1) * 26 + (name.Substring(0, 1).ToUpper().ToCharArray()[0] - 0x41);
					name = name.Substring(1);
				}
			} else {
				throw new ArgumentException(errorMessage + " must start with character value.");
			}
			return row;
		}
		/// <summary>
		/// Skips the row letters the same way ParseRow reads them and converts the digits that
		/// follow to a zero-based column. A name with no character after the letters that IsNumber
		/// accepts throws.
		/// </summary>
		public static int ParseCol(string name) {
			string errorMessage = "Invalid well " + name + ". ";
			string orig = name;
			if (name.Length < 1) {
				throw new ArgumentException(errorMessage);
			}
			int col = 0;
			int row = 0;
			if (IsAlpha(name.Substring(0, 1))) {
				row = name.Substring(0, 1).ToUpper().ToCharArray()[0] - 0x41;
				name = name.Substring(1);

				while (name.Length > 0 && IsAlpha(name.Substring(0, 1))) {
					row = (row + 1) * 26 + (name.Substring(0, 1).ToUpper().ToCharArray()[0] - 0x41);
					name = name.Substring(1);
				}
				if (name.Length > 0 && IsNumber(name.Substring(0, 1))) {
					// Subtracting 0x31 ('1') makes the first digit zero-based, so '1' gives 0.
					col = name.Substring(0, 1).ToUpper().ToCharArray()[0] - 0x31;
					name = name.Substring(1);
				} else {
					throw new ArgumentException(string.Format("Well name [{0}] is missing row number.", orig));
				}
				if (name.Length > 0) {
					while (name.Length > 0 && IsNumber(name.Substring(0, 1))) {
						// Each further digit uses the same +1 offset scheme. For "B12": (0 + 1) *
						// 10 + 1 = 11, and for "A10": (0 + 1) * 10 - 1 = 9, the zero-based column
						// in both cases.
						col = (col + 1) * 10 + (name.Substring(0, 1).ToUpper().ToCharArray()[0] - 0x31);
						name = name.Substring(1);
					}
				}
			} else {
				throw new ArgumentException(errorMessage + "Well name must start with character value.");
			}
			return col;
		}

		/// <summary>
		/// True when the string holds no character outside a-z and A-Z. Callers pass one character
		/// at a time.
		/// </summary>
		private static bool IsAlpha(string strToCheck) {
			Regex objAlphaPattern = new Regex("[^a-zA-Z]");
			return !objAlphaPattern.IsMatch(strToCheck);
		}
		/// <summary>
		/// Accepts text made only of digits, '.' and '-', with at most one dot and at most one
		/// minus, that also matches the integer or decimal pattern below.
		/// </summary>
		private static bool IsNumber(string strNumber) {
			Regex notNumberPattern = new Regex("[^0-9.-]");
			Regex twoDotPattern = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
			Regex twoMinusPattern = new Regex("[0-9]*[-][0-9]*[-][0-9]*");
			// A decimal may begin with '-', '.', "-." or a digit and must end in at least one
			// digit. An integer is an optional leading '-' followed by digits.
			string validDecimalPattern = "^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
			string validIntPattern = "^([-]|[0-9])[0-9]*$";
			Regex numberPattern = new Regex("(" + validDecimalPattern + ")|(" + validIntPattern + ")");
			return !notNumberPattern.IsMatch(strNumber) && !twoDotPattern.IsMatch(strNumber) && !twoMinusPattern.IsMatch(strNumber) && numberPattern.IsMatch(strNumber);
		}

		/// table generated by pycrc program with parameters:
		///     model     = xmodem
		///     width     = 16
		///     poly      = 0x1021
		///     reflect   = 0
		///     xor-in    = 0x0000
		///     xor-out   = 0x0000
		///     slice-by  = 1

		private static int[] crc_table = { 0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
										   0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef };

		/// <summary>
		/// Computes the CRC over the first len bytes, four bits at a time, using the 16-entry
		/// table: the high nibble of each byte first, then the low nibble. The CRC starts at 0, and
		/// len must not exceed data.Count.
		/// </summary>
		public static UInt16 CalculateCrc16(List<byte> data, int len) {
            int offset = 0;
            int crc = 0x00;

            for (offset = 0; offset < len; offset++) {
                // The top four bits of the 16-bit CRC are XORed with the byte's high nibble to
                // choose a table entry, and the CRC is then shifted left by four.
                int tmp_ulCrc = (crc >> 12) ^ (data[offset] >> 4);
                crc = crc_table [tmp_ulCrc & 0x0F] ^ (crc << 4);
                // The second step XORs with the whole byte, but the & 0x0F on the next line keeps
                // only its low nibble.
                tmp_ulCrc = (crc >> 12) ^ data [offset];
                crc = crc_table [tmp_ulCrc & 0x0F] ^ (crc << 4);
            }
            // crc is never masked inside the loop, so bits above 16 pile up. Only bits 12 to 15
            // feed the table index, and this final mask keeps the low 16 bits, so those extra bits
            // do not change the result.
            return ((UInt16)(crc & 0xFFFF));
        }

		/// <summary>
		/// Computes the CRC over the whole list.
		/// </summary>
		public static UInt16 CalculateCrc16(List<byte> data) {
			return CalculateCrc16(data,data.Count);
		}
	}
}
