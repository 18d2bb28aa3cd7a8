/*
 * Configuration for a two-state input: its name and ID, the state to report when stubbed or
 * simulated, which raw level counts as asserted, and how events are raised on each edge. The
 * nested State enum adds Unknown for a reading that is neither level.
 */
using System;
using Mirovex.Core.Interface.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
	[Serializable, DataContract]
	[ParentNode(4)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class DigitalSensor : Sensor
	{
		/// <summary>
		/// Reads and writes pass straight to Sensor's Name, so both views share one stored value;
		/// only the description attribute differs.
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("Name")]
		[Description("Sensor name")]
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}

		/// <summary>
		/// Like Name, this passes through to Sensor's ID, so both views share one stored value.
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("ID")]
		[Description("The sensor ID unique to the node it lives in")]
		public override int ID
		{
			get { return base.ID; }
			set { base.ID = value; }
		}

		[DataMember]
		[System.Xml.Serialization.XmlElement("SimulatedState")]
		[Description("The default input state to return when stubbed or during simulation")]
		public Boolean SimulatedState { get; set; }

		[DataMember(Order = 2)]
		[System.ComponentModel.Category("Admin")]
		[System.Xml.Serialization.XmlElement("Stubbed")]
		[Description("If true, node is stubbed")]
		public bool Stubbed { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("AssertedEventCondition")]
		[Description("Controls how events are generated when the digitial input is asserted.")]
		public EventConditionType AssertedEventCondition { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("DeAssertedEventCondition")]
		[Description("Controls how events are generated when the digitial input is de-asserted.")]
		public EventConditionType DeAssertedEventCondition { get; set; }

		[DataMember]
		[System.Xml.Serialization.XmlElement("ActiveHigh")]
		[Description("If true, the value of 1 reported by the node is interpreted as asserted, otherwise a value of 0 is consedered asserted.")]
		public Boolean ActiveHigh { get; set; }

		/// <summary>
		/// The numeric values are fixed, so Deasserted and Asserted match 0 and 1 and Unknown is 2.
		/// </summary>
		public enum State
		{
			[EnumMember]
			Deasserted = 0,
			[EnumMember]
			Asserted = 1,
			[EnumMember]
			Unknown = 2
		}

		/// <summary>
		/// Sensor's parameterless constructor runs first, giving the name "Sensor" and ID 0.
		/// SimulatedState keeps its default of false.
		/// </summary>
		public DigitalSensor()
		{
			ActiveHigh = true;
			AssertedEventCondition = EventConditionType.Never;
			DeAssertedEventCondition = EventConditionType.Never;
			Stubbed = false;
		}

		/// <summary>
		/// Only the name and ID are set here. ActiveHigh stays false and both event conditions keep
		/// the enum's default value, unlike with the parameterless constructor.
		/// </summary>
		public DigitalSensor(string name, int id) : base(name, id)
		{
		}

	}

}
