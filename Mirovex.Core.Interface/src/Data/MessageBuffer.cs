using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mirovex.Core.Interface.Data
{
    public class MessageBuffer : IDisposable
    {
        /// <summary>
        /// The max size that a message segment will be.
        /// </summary>
        public const int MaxSegmentSize = 80000;
        /// <summary>
        /// The memory segments that hold the data for this message.
        /// </summary>
        public List<MessageBufferSegment> Segments { get; private set; }
        /// <summary>
        /// The total length of the data in this message.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// The constructor for the message buffer class. Initializes the segments list and sets the total data's length to 0.
        /// </summary>
        public MessageBuffer()
        {
            Segments = new List<MessageBufferSegment>();
            Length = 0;
        }
        ~MessageBuffer()
        {
        }

        public void Dispose()
        {
            if (Segments != null)
            {
                foreach (var segment in Segments)
                {
                    segment.Dispose();
                }
            }
            Segments = null;
        }

        public int Add(byte[] array)
        {
            // The data is appended at the current end; the returned value is the offset where it
            // starts.
            int ret = Length;
            CopyTo(ret, array);
            return ret;
        }
        public int Add( byte[] array, int copyLen)
        {
            int ret = Length;
            CopyTo( Length, array, 0, copyLen);
            return ret;
        }

        /// <summary>
        /// Add a byte array into the message buffer, notice that header data is added before the byte array. If the byte array does not exist an NPE is thrown.
        /// </summary>
        /// <param name="type">The type of message data that is being added. see Data.DataTypes</param>
        /// <param name="data">The message data that is being added.</param>
        public void Add(DataTypeEnum type, byte[] data)
        {
            SegHeader headerSeg;
            headerSeg.Type = type;
            // The header is the 4-byte type followed by the 4-byte length, then the data.
            headerSeg.Length = data.Length;
            byte[] typeBytes = BitConverter.GetBytes((int)headerSeg.Type);
            byte[] lengthBytes = BitConverter.GetBytes(headerSeg.Length);
            Add(typeBytes, lengthBytes, data);
        }

        /// <summary>
        /// Add an array of byte arrays to the message buffer. Will ignore any arrays that are null.
        /// </summary>
        /// <param name="arrays">An array of byte arrays that will be copied as an array into the message buffer.</param>
        public void Add(params byte[][] arrays)
        {
            foreach (var array in arrays)
            {
                if (array != null)
                {
                    Add(array);
                }
            }
        }

        public int CopyTo(int bufferOffset, byte[] array)
        {
            return CopyTo(bufferOffset, array, 0, array.Length);
        }

        /// <summary>
        /// Copies length number of bytes from the given data array, starting at arrayOffset, into this buffer at bufferOffset.
        /// </summary>
        /// <param name="bufferOffset">The position in this buffer to start copying data to.</param>
        /// <param name="array">The data that is being copied from.</param>
        /// <param name="arrayOffset">The position in the array to start copying data from.</param>
        /// <param name="length">The number of bytes to copy.</param>
        /// <returns>The new offset of the destination buffer (bufferOffset + amount copied).</returns>
        public int CopyTo(int bufferOffset, byte[] array, int arrayOffset, int length)
        {
            int amountRemainingToCopy = length;
            while (amountRemainingToCopy != 0)
            {
                int segmentOffset = bufferOffset % MaxSegmentSize;
                int segmentIndex = bufferOffset / MaxSegmentSize;
                // Segments are created as needed up to the target index, so writing past the end
                // leaves the skipped range in new segments.
                while (segmentIndex >= Segments.Count)
                {
                    Segments.Add(new MessageBufferSegment(MaxSegmentSize));
                }
                // One segment copy may stop at a segment boundary; the loop continues in the next
                // segment. Example: 100 bytes at offset 79950 copy 50 bytes, then 50 more.
                int amountCopied = Segments[segmentIndex].BlockCopy(array, arrayOffset, segmentOffset, amountRemainingToCopy);
                bufferOffset += amountCopied;
                amountRemainingToCopy -= amountCopied;
                arrayOffset += amountCopied;
            }

            // Length only grows, so overwriting earlier bytes does not shrink it.
            if (bufferOffset > Length)
            {
                Length = bufferOffset;
            }

            return bufferOffset;
        }

        public int ReserveSpace(int size)
        {
            int ret = Length;
            // A null source reserves the space; the bytes are written later through UpdateHeader
            // or CopyTo.
            CopyTo(ret, null, 0, size);
            return ret;
        }

        public int ReserveDataHeader()
        {
            // 8 bytes: 4 for the type and 4 for the length.
            return ReserveSpace(SegHeader.HdrSize);
        }

        public void UpdateHeader(int offset, DataTypeEnum type, int length)
        {

            /// Serilalizing the segment header
            byte[] typeBytes = BitConverter.GetBytes((Int32)type);
            byte[] lengthBytes = BitConverter.GetBytes(length);

            // The header is written in place over the reserved bytes, so Length does not change.
            CopyTo(offset, typeBytes);
            CopyTo(offset + typeBytes.Length, lengthBytes);
        }

        public int Read(int messageOffset, byte[] dest)
        {
            int ret = 0;
            int read = 0;
            // Reading stops at the end of the data or when dest is full; the return value is the
            // number of bytes actually read.
            while (messageOffset < Length && read < dest.Length)
            {
                int segmentOffset = messageOffset % MaxSegmentSize;
                int segmentIndex = messageOffset / MaxSegmentSize;
                if (segmentIndex >= Segments.Count)
                {
                    throw new Exception(string.Format("CoreServer Message buffer missing segments, length: {0}, num segments: {1}", Length, Segments.Count));
                }
                int amountRead = Segments[segmentIndex].Read(segmentOffset, dest, read);
                ret += amountRead;
                messageOffset += amountRead;
                read += amountRead;
            }
            return ret;
        }
        public byte[] Read(int messageOffset, int length)
        {
            var ret = new byte[length];
            Read(messageOffset, ret);
            return ret;
        }
        public MessageBuffer ReadIntoMsgBuffer(int messageOffset, int length)
        {
            MessageBuffer ret = new Data.MessageBuffer();
            int read = 0;
            int segmentOffset = 0;
            // Reading stops after length bytes or at the end of this buffer.
            while (messageOffset < Length && read < length)
            {
                segmentOffset = messageOffset % MaxSegmentSize;
                int segmentIndex = messageOffset / MaxSegmentSize;
                if (segmentIndex >= Segments.Count)
                {
                    throw new Exception(string.Format("CoreServer Message buffer missing segments, length: {0}, num segments: {1}", Length, Segments.Count));
                }
                byte[] chunk = new byte[Math.Min(Math.Min(length - read, MaxSegmentSize - segmentOffset), Length - messageOffset)];
                int amountRead = Read(messageOffset, chunk);
                ret.Add(chunk, amountRead);
                read += amountRead;
                messageOffset += amountRead;
                segmentOffset += amountRead;
            }
            return ret;
        }
    }
}
