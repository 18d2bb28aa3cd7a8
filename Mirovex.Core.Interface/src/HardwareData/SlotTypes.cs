using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Identifies a slot channel (on an IO module).
    /// </summary>
    [DataContract]
    public enum SpiDeviceId
    {
        /// <summary>
        /// The Isolator is disconnected.
        /// </summary>
        [EnumMember]
        ISO = 0,
        /// <summary>
        /// Log Processor PCB.
        /// </summary>
        [EnumMember]
        Log = 1,
        /// <summary>
        /// End of SPI device list.
        /// </summary>
        [EnumMember]
        MaxSpiDevices = 2,
        [EnumMember]
        Left = ISO,
        [EnumMember]
        IOIsolation = ISO,
        [EnumMember]
        IO = ISO,
        [EnumMember]
        CDC = ISO,
        [EnumMember]
        Unknown = MaxSpiDevices
    }

    /// <summary>
    /// Tracing Options for SpiDevice class
    /// </summary>
    [DataContract]
    public enum SpiTraceOptions
    {
        /// <summary>
        /// These members have no EnumMember, so the data contract serializer will not send them.
        /// Flags can be ORed together, and Any = 0xFFFF covers the lower 16 bits.
        /// </summary>
        None = 0,
        Messages = 0x000001,
        Delivery = 0x000002,
        Registration = 0x000004,
        Signals = 0x000008,
        Any = 0x00FFFF
    }
}
