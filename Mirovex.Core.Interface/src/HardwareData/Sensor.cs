/*
 * Base sensor configuration holding a name and an ID. Both are virtual, and DigitalSensor
 * overrides them. ToString returns the name, which is null if the two-argument constructor was
 * given null.
 */
using Mirovex.Core.Interface.Attributes;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
	[Serializable, DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Sensor
	{

        [DataMember]
        [System.Xml.Serialization.XmlElement("Name")]
        [Description("Name of this sensor")]
        public virtual string Name { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("ID")]
        [Description("The ID number assigned to this sensor")]
        public virtual int ID {get; set;}

        public Sensor()
        {
			Name = "Sensor";
			ID = 0;
	    }

	    public Sensor(string name, int id)
	    {
			Name = name;
			ID = id;
	    }

	    public override string ToString()
		{
		    return Name;
	    }

	}
}
