using System.Runtime.Serialization;
namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Enumerated power status values.
    /// </summary>
    [DataContract]
    public enum PowerStatus
    {
        /// <summary>
        /// Power load status is undefined
        /// </summary>
        [EnumMember]
        Undefined = 0,
        /// <summary>
        /// Power is on
        /// </summary>
        [EnumMember]
        On,
        /// <summary>
        /// Power is off
        /// </summary>
        [EnumMember]
        Off,
        /// <summary>
        /// Nothing is connected to the motor connector
        /// </summary>
        [EnumMember]
        Open,
        /// <summary>
        /// The Motor connector is connected to a Motor board
        /// </summary>
        [EnumMember]
        NoLoad,
        /// <summary>
        /// An overcurrent was detected on the motor connector
        /// </summary>
        [EnumMember]
        Error,
        [EnumMember]
        PartiallyOn
    }
}
