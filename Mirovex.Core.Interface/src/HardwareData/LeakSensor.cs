using System.Runtime.Serialization;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
	/// <summary>
	/// Holds the configuration of a leak sensor
	/// </summary>
	[Serializable]
	[DataContract]
	[ParentNode(34)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class LeakSensor 
	{
		#region properties

		/// <summary>
		/// Name of the leakSensor as reflected in the user interface
		/// </summary>
		[DataMember(Order=1)] // call out the order so the XML serializer can read it more easily
		[System.Xml.Serialization.XmlElement("Name")]
		[Description("The name of the leak sensor")]
		public string Name { get; set; }
		
		/// <summary>
		/// The device ID used to identify this device to the IO Processor
		/// </summary>
		[DataMember(Order=2)]
		[System.Xml.Serialization.XmlElement("ID")]
		[Description("The ID of the leak sensor")]
		public int ID { get; set; }

		/// <summary>
		/// Controls how events are generated when a leak is detected.
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("LeakDetectedEventCondition")]
		[Description("Controls how events are generated when leak is detected.")]
		public EventConditionType LeakDetectedEventCondition { get; set; }

		/// <summary>
		/// Controls how events are generated when no leak is detected.
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("NoLeakDetectedEventCondition")]
		[Description("Controls how events are generated when no leak is detected.")]
		public EventConditionType NoLeakDetectedEventCondition { get; set; }
		
		#endregion

		#region datacontracts
		/// <summary>
		/// The possible states of the leak sensor 
		/// </summary>
		[DataContract]
		public enum State
		{
			/// <summary>Leak sensor is dry</summary>
			[EnumMember]
			Dry = 0,

			/// <summary>Leak sensor is wet</summary>
			[EnumMember]
			Wet = 1,

			[EnumMember]
			LeakDetected = Wet,

			[EnumMember]
			Detected = Wet,

			[EnumMember]
			NotDetected = Dry
		}
		#endregion 

		#region methods

		/// <summary>
		/// Constructor
		/// </summary>
		public LeakSensor()
		{
			// ID keeps its default of 0 here; instances created by this constructor are expected
			// to get their values from deserialization.
			Name = "";
			LeakDetectedEventCondition = EventConditionType.Never;
			NoLeakDetectedEventCondition = EventConditionType.Never;
		}

		/// <summary>
		/// Parameterized constructor. 
		/// </summary>
		/// <param name="name">Name of the leak sensor</param>
		/// <param name="id">ID of the leak sensor</param>
		public LeakSensor(string name, int id)
		{
			// Both constructors default the event conditions to Never, so a new sensor raises no
			// events until it is configured.
			Name = name;
			ID = id;
			LeakDetectedEventCondition = EventConditionType.Never;
			NoLeakDetectedEventCondition = EventConditionType.Never;
		}
		
		/// <summary>
		/// Returns the name of the leak sensor
		/// </summary>
		/// <returns>The leak sensor name</returns>
		public override string ToString()
		{
			return Name;
		}
		#endregion //methods
	}
}
