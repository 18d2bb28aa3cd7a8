/*
 * Numbers board types for the data contract. Invalid is 0 and therefore the default, and the named
 * boards that follow run from 1 to 11.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Board Types identified in the CAN interface.
    /// </summary>
    [DataContract]
    public enum BoardTypes
    {
        [EnumMember]
        Invalid = 0,                
        [EnumMember]
        SystemController,
        [EnumMember]
        IOController,
        [EnumMember]
        LogProcessor,
        [EnumMember]
        StepperMotor,
        [EnumMember]
        IOModule,
        [EnumMember]
        FluidicsController,
        [EnumMember]
        CANPwrDistributer,
        [EnumMember]
        HarrierIO,
        [EnumMember]
        NecoIO,
        [EnumMember]
        RearIO,
        [EnumMember]
        FrontIO,

        /// <summary>
        /// Amplifier jumps to 128, so Pulser is 129 and Transducer 130; the values 12 to 127 have
        /// no name.
        /// </summary>
        [EnumMember]
        Amplifier = 128,
        [EnumMember]
        Pulser,
        [EnumMember]
        Transducer,    
    }
}
