/*
 * Declares two data-contract enums, EventConditionType and EventType, each with a zero member,
 * Never or None, that is the default of an unset field.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [DataContract]
    public enum EventConditionType
    {
        [EnumMember]
        Never = 0,
        [EnumMember]
        OnTransition,
        [EnumMember]
        PeriodicWarning,
        [EnumMember]
        PeriodicError,
    }

    [DataContract]
    public enum EventType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        DigitalRisingEdge,
        [EnumMember]
        DigitalFallingEdge,
        [EnumMember]
        AnalogIntegerOutOfRange,
    }
}
