/*
 * Base for IO peripherals: adds a serialized NodeType and a computed Address built from that type
 * and the inherited CanBus and ID.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    [System.Serializable]
    [DataContract]
    public class IOPeripheralBase : Parameters
    {
        #region Constructors

        public IOPeripheralBase()
        {
        }

        #endregion //Constructors

        #region Attributes

        #region Node Address
        [DataMember]
        [Category("Node Address")]
        [XmlElement("NodeType"), Description("The node type to which this device belongs")]
        public virtual NodeType NodeType { get; set; }

        [Category("Node Address")]
        [XmlElement("NodeAddress")]
        public override NodeAddress Address
        {
            // Rebuilt on every read, so it always reflects the current CanBus, NodeType and ID;
            // there is no setter.
            get { return new NodeAddress(CanBus, NodeType, ID); }
        }

        #endregion

        #endregion //Attributes
    }
}
