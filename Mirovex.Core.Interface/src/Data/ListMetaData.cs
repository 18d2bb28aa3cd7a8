/*
 * Describes the layout of a list header in a byte buffer: a 4-byte list count followed by one
 * 4-byte length per list. The ints are copied in machine byte order.
 */
using System;

namespace Mirovex.Core.Interface.Data
{
    public class ListMetaData
    {
        public int[] Lengths;

        public int ListCount { get; set; }
        public ListMetaData(int listCount)
        {
            ListCount = listCount;
            Lengths = new int[listCount];
        }

        /// <summary>
        /// Header size in bytes, for example 3 lists give (3+1)*4 = 16.
        /// </summary>
        public int Size()
        {
            return ((Lengths.Length+1)*4);
        }

        /// <summary>
        /// dest must hold at least Size() bytes from index 0. The count goes at bytes 0 to 3 and
        /// the lengths follow.
        /// </summary>
        public void Serialize( byte[] dest)
        {
            byte[] ret;
            ret = new byte[Size()];
            int[] plc = new int[1];
            plc[0] = ListCount;
            Buffer.BlockCopy(plc, 0, dest, 0, 4);
            Buffer.BlockCopy(Lengths, 0, dest, 4, Lengths.Length * 4);
        }

        /// <summary>
        /// Reads the count at offset, then that many lengths right after it. A negative count makes
        /// the array allocation in the constructor throw.
        /// </summary>
        public static ListMetaData DeserializerMeta( byte[] bytes, int offset, int count)
        {
            ListMetaData ret = null;
            int plc = 0;
            plc = BitConverter.ToInt32(bytes, offset);
            ret = new ListMetaData(plc);
            offset += 4;
            if (plc > 0)
            {
                Buffer.BlockCopy(bytes, offset, ret.Lengths, 0, plc * 4);
            }
            return ret;
        }

    }
}
