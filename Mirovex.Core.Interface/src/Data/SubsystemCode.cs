/*
 * Assigns each subsystem a base number; the distinct values run from 10000 to 33000 in steps of
 * 1000. Every member after User_SiteDefinition_UserDefined is an alias that reuses one of those
 * values under another spelling or name. Aliases compare equal to their target, so code that tests
 * a code by value accepts any of its names alike.
 */
namespace Mirovex.Core.Interface.Data
{
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Subsystem code indicating which subsystem generated an exception.
    /// </summary>
    [DataContract]
    public enum SubsystemCode
    {
        /// <summary>
        /// GENERAL is the lowest code; since no member is 0, default(SubsystemCode) matches no
        /// named member.
        /// </summary>
        [EnumMember]
        GENERAL = 10000,
        
        [EnumMember]
        LINUX_SYSTEM = 11000,
        [EnumMember]
        RTOS_SYSTEM = 12000,
        [EnumMember]
        MONO_SYSTEM = 13000,
        [EnumMember]
        IPC_SYSTEM = 14000,
        [EnumMember]
        RPC_SYSTEM = 15000,
        [EnumMember]
        MOTION_SYSTEM = 16000,
        [EnumMember]
        IO_SYSTEM = 17000,
        [EnumMember]
        FLUIDICS_SYSTEM = 18000,
        [EnumMember]
        DAQ_SYSTEM = 19000,
        [EnumMember]
        PATH_SYSTEM = 20000,
        [EnumMember]
        PLATE_CLASSIFICATION_SYSTEM = 21000,
        [EnumMember]
        USER_SCRIPT_SYSTEM = 22000,
        [EnumMember]
        PIC_COMM_SYSTEM = 23000,
        [EnumMember]
        NODE_LOADER_SYSTEM = 24000,
        [EnumMember]
        RF_SYSTEM = 25000,
        // Subsystem code placeholders for firmware boards
        [EnumMember]
        SYSTEM_BOARD_SYSTEM = 26000,
        [EnumMember]
        CONFIG_SYSTEM = 27000,
        [EnumMember]
        InstrumentController = 28000,
        [EnumMember]
        CDC = 29000,
        [EnumMember]
        Nested_Exception = 30000,
        [EnumMember]
        Device = 31000,
        [EnumMember]
        Emo_SubsystemCodes = 32000,
        [EnumMember]
        User_SiteDefinition_UserDefined = 33000,
        /// <summary>
        /// From here each member is an alias: AFE and CORE_PULSER both equal 19000. A switch cannot
        /// list them as separate cases, and Enum.ToString on 19000 may return any of the three
        /// names.
        /// </summary>
        [EnumMember]
        AFE = DAQ_SYSTEM,
        [EnumMember]
        CORE_PULSER = DAQ_SYSTEM,
        [EnumMember]
        Axis_SubsystemCodes = MOTION_SYSTEM,
        [EnumMember]
        Motion = MOTION_SYSTEM,
        [EnumMember]
        Motion_SubsystemCodes = MOTION_SYSTEM,
        /// <summary>
        /// motion and Motion differ only in case; C# keeps them as separate identifiers that share
        /// the value 16000.
        /// </summary>
        [EnumMember]
        motion = MOTION_SYSTEM,
        [EnumMember]
        INSTRUMENT_CONTROLLER_MOTION = MOTION_SYSTEM,
        [EnumMember]
        CONFIGFILE = CONFIG_SYSTEM,
        [EnumMember]
        INSTRUMENT_CONTROLLER_CONFIGURATION = CONFIG_SYSTEM,
        [EnumMember]
        Fluidics = FLUIDICS_SYSTEM,
        [EnumMember]
        FluidicsController = FLUIDICS_SYSTEM,
        [EnumMember]
        IO_SubsystemCodes = IO_SYSTEM,
        [EnumMember]
        IOPeripheral = IO_SYSTEM,
        [EnumMember]
        Pathing = PATH_SYSTEM,
        [EnumMember]
        pathing = PATH_SYSTEM,
        [EnumMember]
        RF_SubsystemCodes = RF_SYSTEM,
        /// <summary>
        /// Core and TOP both resolve to GENERAL, 10000.
        /// </summary>
        [EnumMember]
        Core = GENERAL,
        [EnumMember]
        TOP = GENERAL,
        /// <summary>
        /// Instrument and INSTRUMENT_CONTROLLER alias the base member InstrumentController, so both
        /// equal 28000.
        /// </summary>
        [EnumMember]
        Instrument = InstrumentController,
        [EnumMember]
        INSTRUMENT_CONTROLLER = InstrumentController,
    }
}
