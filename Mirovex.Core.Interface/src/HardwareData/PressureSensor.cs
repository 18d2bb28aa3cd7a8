/*
 * A sensor with a kPa pressure threshold and separate event conditions for low and normal
 * pressure, plus a Low/High state enum. Both constructors end by calling Init, which sets the
 * threshold to 0 and both conditions to Never. The parameterless constructor also sets Name to an
 * empty string first.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    [System.Serializable]
    [DataContract]
    [ParentNode(38)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PressureSensor : Sensor
    {
        // Pressure sensor states (low or high pressure)
        [DataContract]
        public enum State
        {
            [EnumMember]
            Low,
            [EnumMember]
            High
        }

        /// <summary>
        /// Defaults to 0.0 through Init until configuration sets it.
        /// </summary>
        [DataMember]
        [XmlElement("ThresholdKpa")]
        [Description("The expected pressure in kPa.")]
        public double ThresholdKpa { get; set; }

        [DataMember]
        [XmlElement("PressureLowEventCondition")]
        [Description("Controls how events are generated when pressure is low.")]
        public EventConditionType PressureLowEventCondition { get; set; }

        [DataMember]
        [XmlElement("PressureNormalEventCondition")]
        [Description("Controls how events are generated when pressure is normal.")]
        public EventConditionType PressureNormalEventCondition { get; set; }

        //=================================================================== Methods ========================================
        #region Methods 

        #region Initializers
        public PressureSensor()
        {
            Name = "";
            Init();
        }

        public PressureSensor(string name, int id) : base(name, id)
        {
            Init();
        }

        /// <summary>
        /// Public, so it can be called later to reset the threshold and both event conditions to
        /// their defaults; Name and inherited members are left unchanged.
        /// </summary>
        public void Init()
        {
            ThresholdKpa = 0.0;
            PressureLowEventCondition = EventConditionType.Never;
            PressureNormalEventCondition = EventConditionType.Never;
        }
        #endregion //Initializers
        #region Overrides
        public override string ToString()
        {
            return Name;
        }
        #endregion //Overrides
        #endregion    // Methods
    }
}
