/*
 * Node-kind identifiers held as const strings, which are copied into callers at compile time, so
 * changing one requires recompiling its users.
 */
namespace Mirovex.Core.Interface.Data
{
    public static class EventsNodes
    {
        public const string Motion = "M";
        public const string IO = "I";
        public const string SystemControlBoard = "S";
        public const string FluidicsController = "F";
        public const string Custom = "Custom";
    }
}
