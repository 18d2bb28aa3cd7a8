namespace Mirovex.Core.Interface.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime;
    /// <summary>
    /// Class containing a segment of a grouped array of bytes.
    /// </summary>
    public class MessageBufferSegment : IDisposable
    {
        /// <summary>
        /// Byte array containing "this" segment.
        /// </summary>
        public byte[] Buffer { get; private set; } = null;

        /// <summary>
        /// Keep track of how many bytes in the array are valid data.
        /// </summary>
        public int Length = 0;

        /// <summary>
        /// Constructs a MessageBufferSegment object.
        /// </summary>
        public MessageBufferSegment(int maxSize)
        {
            // The byte array is sized to maxSize, but only the first Length bytes hold data;
            // Length starts at 0.
            Buffer = new byte[maxSize];

            if (Buffer == null)
            {
                // We don't have enough memory for this buffer. Try it a few 
                // times - stepping through the process as we go
                Console.WriteLine("Failed to allocated MessageBufferSegment: try garbage collecting!");

                long heapSize = GC.GetTotalMemory(true);
                Console.WriteLine("GC heap size: {0}", heapSize);

                GC.Collect();
                GC.WaitForPendingFinalizers();

                heapSize = GC.GetTotalMemory(true);
                Console.WriteLine("GC heap size after compaction: {0}", heapSize);

                Buffer = new byte[maxSize];

                //If that didn't work, then we'll attempt to specifically
                //mark the heap (which we are likely using with these very 
                //large buffers) to compact on the next attempt. This
                //is a comparatively much more expensive operation, so we
                //only attempt it */
                if (Buffer == null)
                {
                    Console.WriteLine("Failed to allocated MessageBufferSegment: Try compacting large heap");
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

                    GC.Collect();

                    heapSize = GC.GetTotalMemory(true);
                    Console.WriteLine("After large heap compaction, GC heap size: {0}", heapSize);

                    Buffer = new byte[maxSize];
                }
            }
            if (Buffer == null)
            {
                // Give up
                throw new Exception("Failed to allocate MessageBufferSegment, even after garbage collection!");
            }

            Length = 0;
        }

        /// <summary>
        /// Frees the memory allocated to "this" byte array.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, Buffer is null and any later BlockCopy or Read throws.
            Buffer = null;
        }

        /// <summary>
        /// Makes a copy of a specific array.
        /// </summary>
        /// <param name="src">Array to be copied</param>
        /// <param name="srcOffset">Offset of array to be copied</param>
        /// <param name="dstOffset">Offset of array to be copied to</param>
        /// <param name="count">Number of items to be copied</param>
        /// <returns>Number of bytes actually copied</returns>
        public int BlockCopy(Array src, int srcOffset, int dstOffset, int count)
        {
            int toCopy = count;
            // If the write would run past the end of the array, the count is cut so the copy stops
            // at the last byte.
            if (toCopy + dstOffset > Buffer.Length)
            {
                // Truncate copy if size is exceeded
                toCopy = Buffer.Length - dstOffset;
            }
            // A null src copies nothing but still counts toCopy bytes as written, which reserves
            // space to be filled later.
            if (src != null)
            {
                // Copy array
                System.Buffer.BlockCopy(src, srcOffset, Buffer, dstOffset, toCopy);
            }

            // Update length of buffer segment
            if (dstOffset + toCopy > Length)
            {
                Length = dstOffset + toCopy;
            }
            // The caller compares this with count to learn how much of the source still has to go
            // to the next segment.
            return toCopy;
        }

        /// <summary>
        /// Reads in a chunk of data from the buffer for the specified segment offsets.
        /// </summary>
        /// <param name="segmentOffset">Offset into the segment at which to read</param>
        /// <param name="dest">Array to read data into</param>
        /// <param name="destOffset">Offset at which to write into the destination array</param>
        public int Read(int segmentOffset, byte[] dest, int destOffset)
        {
            int length = 0;
            // An offset at or past Length reads nothing and returns 0.
            if (segmentOffset < Length)
            {
                length = Length - segmentOffset;
                // The read is limited to whatever room is left in dest after destOffset.
                if (length > (dest.Length - destOffset))
                    length = dest.Length - destOffset;

                System.Buffer.BlockCopy(Buffer, segmentOffset, dest, destOffset, length);
            }
            return length;
        }

        /// <summary>
        /// Copies a chunk of this segment to the destination buffer.
        /// </summary>
        public int Read(int segmentOffset, MessageBuffer dest)
        {
            int length = 0;
            if (segmentOffset < Length)
            {
                length = Length - segmentOffset;
                // The rest of this segment is appended at the current end of dest; unlike the
                // array overload, no cap is applied here.
                dest.CopyTo(dest.Length, Buffer, segmentOffset, length);
            }
            return length;
        }
    }
}
