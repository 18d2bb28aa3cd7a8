using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Enumerates types of Mirovex 2V pulsers.
    /// </summary>
    [DataContract]
    public enum AmplifierGain
    {
        /// <summary>
        /// 100 gain version, flows up to ~150 nL.     
        /// </summary>
        [EnumMember]
        Low = 0,
        /// <summary>
        /// 200 gain version, flows up to ~450 nL.
        /// </summary>
        [EnumMember]
        High,
        /// <summary>
        /// Unknown version.
        /// </summary>
        [EnumMember]
        Unknown,
        [EnumMember]
        NA = Unknown,
    }
}
