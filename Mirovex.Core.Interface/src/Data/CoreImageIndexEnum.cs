/*
 * Serializable index of core data image slots, where each member's position gives its integer,
 * from Default = 0 upward, ending in an end marker. Names for a parameter collection and for its
 * single item sit in adjacent pairs. Inserting a member anywhere shifts every later value by one.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    // Important: Do not change order of the emnus without updating CoreServer.cs function LoadCoreDataImages()
    public enum CoreImageIndexEnum
    {
        /// <summary>
        /// Default takes 0, so an unassigned field of this type reads as Default.
        /// </summary>
        [EnumMember]Default,
        [EnumMember]AxisParameters, [EnumMember]Axis,
        [EnumMember]IOParameters, [EnumMember]IO,
        [EnumMember]SystemBoardParameters, [EnumMember]SystemBoardParameter,
        [EnumMember]FDMLParameters, [EnumMember]FDMLParameter,
        [EnumMember]InstrumentEventTriggerParameters, [EnumMember]Event,
        [EnumMember]PathParameters, [EnumMember]PathParameter,
        [EnumMember]TeachpointParameters, [EnumMember]TeachpointParameter,
        [EnumMember]TransducerParameters, [EnumMember]TransducerParameter,
        [EnumMember]TransducerFrequencyResponse,
        [EnumMember]HealthCheck, [EnumMember]HealthCheckParemeters, [EnumMember]HealthCheckTolerance,
        [EnumMember]VersionParameters,
        [EnumMember]DataTriggers, [EnumMember]DataTrigger,
        [EnumMember]Bubbler,
        [EnumMember]RunLogLevelConfig, [EnumMember]RunLogOpConfig,
        [EnumMember]RFModule,
        [EnumMember]Pulser,
        [EnumMember]Waveform,
		[EnumMember]FocalSweep,
        [EnumMember]FluidicsController,
        [EnumMember]Pump,
        [EnumMember]Solenoid,
        [EnumMember]LeakSensor,
        [EnumMember]Float,
        [EnumMember]TFA, // Transducer Fluid Amplifier
        [EnumMember]TahoeIO,
        [EnumMember]PressureSensor,
        [EnumMember]SwitchGroups, [EnumMember]SwitchGroup,
        [EnumMember]HumiditySensor, [EnumMember]TemperatureSensor, [EnumMember]TemperatureSensors, [EnumMember]PlateHeightSensor,
        [EnumMember]NodeEvents, [EnumMember]LEDParameter, [EnumMember]StatusPatternParameters,
        /// <summary>
        /// Because it is last, its value equals the number of members declared before it, which
        /// makes it usable as a count or bound; new members belong above it.
        /// </summary>
        [EnumMember]LastCoreDataObjectNameEnum
    };
}
