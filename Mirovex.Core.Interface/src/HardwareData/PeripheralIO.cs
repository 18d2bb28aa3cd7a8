/*
 * Holds configuration for fluidics and pneumatics hardware, stored under a fixed file name, and
 * describes analog outputs as named, numbered sensors with a startup value and a unit label.
 * FluidicsPneumaticsIO owns one FluidicsController, which its constructor creates through Init so
 * a new object is not left without one.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    [Attributes.ZippedData]
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FluidicsPneumaticsIO : DataBase
    {
        /// <summary>
        /// The getter returns the constant below, so every instance reports the same file name
        /// whatever its contents.
        /// </summary>
        [Browsable(false)][XmlIgnore] public override string Filename { get { return FLUIDICS_PNEUMATICS_NAME; } }
        public const string FLUIDICS_PNEUMATICS_NAME = "FluidicsPneumaticsIO.cfg";


        [DataMember]
        [XmlElement("FluidicsController")]
        [Description("The available Fluidics Controller")]
        [ParentNode(31)]
        public FluidicsController FluidicsController { get; set; }

        public FluidicsPneumaticsIO()
        {
            Init();
        }

        /// <summary>
        /// A controller is built only when none is set, so calling Init again after one has been
        /// assigned or deserialized keeps the existing controller.
        /// </summary>
        public override void Init()
        {
            if (FluidicsController == null)
            {
                FluidicsController = new FluidicsController();
                FluidicsController.Init();
            }
        }
    }

    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AnalogOutput : Sensor
    {
        /// <summary>
        /// Name and ID are overridden only to pass through to Sensor while attaching the
        /// serialization and description attributes to them.
        /// </summary>
        [DataMember]
        [XmlElement("Name")]
        [Description("Sensors name")]
        public override string Name { get { return base.Name; } set { base.Name = value; } }

        [DataMember]
        [XmlElement("ID")]
        [Description("The outputs ID unique to the node it resides on")]
        public override int ID { get { return base.ID; } set { base.ID = value; } }

        [DataMember]
        [XmlElement("DefaultOutput")]
        [Description("Default value written at startup. Set to NaN to ignore")]
        public double DefaultOutput { get; set; }

        [DataMember]
        [XmlElement("Unit")]
        [Description("Optional field - does not effect functionality")]
        public string Unit { get; set; }

        /// <summary>
        /// DefaultOutput and Unit keep their type defaults here, 0.0 and null.
        /// </summary>
        public AnalogOutput()
        {
            Name = "AnalogOutput";
        }

        public AnalogOutput(string name, int id)
            : base(name, id)
        {
        }
    }
}
