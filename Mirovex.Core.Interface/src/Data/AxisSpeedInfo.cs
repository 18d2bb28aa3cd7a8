using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Describes the acceleration, deceleration and speed info for a single axis
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]

    public class AxisSpeedInfo
    {
        /// <summary>
        /// Name of axis
        /// </summary>
        [DataMember]
        public string axisName;

        /// <summary>
        /// Move speed
        /// </summary>
        [DataMember]
        public double speed;

        /// <summary>
        /// Acceleration rate
        /// </summary>
        [DataMember]
        public double accel;

        /// <summary>
        /// Deceleration rate
        /// </summary>
        [DataMember]
        public double decel;

        /// <summary>
        /// Class constructor with default axis info
        /// </summary>
        public AxisSpeedInfo()
        {
            // All three rates start at zero. axisName stays null until it is set.
            this.speed = this.accel = this.decel = 0;
        }

        /// <summary>
        /// Class constructor with named axis
        /// </summary>
        public AxisSpeedInfo(string AxisName) : this()
        {
            this.axisName = AxisName;
        }

        /// <summary>
        /// Class constructor with user speed, accel and decel values
        /// </summary>
        public AxisSpeedInfo(string AxisName, double sp, double ac, double dc)
        {
            // This overload does not chain to the default constructor, so every field is assigned
            // here.
            this.axisName = AxisName;
            this.speed = sp;
            this.accel = ac;
            this.decel = dc;
        }

    }
}
