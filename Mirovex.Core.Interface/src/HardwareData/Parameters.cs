using Mirovex.Core.Interface.Attributes;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// A set of parameters used to configure a device
    /// </summary>    
    [Serializable]
    [DataContract]
    public abstract class Parameters
    {
        /// <summary>
        /// Configuration shared by every CAN node device: its bus, ID, power switch and shutdown
        /// behaviour.
        /// </summary>
        [DataMember]
        public const int MaxCanNodePowerSwitches = 12;

        /// <summary>
        /// The CAN address of the node
        /// </summary>
        public abstract NodeAddress Address { get; }
     
        /// <summary>
        /// The name of the device
        /// </summary>
        [DataMember(Order = 3)]
        [XmlElement("Name")]
        [Description("Name")]
        public virtual string Name { get; set; }

        /// <summary>
        /// The CAN bus the node is on
        /// </summary>
        [DataMember(Order = 1)]
        [XmlElement("CanBus")]
        [Description("The CAN bus the node is on")]
        public virtual CanBusID CanBus { get; set; }

        /// <summary>
        /// An ID (in addition to the node type) that is used to reference the node over the CAN bus
        /// </summary>
        [DataMember(Order = 2)]
        [XmlElement("ID")]
        [Description("ID used to reference device over the CAN network")]
        public virtual int ID { get; set; }

        /// <summary>
        /// If true, node is stubbed - i.e. in simulated mode
        /// </summary>
        [DataMember(Order = 4)]
        [XmlElement("Stubbed")]
        [Description("If true, node is stubbed")]
        public virtual bool Stubbed { get; set; }


        /// <summary>
        /// ID of the system controller's power switch that controls the power to this node
        /// </summary>
        [DataMember(Order = 5)]
        [XmlElement("PowerSwitchId")]
        [Description("ID of the system controller's power switch that controls power to this node")]
        public virtual int PowerSwitchId { get; set; }

        /// <summary>
        /// If true, the node will be turned off during an power failure; if false, 
        /// the device will remain on during the power failure.
        /// </summary>
        [DataMember(Order = 6)]
        [XmlElement("TurnOffOnPowerFail")]
        [Description("If true, turn node off during power failure")]
        public virtual bool TurnOffOnPowerFail { get; set; }

        /// <summary>
        /// If true, the node will be turned off when Emergency Off is hit; if false,
        /// the device will remain on when Emergency Off is hit
        /// </summary>
        [DataMember(Order = 7)]
        [XmlElement("TurnOffOnEMO")]
        [Description("If true, turn node off when Emergency Off is hit")]
        public virtual bool TurnOffOnEMO { get; set; }

        /// <summary>
        /// CanBusIndex is derived from CanBus, so it is excluded from XML and hidden from the grid
        /// to keep it from being stored or edited separately.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public int CanBusIndex { get { return NodeAddress.CanBusIDToCanBusIndex(CanBus); } }

        /// <summary>
        /// An ID and PowerSwitchId of -1 mark a record as unassigned, and Name "not set" shows this
        /// in the grid.
        /// </summary>
        public Parameters()
        {
            Name = "not set";
            ID = -1;
            PowerSwitchId = -1;
            // New nodes default to powering off on Emergency Off and on power failure; a node must
            // opt out explicitly to stay on.
            TurnOffOnEMO = true;
            TurnOffOnPowerFail = true;
            Stubbed = false;
        }

    }

}
