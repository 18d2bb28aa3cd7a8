/*
 * Enumerates instrument models with implicit values 0 to 5; MechSub is 0 and so the default.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [DataContract]
    public enum InstrumentType
    {
        [EnumMember]
        MechSub,
        [EnumMember]
        BreadBoardMassSpec,
        [EnumMember]
        MSxx,
        [EnumMember]
        E6xx,
        [EnumMember]
        E3xx,
        [EnumMember]
        E1xx   
    }
}
