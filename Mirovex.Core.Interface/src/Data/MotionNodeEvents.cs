/*
 * Holds the two-letter event codes of a motion node as string constants, with no parsing or lookup
 * of their own.
 */
namespace Mirovex.Core.Interface.Data
{
    public class MotionNodeEvents
    {
        public const string MotionComplete = "cc";
        public const string SegmentComplete = "pc";
        public const string Stall = "st";
        public const string Reset = "rs";
        public const string Overtemp = "ot";
        public const string GroundShortA = "as";
        public const string GroundShortB = "bs";
    }
}
