using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Identifies the type of the quadrature encoder fitted to a particular axis
    /// </summary>
    [DataContract]
    public enum EncoderType
    {
        /// <summary>
        /// Encoder None.
        /// </summary>
        [EnumMember]
        NONE = 0,
        /// <summary>
        /// Encoder made by RLS Merilina.
        /// </summary>
        [EnumMember]
        LA11,
        /// <summary>
        /// Encoder made by RLS Merilina.
        /// </summary>
        [EnumMember]
        MHA8,
        /// <summary>
        /// Encoder made by Avago Technologies.
        /// </summary>
        [EnumMember]
        AMT212A,
        [EnumMember]
        BISSEncoder,
        [EnumMember]
        KU256
    }
}
