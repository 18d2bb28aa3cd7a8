/*
 * Gives each CAN node type a one-character code stored as its int value, with Master at 0. Casting
 * a node value to char yields its letter, and members from System onward are aliases of earlier
 * codes.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// CAN node types and a master one.
    /// </summary>
    [DataContract]
    public enum NodeType
    {
        [EnumMember]
        Master = 0,
        /// <summary>
        /// 'M' is stored as 77, so (char)NodeType.Motor is 'M' and (NodeType)'M' gives Motor back.
        /// </summary>
        [EnumMember]
        Motor = 'M',
        [EnumMember]
        IO = 'I',
        [EnumMember]
        SystemCtrl = 'S',
        [EnumMember]
        Custom = 'C',
        [EnumMember]
        Spy = 'Y',
        [EnumMember]
        Bootloader = 'B',
        [EnumMember]
        FluidicsCtrl = 'F',
        [EnumMember]
        TahoeIO = 'T',

        /// <summary>
        /// Unknown is the space character, 32, not 0; the zero default is Master, so an unset
        /// NodeType reads as Master.
        /// </summary>
        [EnumMember]
        Unknown = ' ',
        [EnumMember]
        Front = 'N',
        [EnumMember]
        Chiller = 'H',
        [EnumMember]
        Relay = 'R',
        [EnumMember]
        System = Master,
        [EnumMember]
        COMMON = Master,
        [EnumMember]
        Axis = Motor,
        [EnumMember]
        Motion = Motor,
        [EnumMember]
        TrinamicBoard = Motor,
        [EnumMember]
        IOController = IO,
        [EnumMember]
        PeripheralController = IO,
        [EnumMember]
        PERIPHERAL = IO,
        [EnumMember]
        SystemController = SystemCtrl,
        [EnumMember]
        SystemBoard = SystemCtrl,
        [EnumMember]
        Sensor = SystemCtrl,
        [EnumMember]
        FluidicsController = FluidicsCtrl,
        [EnumMember]
        Bootload = Bootloader,
        [EnumMember]
        UNDEFINED = Unknown,
    }
}
