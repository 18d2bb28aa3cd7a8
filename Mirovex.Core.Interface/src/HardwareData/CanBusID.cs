/*
 * Names CAN buses 0 to 2; Bus1, Main and Primary alias Can1 (0), and Secondary aliases Can3 (2).
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [DataContract]
    public enum CanBusID
    {
        [EnumMember]
        Can1 = 0,
        [EnumMember]
        Can2,
        [EnumMember]
        Can3,
        [EnumMember]
        Bus1 = Can1,
        [EnumMember]
        Main = Can1,
        [EnumMember]
        Primary = Can1,
        [EnumMember]
        Secondary = Can3,
    }
}
