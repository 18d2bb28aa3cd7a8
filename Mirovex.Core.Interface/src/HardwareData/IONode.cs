/*
 * Describes one IO node: its CAN address parts, stubbed flag, power and EMO behaviour, watchdog
 * event intervals, and the lists of digital inputs, analog outputs, leak sensors and analog
 * sensors it hosts. A new node starts stubbed with empty lists. Its Address is rebuilt from CanBus
 * and ID with the node type fixed to IO. The lookup helpers search those lists by exact name, and
 * HardwareDataCache reads the lists and Address to fill its peripheral caches.
 */
using Mirovex.Core.Interface.Attributes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [System.Serializable]
    [ParentNode(4)]
    [DataContract]
    public class IONode : Parameters
    {
        #region Attributes

        /// <summary>
        /// Exposed as data contract enum members so these names survive serialization.
        /// </summary>
        [DataContract]
        public enum DigitalInputNames
        {
            [EnumMember]
            EMO,
            [EnumMember]
            ESTOP
        }

        /// <summary>
        /// The Order values 1 to 4 fix CanBus, ID, Name and Stubbed as the sequence among the
        /// ordered data members.
        /// </summary>
        [DataMember(Order = 3)]
        [XmlElement("Name")]
        [Description("Name")]
        public override string Name { get; set; }

        [DataMember(Order = 4)]
        [Category("Admin")]
        [XmlElement("Stubbed")]
        [Description("If true, node is stubbed")]
        public override bool Stubbed { get; set; }

        [DataMember(Order = 1)]
        [Category("Node Address")]
        [XmlElement("CanBus")]
        [Description("The CAN bus the node is on")]
        public override CanBusID CanBus { get; set; }

        [DataMember(Order = 2)] 
        [Category("Node Address")]
        [XmlElement("ID")]
        [Description("ID used to reference device over the CAN network")]
        public override int ID { get; set; }

        /// <summary>
        /// Computed on each read and not marked as a data member, so it is never stored; changing
        /// CanBus or ID changes the address at once.
        /// </summary>
        [Category("Node Address")]
        public override NodeAddress Address { get { return new NodeAddress(CanBus, NodeType.IO, ID); } }
        #endregion //Attributes

        #region SystemSettings

        [DataMember]
        [Category("System Settings")]
        [XmlElement("PowerSwitchId")]
        [Description("ID of the system controllers' power switch that controls power to this IO Node")]
        public override int PowerSwitchId { get; set; }

        [DataMember]
        [Category("System Settings")]
        [XmlElement("TurnOffOnPowerFail")]
        [Description("If true, turn node off during power failure")]
        public override bool TurnOffOnPowerFail { get; set; }

        [DataMember]
        [Category("System Settings")]
        [XmlElement("TurnOffOnEMO")]
        [Description("If true, turn node off when Emergency Off is hit")]
        public override bool TurnOffOnEMO { get; set; }
        #endregion

        #region Watchdog Setpoints

        [DataMember]
        [Category("Set Points")]
        [XmlElement("WarningEventIntervalSeconds")]
        [Description("The rate at which to resend warning events, in seconds.")]
        public int WarningEventIntervalSeconds { get; set; }

        [DataMember]
        [Category("Set Points")]
        [XmlElement("ErrorEventIntervalSeconds")]
        [Description("The rate at which to resend warning events, in seconds.")]
        public int ErrorEventIntervalSeconds { get; set; }
        #endregion

        #region Sensors and Actuators
        [ParentNode("DigitalInputs", 4)]
        [Category("Sensors and Actuators")]
        [DataMember]
        [XmlElement("DigitalInputs")]
        [Browsable(true)]
        [Description("List of digital inputs use")]
        public List<DigitalSensor> DigitalInputs { get; set; }

        [ParentNode("Analog Outputs", 27)]
        [Category("Sensors and Actuators")]
        [DataMember]
        [XmlElement("AnalogOutputs")]
        [Browsable(true)]
        [Description("List of digital to analog outputs")]
        public List<AnalogOutput> AnalogOutputs { get; set; }

        [ParentNode("LeakSensors", 34)]
        [Category("Sensors and Actuators")]
        [DataMember]
        [XmlElement("LeakSensors")]
        [Browsable(true)]
        [Description("List of leak sensors available for use")]
        public List<LeakSensor> LeakSensors { get; set; }

        [ParentNode("Analog Sensors", 34)]
        [Category("Sensors and Actuators")]
        [DataMember]
        [Browsable(true)]
        [XmlElement("AnalogSensors")]
        [Description("Analog inputs available to the node")]
        public List<AnalogSensor> AnalogSensors { get; set; }
        #endregion

        #region Methods

        public IONode() : base()
        {
            Name = "";
            // New nodes start stubbed and unnamed, with error events resent every 30 seconds and
            // warnings every 60. The lists start empty so the lookups below can call Find on them.
            Stubbed = true;
            ErrorEventIntervalSeconds = 30;
            WarningEventIntervalSeconds = 60;
            DigitalInputs = new List<DigitalSensor>();
            AnalogOutputs = new List<AnalogOutput>();
            AnalogSensors = new List<AnalogSensor>();
            LeakSensors = new List<LeakSensor>();
        }

        /// <summary>
        /// Has no body, so calling it leaves the node unchanged.
        /// </summary>
        public void Init()
        {

        }

        public AnalogSensor GetAnalogSensor(string analogSensorName)
        {
            // Returns the first sensor whose Name matches with ordinal, case-sensitive equality,
            // or null when none does.
            return AnalogSensors.Find((AnalogSensor sensor) => sensor.Name == analogSensorName);
        }

        public DigitalSensor GetDigitalSensor(string digitilInputName)
        {
            // Same first-match-or-null lookup, over the digital input list.
            return DigitalInputs.Find(l => l.Name == digitilInputName);
        }

        public LeakSensor GetLeakSensor(string leakSensorName)
        {
            // Same first-match-or-null lookup, over the leak sensor list.
            return LeakSensors.Find(l => l.Name == leakSensorName);
        }

        public override string ToString()
        {
            // Returns Name, which the constructor sets to an empty string, so an unnamed node
            // prints as blank.
            return Name;
        }

        #endregion    // Methods
    }
}
