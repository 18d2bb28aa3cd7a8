using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
	/// <summary>
	/// Per-state event rules for an analog sensor, one EventConditionType for each state.
	/// </summary>
	[Serializable, DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class AnalogSensorEvents
	{
		/// <summary>
		/// Specify if events should be sent when analog input under slection goes to normal
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("SensorNormal")]
		[Description("")]
		public EventConditionType SensorNormal { get; set; }

		/// <summary>
		/// Specify if events should be sent when analog input under slection goes to warning
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("SensorWarning")]
		[Description("")]
		public EventConditionType SensorWarning { get; set; }

		/// <summary>
		/// Specify if events should be sent when analog input under slection goes to error
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("SensorError")]
		[Description("")]
		public EventConditionType SensorError { get; set; }

		/// <summary>
		/// Specify if events should be sent when analog input under slection transitions between motions (normal->error, error->normal etc.)
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("SensorTransition")]
		[Description("")]
		public EventConditionType SensorTransition { get; set; }

		/// <summary>
		/// Specify if events should be sent when analog input under slection transitions to a state where it has lost signal/communication
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("SensorDisconnected")]
		[Description("")]
		public EventConditionType SensorDisconnected { get; set; }

		/// <summary>
		/// Every state starts at Never, so a new sensor raises no events until its rules are
		/// configured.
		/// </summary>
		public AnalogSensorEvents()
		{
			SensorNormal = EventConditionType.Never;
			SensorWarning = EventConditionType.Never;
			SensorError = EventConditionType.Never;
			SensorTransition = EventConditionType.Never;
			SensorDisconnected = EventConditionType.Never;
		}
	}
}
