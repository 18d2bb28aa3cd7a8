/*
 * Serializable modes for LUT use, numbered Interpolate = 0 through Unknown = 5; because
 * Interpolate is 0, it is the default, not Unknown.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public enum LUTUse
    {
        [EnumMember]Interpolate,
        [EnumMember]ClipInterpolate,
        [EnumMember]Discrete,
        [EnumMember]Model,
        [EnumMember]Index,
        [EnumMember]Unknown
    }
}
