using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Enum that designates which type of limit switch is set to home or travel limit 
    /// </summary>
    public enum AxisTravelLimitSwitch
    {
        /// <summary>
        /// Axis Home switch
        /// </summary>
        [EnumMember]
        HOME = 0,

        /// <summary>
        /// End of travel for movements towards origin i.e. reverse
        /// </summary>
        [EnumMember]
        EOT_REVERSE = 1,

        /// <summary>
        /// End of travel for movements away from origin
        /// </summary>
        [EnumMember]
        EOT_FORWARD = 2,
    }
}
