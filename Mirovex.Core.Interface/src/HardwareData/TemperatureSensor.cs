/*
 * Analog sensor configuration that adds a sensor element type, which both constructors set to
 * UNKNOWN. Thresholds, events and all other settings come from AnalogSensor.
 */
using Mirovex.Core.Interface.Attributes;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.HardwareData
{
	[Serializable, DataContract]
	[ParentNode("Temperature Sensor", 42)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TemperatureSensor : AnalogSensor
	{

			[DataMember]
			[XmlElement("SensorType")]
			[Description("")]
			public TempSensorType SensorType { get; set; }
		
		[DataContract]
		public enum TempSensorType
		{
			[EnumMember]
			UNKNOWN,
			[EnumMember]
			Thermistor,
			[EnumMember]
			RTD
		}

		/// <summary>
		/// AnalogSensor's parameterless constructor runs first, so the name starts as
		/// "AnalogSensor".
		/// </summary>
		public TemperatureSensor()
		{
				SensorType = TempSensorType.UNKNOWN;
		}


		public TemperatureSensor(string name, int id) : base(name, id)
		{
				SensorType = TempSensorType.UNKNOWN;
		}
	}
}
