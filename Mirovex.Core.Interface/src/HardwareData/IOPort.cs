using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Settings for one I/O port on a node. Several ports can share the same node address and are
    /// told apart by IOPortID.
    /// </summary>
    [Serializable, ParentNode(4), DataContract]
    public class IOPort : Parameters
    {
        /// <summary>
        /// CAN Bus location of the node
        /// </summary>
        [Category("Node Address"), DataMember(Order = 1), XmlElement("CanBus"), Description("The CAN bus the node is on")]
        public override CanBusID CanBus { get; set; }

        /// <summary>
        /// Nodal address for the node
        /// </summary>
        [Category("Node Address"), DataMember(Order = 2), XmlElement("ID"), Description("ID used to reference device over the CAN network")]
        public override int ID { get; set; }

        /// <summary>
        /// Node type of the node
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public NodeType NodeType { get; set; }

        /// <summary>
        /// Unlike Axis, the node type comes from the NodeType property, which is not serialized and
        /// is set to IO by the constructor.
        /// </summary>
        [Category("Node Address")]
        public override NodeAddress Address { get { return new NodeAddress(CanBus, NodeType, ID); } }

        [Category("Admin"), DataMember(Order = 1), XmlElement("Name"), Description("Name")]
        public override string Name { get; set; }

        [Category("Admin"), DataMember(Order = 2), XmlElement("Stubbed"), Description("If true, node is stubbed")]
        public override bool Stubbed { get; set; }

        /// <summary>
        /// Value returned for this port's input when Stubbed is true.
        /// </summary>
        [Category("Admin"), DataMember(Order = 3), XmlElement("StubbedInputValue"), Description("The input value to return if stubbed")]
        public double StubbedInputValue { get; set; }

        [Category("System Settings"), DataMember(Order = 1), XmlElement("PowerSwitchId"), Description("ID of the system controllers' power switch that controls power to this IO Node")]
        public override int PowerSwitchId { get; set; }

        [Category("System Settings"), DataMember(Order = 2), XmlElement("TurnOffOnPowerFail"), Description("If true, turn node off during power failure")]
        public override bool TurnOffOnPowerFail { get; set; }

        [Category("System Settings"), DataMember(Order = 3), XmlElement("TurnOffOnEMO"), Description("If true, turn node off when Emergency Off is hit")]
        public override bool TurnOffOnEMO { get; set; }


        /// <summary>
        /// Restricts the values that the port can except to a certain mapping. (Stock options are: Input, Discrete, etc.)
        /// </summary>
        [Category("IO"), DataMember(Order = 1), XmlElement("IOType"), Description("Define the type of IO")]
        public IOType IOType { get; set; }

        /// <summary>
        /// The unique ID of the physical port. (Not-logical index within the mapping)
        /// </summary>
        [Category("IO"), DataMember(Order = 1), XmlElement("IOPortID"), Description("The unique sensor ID as seen by the CAN Node")]
        public int IOPortID { get; set; }

        /// <summary>
        /// The Event Occurs when the IO port hits or leaves the threshold. (Stock options are: None, Hit, Leave, etc.)
        /// </summary>
        [Category("IO"), DataMember(Order = 2), XmlElement("Event"), Description("Define the type of IO")]
        public EventType Event { get; set; }

        /// <summary>
        /// If the enum is set to ANALOG_INPUT_OUT_OF_RANGE, then this represents the maximum acceptable value. Otherwise, it is ignored.
        /// </summary>
        [Category("IO"), DataMember(Order = 3), XmlElement("AnalogMaximum"), Description("If the AnalogIntegerOutOfRange is defined, defines the maximum threshold")]
        public int AnalogMaximum { get; set; }

        /// <summary>
        /// If the enum is set to ANALOG_INPUT_OUT_OF_RANGE, then this represents the minimum acceptable value. Otherwise, it is ignored.
        /// </summary>
        [Category("IO"), DataMember(Order = 4), XmlElement("AnalogMinimum"), Description("If the AnalogIntegerOutOfRange is defined, defines the minimum threshold")]
        public int AnalogMinimum { get; set; }

        /// <summary>
        /// This represents how often the particular port should request an input reading from the associated node. This isn't used for asynchronous transmission. 
        /// Readings are taken as frequently as possible when this is set to 0.
        /// </summary>
        [Category("IO"), DataMember(Order = 5), XmlElement("UpdateFrequencySeconds"), Description("How often to update control: 0 for no automatic updates, poll only")]
        public int UpdateFrequencySeconds { get; set; }

        /// <summary>
        /// IOPortID -1 marks a port with no physical port assigned. ID 0 is a default, not a
        /// sentinel.
        /// </summary>
        public IOPort()
        {
            Name = "not set";
            NodeType = NodeType.IO;
            ID = 0;
            IOType = IOType.TRISTATE;
            IOPortID = -1;
            Event = EventType.None;
            // The default analog range is 0 to 1024; it applies only to out-of-range analog
            // events.
            AnalogMaximum = 1024;
            AnalogMinimum = 0;
            // 0 turns off timed updates.
            UpdateFrequencySeconds = 0;
            StubbedInputValue = 0;
        }

        public override string ToString()
        {
            // Bus, node ID and name, as in "Can1:3:name".
            return string.Format("{0}:{1}:{2}", CanBus, ID, Name);
        }
    }
}
