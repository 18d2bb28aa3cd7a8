/*
 * A message header made of three int fields; HdrSize 12 matches their 3 × 4 bytes, and the Flags
 * field holds MessageHeaderFlags bits such as ResponseRequired = 1.
 */
using System;

namespace Mirovex.Core.Interface.Data
{
    [Flags]
    public enum MessageHeaderFlags : int
    {
        None = 0,
        ResponseRequired = 1
    }

    public struct MessageHeader
    {
        public const int HdrSize = 12;
        public int Length;
        public int SegCount;
        public int Flags;
    }
}
