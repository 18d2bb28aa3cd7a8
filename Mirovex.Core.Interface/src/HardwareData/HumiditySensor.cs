/*
 * Analog sensor whose unit and type are fixed by getter overrides. Values assigned through the
 * base setters are never returned when read through this class.
 */
using Mirovex.Core.Interface.Attributes;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
	[ParentNode("Humidity Sensors", 41)]
	[Serializable, DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class HumiditySensor : AnalogSensor
	{
		public override string Unit
		{
			get { return "%RH"; }
		}

		public override string Type
		{
			get { return "Humidity"; }
		}

		public HumiditySensor() 
			: base()
		{}

		public HumiditySensor(string name, int id) 
		: base(name, id){}
	}
}
