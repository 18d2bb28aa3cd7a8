/*
 * An analog input with a threshold and an event priority; both constructors start with no
 * threshold set (NaN) and events set to Never.
 */
using Mirovex.Core.Interface.Attributes;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
namespace Mirovex.Core.Interface.HardwareData
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]

    public class PlateHeightSensor : AnalogInput
    {

        [DataMember]
        [XmlElement("EventPriority")]
        [Description("If true enables firing events when the threshold is crossed")]
        public EventConditionType EventPriority { get; set; }

        [DataMember]
        [XmlElement("Threshold")]
        [Description("")]
        public double Threshold { get; set; }


        public PlateHeightSensor() : base()
        {
            // Any less-than or greater-than comparison with NaN is false, so a reading is never
            // above or below an unset threshold.
            Threshold = double.NaN;
            EventPriority = EventConditionType.Never;
        }
        public PlateHeightSensor(string name, int id) : base(name, id)
        {
            // initializes threshold to unspecified value
            Threshold = double.NaN;
            EventPriority = EventConditionType.Never;
        }
    }

}
