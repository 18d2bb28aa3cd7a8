/*
 * Enumerates the display modes of a pattern; members take implicit values 0 to 6, so Static (0) is
 * the default.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public enum PatternModeType
    {
        [EnumMember]
        Static,
        [EnumMember]
        SlowBlinking,
        [EnumMember]
        FastBlinking,
        [EnumMember]
        SlowCycle,
        [EnumMember]
        FastCycle,
        [EnumMember]
        Morph,
        [EnumMember]
        Gradient,
    }
}
