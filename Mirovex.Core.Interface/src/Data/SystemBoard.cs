using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace Mirovex.Core.Interface.Data
{
	/// <summary>
	/// Thresholds and limits for the system board.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SystemBoard
	{
		/// <summary>
		/// Battery voltage levels in volts, ordered failed 8.0 &lt; low 10.5 &lt; full 13.6 &lt;
		/// max 13.7. The disconnected level sits below all of them.
		/// </summary>
		public const double BATTERY_FULL_VOLTAGE = 13.6;
		public const double BATTERY_MAX_VOLTAGE = 13.7;
		public const double BATTERY_LOW_THRESHOLD = 10.5;
		public const double BATTERY_FAILED_VOLTAGE = 8.0;

		/// <summary>
		/// Voltage below which we assume battery is disconnected.
		/// </summary>
		public const double BATTERY_DISCONNECTED_VOLTS = 2.5;

		/// <summary>
		/// AutoLoad is written as an XML attribute on the SystemBoard element. The other settings
		/// are written as child elements.
		/// </summary>
		[DataMember]
		[XmlAttribute("AutoLoad")]
		[Description("True to automatically load nodes, false to leave them")]
		public bool AutoLoad { get; set; }

		/// <summary>
		/// Case temperature threshold. Above this level, system may switch to warning state.
		/// </summary>
		[DataMember]
		[Category("Thresholds")]
		[XmlElement("EnclosureTempThreshold")]
		[Description("The enclosure temperature warning threshold in C")]
		public int EnclosureTempThreshold { get; set; }

		/// <summary>
		/// Case temperature limit. Above this level, system may change to error state;
		/// </summary>
		[DataMember]
		[Category("Thresholds")]
		[XmlElement("EnclosureTempLimit")]
		[Description("The enclosure temperature limit in C")]
		public int EnclosureTempLimit { get; set; }

		/// <summary>
		/// Minimum fan speed in RPM to be considered working properly.
		/// </summary>
		[DataMember]
		[Category("Thresholds")]
		[XmlElement("FanSpeedRPMThresholdRPM")]
		[Description("Miniumum speed of fan in RPM to be considered working properly")]
		public int FanSpeedRPMThresholdRPM { get; set; }

		/// <summary>
		/// Debug only.
		/// </summary>
		[DataMember]
		[XmlElement("Stubbed")]
		[Description("The System board is stubbed")]

		public bool Stubbed { get; set; }

		/// <summary>
		/// Configuration of power LED.
		/// </summary>
		[DataMember]
		[XmlElement("PowerLed")]
		[Browsable(true)]
		[Description("List of power LED configurations")]
		public List<PowerLedScene> PowerLedScenes { get; set; }

		/// <summary>
		/// Number of seconds to use as the event interval duration.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("WarningEventIntervalSeconds")]
		[Description("The rate at which to resend warning events, in seconds.")]
		public int WarningEventIntervalSeconds { get; set; }

		/// <summary>
		/// Number of seconds to use as the event interval duration.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("ErrorEventIntervalSeconds")]
		[Description("The rate at which to resend warning events, in seconds.")]
		public int ErrorEventIntervalSeconds { get; set; }

		/// <summary>
		/// Controls how an event is generated when CaseTempState is Ok.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("CaseTempOkEventCondition")]
		[Description("Controls how events are generated when case temperature is normal.")]
		public EventConditionType CaseTempOkEventCondition { get; set; }

		/// <summary>
		/// Controls how an event is generated when CaseTempState is Warning.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("CaseTempWarningEventCondition")]
		[Description("Controls how events are generated when case tempearture is in the warning range.")]
		public EventConditionType CaseTempWarningEventCondition { get; set; }

		/// <summary>
		/// Controls how an event is generated when CaseTempState Error.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("CaseTempErrorEventCondition")]
		[Description("Controls how events are generated when the case temperature is in the error range.")]
		public EventConditionType CaseTempErrorEventCondition { get; set; }

		/// <summary>
		/// Controls how an event is generated when the FanState is Ok.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("FanOkEventCondition")]
		[Description("Controls how events are generated when the case fan is operating normally.")]

		public EventConditionType FanOkEventCondition { get; set; }

		/// <summary>
		/// Controls how an event is generated when the FanState is Error.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("FanErrorEventCondition")]
		[Description("Controls how events are generated when case fan is malfunctioning.")]

		public EventConditionType FanErrorEventCondition { get; set; }

		/// <summary>
		/// Controls how an event is generated when the voltage state is Ok.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("NodePowerOkEventCondition")]
		[Description("Controls how events are generated when a nodes power is OK.")]
		public EventConditionType NodePowerOkEventCondition { get; set; }

		/// <summary>
		/// Controls how an event is generated when the voltage state is Disconnected.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("NodePowerDicsconnectedEventCondition")]
		[Description("Controls how events are generated when a nodes power is disconnected.")]
		public EventConditionType NodePowerDicsconnectedEventCondition { get; set; }

		/// <summary>
		/// Controls how an event is generated when the voltage state is Error.
		/// </summary>
		[DataMember]
		[Category("Events")]
		[XmlElement("NodePowerErrorEventCondition")]
		[Description("Controls how events are generated when a nodes power is in error.")]

		public EventConditionType NodePowerErrorEventCondition { get; set; }

		/// <summary>
		/// Computed on every read and never stored. It has no setter and no DataMember, so neither
		/// serializer writes it. It always names node 0 of the SystemCtrl type on CAN bus 3.
		/// </summary>
		public NodeAddress Address => new NodeAddress(CanBusID.Can3, NodeType.SystemCtrl, 0);

		/// <summary>
		/// XmlSerializer runs this constructor, so elements missing from a file keep these
		/// defaults. DataContractSerializer does not run constructors. A member missing there is
		/// left at 0, false or null, so PowerLedScenes can come back null and the temperature
		/// limits can come back 0.
		/// </summary>
		public SystemBoard()
		{
			// The warning threshold (30 C) must stay below the error limit (40 C), or the warning
			// range is empty.
			EnclosureTempThreshold = 30;
			EnclosureTempLimit = 40;
			Stubbed = false;
			PowerLedScenes = new List<PowerLedScene>();
			AutoLoad = false;

			// FanSpeedRPMThresholdRPM is not set here and keeps its default of 0.
			WarningEventIntervalSeconds = 0;
			ErrorEventIntervalSeconds = 0;

			// Ok states raise an event only on transition. Warning and error states use periodic
			// conditions.
			CaseTempOkEventCondition = EventConditionType.OnTransition;
			CaseTempWarningEventCondition = EventConditionType.PeriodicWarning;
			CaseTempErrorEventCondition = EventConditionType.PeriodicError;
			FanOkEventCondition = EventConditionType.OnTransition;
			FanErrorEventCondition = EventConditionType.PeriodicError;
			NodePowerOkEventCondition = EventConditionType.OnTransition;
			NodePowerDicsconnectedEventCondition = EventConditionType.OnTransition;
			NodePowerErrorEventCondition = EventConditionType.PeriodicWarning;
		}

		/// <summary>
		/// Gives a fixed label in place of the type's full name.
		/// </summary>
		public override string ToString()
		{
			return "SystemBoard";
		}
	}
}
