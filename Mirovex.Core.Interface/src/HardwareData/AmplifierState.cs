/*
 * Flag set of amplifier conditions; Active is 0, meaning no bit set, so a value of 5 is SleepMode
 * plus ErrorFrequencyTooLow.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{

    [DataContract]
    [System.Flags]
    public enum AmplifierState
    {
        [EnumMember]
        Active = 0,
        [EnumMember]
        SleepMode = 1,
        [EnumMember]
        ErrorNegativeVoltage = 2,
        [EnumMember]
        ErrorFrequencyTooLow = 4,
        [EnumMember]
        ErrorSimultaneousPulses = 8
    }

}
