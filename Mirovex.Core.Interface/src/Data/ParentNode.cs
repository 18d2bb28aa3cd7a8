namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Image indexes (CoreImageIndexEnum) for ParentNode attributes.
    /// </summary>
    public static class ParentNode
    {
        public const int BiomollPosX_DrillDown = (int)CoreImageIndexEnum.Waveform;
    }
}
