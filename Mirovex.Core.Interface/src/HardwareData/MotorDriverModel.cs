using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Enumerates the Motor driver devices. Defines the family of device protocol,
    /// </summary>
    [DataContract]
    public enum MotorDriverModel
    {
        /// <summary>
        /// TMC26 Motor driver family
        /// </summary>
        [EnumMember]
        TMC26 = 0,
        /// <summary>
        /// STEP_PULSE Motor driver family
        /// </summary>
        [EnumMember]
        STEP_PULSE,
        [EnumMember]
        TMC2209
    }
}
