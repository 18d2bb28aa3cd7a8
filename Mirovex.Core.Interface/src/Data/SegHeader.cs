/*
 * Segment header holding a DataTypeEnum Type and int Length; HdrSize is fixed at 8.
 */
namespace Mirovex.Core.Interface.Data
{
    public struct SegHeader
    {
        public const int HdrSize = 8;

        public DataTypeEnum Type;
        public int Length;
    }
}
