/*
 * Sensor configuration that extends an analog input with warning and error thresholds, a flag that
 * reverses the threshold direction, a monitoring timeout and a nested set of per-state event
 * settings. Both constructors leave both thresholds at NaN and create a fresh event settings
 * object. IsValueWithinRange checks a reading against the error threshold only.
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
	public class AnalogSensor : AnalogInput
	{
		[System.Xml.Serialization.XmlElement("WarningThreshold")]
		[Description("Specifies the limit at which to send a warning event when crossed"), DataMember]
		public double WarningThreshold { get; set; }

		[Description("Specifies the limit at which to send an err event when crossed"), DataMember]
		[System.Xml.Serialization.XmlElement("ErrorThreshold")]
		public double ErrorThreshold { get; set; }

		[Description(""), DataMember]
		[System.Xml.Serialization.XmlElement("InvertedThreshold")]
		public bool InvertedThreshold { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("MonitoringTimeoutMs")]
		[Description("")]
		public int MonitoringTimeoutMs { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("SensorEvents")]
		[Description("Specify how events to be sent for different sensor states")]
		[ParentNode("Events", 45)]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public AnalogSensorEvents SensorEvents { get; set; }

		public AnalogSensor()
		{
			ID = 0;
			Name = "AnalogSensor";
			Unit = "";
			Type = "Generic";
			// NaN marks a threshold as unset. Every comparison with NaN is false, so
			// IsValueWithinRange returns false for any value until ErrorThreshold is given a
			// number.
			WarningThreshold = double.NaN;
			ErrorThreshold = double.NaN;
			InvertedThreshold = false;
			SensorEvents = new AnalogSensorEvents();
		}

		/// <summary>
		/// Name and ID come from the base constructor. MonitoringTimeoutMs stays 0 with either
		/// constructor.
		/// </summary>
		public AnalogSensor(string name, int id) 
		: base(name, id)
		{
			Unit = "";
			Type = "Generic";
			WarningThreshold = double.NaN;
			ErrorThreshold = double.NaN;
			InvertedThreshold = false;
			SensorEvents = new AnalogSensorEvents();
		}

		public virtual Boolean IsValueWithinRange(double value)
		{
			// With ErrorThreshold 50 and no inversion, 49.9 is within range and 50 is not. When
			// inverted, 50 and above are within range and 49.9 is not. WarningThreshold plays no
			// part here.
			return InvertedThreshold ? (value >= ErrorThreshold) : (value < ErrorThreshold);
		}
	}
}
