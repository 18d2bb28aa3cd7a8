using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Defines the address of serial data records stored in the Log Processor
    /// EPROMs.  The X offset prefix corresponds to the EPROM (i.e. the part) 
    /// containing the actual record.
    /// </summary>
    [DataContract]
    public enum LogProcessorEpromIDs
    {
        /// <summary>
        /// The EPROM is fitted to the locigal process board (not each device).
        /// </summary>
        [EnumMember]
        OnBoard = -1,

        /// <summary>
        /// The EPROM is fitted to the amplifier.
        /// </summary>
        [EnumMember]
        Amplifier = 0,

        /// <summary>
        /// The EPROM is fitted to the pulse generator.
        /// </summary>
        [EnumMember]
        Pulser = 1,

        /// <summary>
        /// The EPROM is fitted to the transducer.
        /// </summary>
        [EnumMember]
        Transducer = 2
    }
}
