/*
 * Groups digital input sensors under one sensor entry, holding the list of switches and a flag for
 * whether the group raises events. Sensors join either through the constructor's list or one at a
 * time through AddDigitalSensor, which rejects an exact repeat of both name and ID.
 */
using Mirovex.Core.Interface.Attributes;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ParentNode("DIO Groups", (int)Data.CoreImageIndexEnum.SwitchGroup)]
    public class SwitchGroup : Sensor
    {
        /// <summary>
        /// Min is an alias for Unknown, with value 0.
        /// </summary>
        [DataContract]
        public enum State
        {
            [EnumMember]
            Unknown,
            [EnumMember]
            Open,
            [EnumMember]
            Closed,
            [EnumMember]
            Fault,
            [EnumMember]
            Min = Unknown
        }


        /// <summary>
        ///     List of switches in this switch group
        /// </summary>
        [ParentNode("Digital Inputs", (int)Data.CoreImageIndexEnum.IO)]
        [DataMember]
        [XmlElement("DigitalSensors")]
        [Description("")]
        public List<DigitalSensor> DigitalSensors { get; set; }

        [DataMember]
        [XmlElement("EventsEnabled")]
        [Description("")]
        public bool EventsEnabled
        {
            get; set;
        }


        public SwitchGroup()
        {
            DigitalSensors = new List<DigitalSensor>();
            EventsEnabled = true;
        }

        /// <summary>
        /// The passed list is copied, so later changes to the caller's list do not reach the group,
        /// though the sensor objects themselves are shared. EventsEnabled is not set here and stays
        /// false.
        /// </summary>
        public SwitchGroup(string name, int id, List<DigitalSensor> switches)
            : base(name, id)
        {
            if (switches != null)
            {
                DigitalSensors = new List<DigitalSensor>(switches);
            }
            else
            {
                DigitalSensors = new List<DigitalSensor>();
            }
        }

        /// <summary>
        /// A duplicate needs both the same ID and the same name, compared case-sensitively. Adding
        /// ("Door", 3) twice throws, but adding ("Door", 3) and then ("Lid", 3) accepts both.
        /// </summary>
        public void AddDigitalSensor(string name, int id)
        {
            if (DigitalSensors == null)
            {
                DigitalSensors = new List<DigitalSensor>();
            }
            else if (DigitalSensors.Exists(x => x.ID == id && String.Equals(x.Name, name)))
            {
                throw new ArgumentException("Switch groups cannot contain duplicates");
            }

            DigitalSensors.Add(new DigitalSensor(name, id));
        }
    }
}
