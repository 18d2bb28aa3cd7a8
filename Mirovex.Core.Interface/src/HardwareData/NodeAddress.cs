using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    using Mirovex.Core.Daq;
    /// <summary>
	/// Holds the address of a single node on a CAN bus.
	/// </summary>
	[Serializable]
	[DataContract]
	public class NodeAddress
	{
		/// <summary>
		/// CAN bus on which this node was detected.
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("CanBus")]
		[Description("The CAN bus ID")]
		public CanBusID CanBus { get; set; }
		
		/// <summary>
		/// Type of Node, Motor, IO, System.
		/// For self-test and firmware burn.
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("NodeType")]
		[Description("The CAN node type")]
		public NodeType NodeType { get; set; }

		/// <summary>
		/// Node ID meaning depends on node type. For a motor,
		/// it is the axis number - 0 1 or 2. For IO Nodes, ID = 0
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("NodeId")]
		[Description("ID used to reference device over the CAN network")]
		public int NodeId { get; set; }

	    /// <summary>
        /// SPI device ID on which this node was detected.
        /// </summary>
        public SpiDeviceId SpiDeviceId
        {
            // Two CAN buses share one SPI device: the ID is integer-halved, so for example bus
            // indexes 2 and 3 both map to SPI device 1.
            get { return CanBusIDToSpiDeviceId(CanBus); }
        }

	    /// <summary>
        ///  write nice string line MCU1
        /// </summary>
        public override string ToString()
	    {
	        // Produces the bus, the type letter and the ID, for example "Can3 F2" for the fluidics
	        // controller.
	        return string.Format("{0} {1}{2}",CanBus, GetNodeTypeChar(), NodeId);
	    }
        
        /// <summary>
        /// Index of the CAN bus on which this node was detected.
        /// </summary>
        public int CanBusIndex
        {
            get { return CanBusIDToCanBusIndex(CanBus); }
        }

        /// <summary>
        /// Override to return the hash code for this addresss.
        /// </summary>
        /// <returns>the hash code as an integer.</returns>
        public override int GetHashCode()
        {
            // XOR of the three fields, consistent with Equals. Different addresses can collide,
            // which only affects hashing speed.
            return CanBus.GetHashCode() ^ NodeType.GetHashCode() ^ NodeId.GetHashCode();
        }

        /// <summary>
        /// Equality operator override.
        /// </summary>
        /// <param name="a">left side of the operand.</param>
        /// <param name="b">right side of the operand.</param>
        /// <returns>Indication whether or not left and right are equal.</returns>
        public static bool operator ==(NodeAddress a, NodeAddress b)
        {
            return Equals(a, b);
        }

        /// <summary>
        /// Inequality operator override.
        /// </summary>
        /// <param name="a">left side of the operand.</param>
        /// <param name="b">right side of the operand.</param>
        /// <returns>Indication whether or not left and right are not equal.</returns>
        public static bool operator !=(NodeAddress a, NodeAddress b)
        {
            return !Equals(a, b);
        }

        /// <summary>
        /// Static test for equality between two node addresses. 
        /// </summary>
        /// <param name="a">The first address.</param>
        /// <param name="b">The second address.</param>
        /// <returns>True if the two objects are equal, else false.</returns>
        public static bool Equals(NodeAddress a, NodeAddress b)
        {
            // The casts to object avoid calling the overloaded == operator, which would recurse
            // into this method.
            if ((object)a == null) return (object)b == null;
            else if ((object)b == null) return (object)a == null;
            else return a.CanBus == b.CanBus && a.NodeType == b.NodeType && a.NodeId == b.NodeId;
        }

        /// <summary>
        /// Test for equality between this and an another object. 
        /// </summary>
        /// <param name="o">An object to be compared to this.</param>
        /// <returns>True if the two objects are equal, else false.</returns>
        public override bool Equals(object o)
        {
            // A non-NodeAddress argument becomes null, so it is equal only when this instance is
            // also null, which never happens for an instance call; the result is false.
            return Equals(this, o as NodeAddress);
        }

        static public CanBusID SpiDeviceIdToPrimaryCanBusID(SpiDeviceId spiDeviceId)
        {
            // Returns the even, primary bus for an SPI device; the odd bus on the same device is
            // this value plus 1.
            return (CanBusID)((int)spiDeviceId * 2);
        }

        /// <summary>
        /// Static method to convert a CAN bus index to the corresponding CanBusID enumeration value.
        /// The file NodeControl.cs uses CAN bus indexes in order to access arrays indexed by CAN bus number.
        /// </summary>
        /// <param name="canBusIndex">the array index for a CAN bus; 0 or 1 for SPI 0; 2 or 3 for SPI 1, etc.</param>
        /// <returns></returns>
        static public CanBusID CanBusIndexToCanBusID(int canBusIndex)
        {
            // Bus indexes and CanBusID values map one to one, so this cast and
            // CanBusIDToCanBusIndex are exact inverses.
            return (CanBusID)canBusIndex;
        }

        /// <summary>
        /// Static method to convert a CAN bus ID enumeration vlaue to a CAN bus SPI device ID.
        /// </summary>
        /// <param name="canbus"></param>
        /// <returns></returns>
        static public SpiDeviceId CanBusIDToSpiDeviceId(CanBusID canbus)
        {
            return (SpiDeviceId)((int)canbus / 2);
        }

	    /// <summary>
	    /// Static method to convert a CAN bus ID enumeration vlaue to a CAN bus index.
	    /// </summary>
	    /// <param name="canbus"></param>
	    /// <returns></returns>
	    static public int CanBusIDToCanBusIndex(CanBusID canbus)
        {
            return (int)(canbus);
        }
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="canBus">The CAN bus the node is on</param>
		/// <param name="nodeType">The type of node</param>
		/// <param name="nodeId">The ID used by the node</param>
		public NodeAddress(CanBusID canBus, NodeType nodeType = NodeType.Master, int nodeId = 0)
		{
			CanBus = canBus;
			NodeType = nodeType;
			NodeId = nodeId;
        }

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="nodeAddress">An existing Node Address</param>
		public NodeAddress(NodeAddress nodeAddress)
		{
			CanBus = nodeAddress.CanBus;
			NodeType = nodeAddress.NodeType;
			NodeId = nodeAddress.NodeId;
		}

		/// <summary>
		/// Default Constructor
		/// </summary>
		public NodeAddress()
		{
			// The default address is Can1, with an Unknown node type and ID 0.
			CanBus = CanBusID.Can1;
			NodeType = NodeType.Unknown;
			NodeId = 0;
		}

        /// <summary>
        /// Gets a unique character for each type of node
        /// </summary>
        /// <returns>The node character</returns>
		public char GetNodeTypeChar()
		{
			// Any node type not listed below is shown as '?'.
			char nodeChar = '?';
			
			switch (NodeType)
			{
				case NodeType.Motor: nodeChar = 'M'; break;
				case NodeType.IO: nodeChar = 'I'; break;
				case NodeType.SystemCtrl: nodeChar = 'S'; break;
				case NodeType.FluidicsCtrl: nodeChar = 'F'; break;
			}

			return nodeChar;
		}
	
		/// <summary>
		/// Formats and returns the node name
		/// </summary>
		/// <returns></returns>
		public string GetNodeName()
		{
			var result = $"{CanBus} {NodeType}";

		    // System controller names omit the ID; other node types add ".ID", for example "Can3
		    // FluidicsCtrl.2".
		    if (NodeType != NodeType.SystemCtrl)
		    {
		        result += $".{NodeId}";
		    }

		    return result;
		}

        /// <summary>
        /// Gets the appropriate CAN trigger type for the DAQ
        /// </summary>
        /// <param name="canBus">The CAN bus to get the type for</param>
        /// <returns>A CAN trigger type</returns>
		public static PulserTriggerType GetDaqTriggerType(CanBusID canBus)
		{ 
			// Only Can1 and Can2 have a dedicated trigger; every other bus gets None.
			PulserTriggerType daqTriggerType = PulserTriggerType.None;
			switch (canBus)
			{
				case CanBusID.Can1:
					daqTriggerType = PulserTriggerType.GenericCan1;
					break;
				case CanBusID.Can2:
					daqTriggerType = PulserTriggerType.GenericCan2;
					break;
			}
			return daqTriggerType;
		}
	}
}
