using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;
using System.Collections.Generic;
using Mirovex.Core.Interface.Data;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// A IO Peripheral connected to a can bus node
    /// </summary>
    [Serializable]
    [DataContract]
    [ParentNode((int)Data.CoreImageIndexEnum.IO)]
    public class IOPeripheral : IOPeripheralBase
    {
        #region Data Contract

        /// <summary>
        /// Chooses whether the peripheral is reached through a CAN node or a serial port;
        /// CANBusNode is the default.
        /// </summary>
        [DataContract]
        public enum CommunicationType
        {
            [EnumMember]
            CANBusNode,
            [EnumMember]
            SerialPort,
            [EnumMember]
            SPI = CANBusNode
        }
    
        /// <summary>
        /// The name of the device
        /// </summary>
        [DataMember]
        [Category("Admin")]
        [XmlElement("Name")]
        [Description("Name")]
        public override string Name { get => base.Name; set => base.Name = value; }

        /// <summary>
        /// IOPeripheralType
        /// </summary>
        [DataMember]
        [Category("Admin")]
        [XmlElement("IOPeripheralType")]
        [Description("IOPeripheralType")]
        public virtual IOPeripheralType IOPeripheralType { get; set; }

        /// <summary>
        /// Type of the device communication port
        /// </summary>
        [DataMember]
        [Category("Admin")]
        [XmlElement("CommType")]
        [Description("The communication interface used by this peripheral. Normally a CAN Node.")]
        public virtual CommunicationType CommType { get; set; }


        /// <summary>
        /// If true, node is stubbed - i.e. in simulated mode
        /// </summary>
        [DataMember]
        [Category("Admin")]
        [XmlElement("Stubbed")]
        [Description("If true, device is in stub mode")]
        public override bool Stubbed { get => base.Stubbed; set => base.Stubbed = value; }

        /// <summary>
        /// The CAN bus the node is on
        /// </summary>
        [DataMember]
        [Category("Node Address")]
        [XmlElement("CanBus")]
        [Description("The CAN bus this node is on")]
        public override CanBusID CanBus { get => base.CanBus; set => base.CanBus = value; }

        /// <summary>
        /// An ID that is used to reference the node over the CAN bus
        /// </summary>
        [DataMember]
        [Category("Node Address")]
        [XmlElement("ID")]
        [Description("ID used to reference device over the CAN network")]
        public override int ID { get => base.ID; set => base.ID = value; }

        /// <summary>
        /// The type of the node
        /// </summary>
        [DataMember]
        [Category("Node Address")]
        public override NodeType NodeType { get; set; }

        /// <summary>
        /// The CAN address of the node
        /// </summary>
        [Category("Node Address")]
        public override NodeAddress Address { get => new NodeAddress(CanBus, NodeType, ID); }

        /// <summary>
        /// List of LEDs pattern for each LED pattern type (idle, running, error, warning...
        /// </summary>
        [ParentNode ("StatusPatterns", (int)Data.CoreImageIndexEnum.StatusPatternParameters)]
        [DataMember]
        [XmlArray("Patterns")]
        [Description("List of LEDs pattern for each LED pattern type (idle, running, error, warning...")]
        public List <LEDPattern> Patterns { get; set; }


        /// <summary>
        /// This value is written as an XML attribute rather than an element, unlike the other
        /// members; its default is 128, and the constructor leaves it unchanged.
        /// </summary>
        [XmlAttribute("TotalLEDsPerPattern")]
        [DataMember]
        [Category ("LED Pattern Status")]
        [Description("Total number of LEDs per Pattern")]
        public int TotalLEDsPerPattern { get; set; } = 128;


        /// <summary>
        /// For IO Nodes, the unique sensor ID as seen by the CAN Node
        /// </summary>
        [DataMember(Order = 1)]
        [Category("IO")]
        [XmlElement("IOPortID")]
        [Description("The unique sensor ID as seen by the CAN Node")]
        public int IOPortID { get; set; }

        /// <summary>
        /// The event type
        /// </summary>
        [DataMember(Order = 2)]
        [Category("IO")]
        [XmlElement("Event")]
        [Description("Define the type of IO")]
        public EventType Event { get; set; }

        /// <summary>
        /// If the AnalogIntegerOutOfRange is defined, it defines the maximum acceptable threshold.
        /// </summary>
        [DataMember(Order = 3)]
        [Category("IO")]
        [XmlElement("AnalogMaximum")]
        [Description("If the AnalogIntegerOutOfRange is defined, defines the maximum threshold")]
        public int AnalogMaximum { get; set; }

        /// <summary>
        /// If the AnalogIntegerOutOfRange is defined, it defines the minimum acceptable threshold.
        /// </summary>
        [DataMember(Order = 4)]
        [Category("IO")]
        [XmlElement("AnalogMinimum")]
        [Description("If the AnalogIntegerOutOfRange is defined, defines the minimum threshold")]
        public int AnalogMinimum { get; set; }


        /// <summary>
        /// For LCD types, specifies the number of character columns available
        /// </summary>
        [DataMember]
        [Category("Display Peripheral")]
        [XmlElement("CharacterColumns")]
        [Description("For LCD types, specifies the number of character columns available")]
        public int CharacterColumns { get; set; }

        /// <summary>
        /// For LCD types, specifies the number of character lines available
        /// </summary>
        [DataMember]
        [Category("Display Peripheral")]
        [XmlElement("CharacterRows")]
        [Description("For LCD types, specifies the number of character lines available")]
        public int CharacterRows { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// NodeType is set to IO here, and Address is built from it, so a record that is never
        /// reassigned always addresses an IO node.
        /// </summary>
        public IOPeripheral()
        {
            Name = "not set";
            // The ID defaults to 0 here, which replaces the base default of -1 that marks an ID as
            // unassigned.
            ID = 0;
            IOPeripheralType = IOPeripheralType.TRISTATE;
            CommType = CommunicationType.CANBusNode;
            NodeType = NodeType.IO;
            // An IOPortID of -1 marks the sensor port as unassigned.
            IOPortID = -1;
            Event = EventType.None;
            // The analog range defaults to 0 through 1024; these thresholds only matter when the
            // event is an analog out-of-range event.
            AnalogMaximum = 1024;
            AnalogMinimum = 0;
            CharacterColumns = 0;
            CharacterRows = 0;
        }

        /// <summary>
        /// Patterns is created only for LED arrays and only when it is missing, so any loaded
        /// patterns are kept and other peripheral types may still have a null list.
        /// </summary>
        public void Init ()
        {
            if (IOPeripheralType == IOPeripheralType.LED_ARRAY && Patterns == null)
            {
                Patterns = new List<LEDPattern>();
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Example: a record with CanBus A, ID 3 and Name "Door" shows as "A:3:Door".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}:{2}", CanBus, ID, Name);
        }
        #endregion



    }

}
