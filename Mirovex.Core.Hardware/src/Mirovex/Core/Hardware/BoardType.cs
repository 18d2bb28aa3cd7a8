namespace Mirovex.Core.Hardware.BoardType
{
    /// <summary>
    /// Board type as a node's version reply gives it. Unknown is the value of a board with no type
    /// set (BoardTypes.Invalid).
    /// </summary>
    public enum BoardType
    {
        Unknown = Mirovex.Core.Interface.HardwareData.BoardTypes.Invalid
    }
}
