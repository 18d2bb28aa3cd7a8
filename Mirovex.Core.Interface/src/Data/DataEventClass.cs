namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Class number in the first field of a node event string, as in "S 0 0 SC1".
    /// </summary>
    public enum DataEventClass
    {
        IIPCSystemController = 0
    }
}
