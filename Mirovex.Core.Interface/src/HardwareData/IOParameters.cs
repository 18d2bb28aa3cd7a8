using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// The I/O port configuration, stored in the file named by IO_NAME.
    /// </summary>
    [Serializable, ZippedData, DataContract, TypeConverter(typeof(ExpandableObjectConverter))]
    public class IOParameters : DataBase
    {
        public const string IO_NAME = "ioPorts.cfg";

        #region Public Parameters
        /// <summary>
        /// If true, the module should automatically update all values.  If false, several values
        /// should be initialized to specified safe values.
        /// </summary>
        [DataMember, XmlAttribute("AutoLoad")]
        [Description("True to automatically load nodes, false to leave them")]
        public bool AutoLoad { get; set; }

        /// <summary>
        /// List of the IO ports available for use
        /// </summary>
        [ParentNode("IO", 3), DataMember, XmlElement("IOPort")]
        [Description("List of IO available for use")]
        public List<IOPort> IOPorts { get; set; }
        #endregion

        #region Overrides
        /// <summary>
        /// The name of the protected xml file
        /// </summary>
        [Browsable(false), XmlIgnore]
        public override string Filename { get { return IO_NAME; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs some default parameters
        /// </summary>
        public IOParameters()
        {
            // Unlike AxisParameters, the list is not created here; until Init runs, IOPorts is
            // null.
            AutoLoad = false;
        }
        #endregion

        #region Public Functions
        public override void Init()
        {
            // Creates the list when loading has left it null.
            if (IOPorts == null) IOPorts = new List<IOPort>();
        }

        /// <summary>
        /// Matches only bus and node ID and ignores node type. Returns null if IOPorts is null, and
        /// throws if address is null.
        /// </summary>
        public List<IOPort> GetIOPortsAtAddress(NodeAddress address)
        {
            return IOPorts?.FindAll(port => port.Address.CanBus == address.CanBus && port.Address.NodeId == address.NodeId);
        }

        public IOPort GetIOPortByName(string name)
        {
            // Returns the first exact match, or null when there is no match or no list.
            return IOPorts?.Find(port => port.Name == name);
        }
        #endregion
    }
}
