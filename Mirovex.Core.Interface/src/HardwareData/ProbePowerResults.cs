/*
 * Describes what a probed node reports: NodeVersionInfo holds its address, firmware version
 * numbers and firmware type and formats them as text. ProbePowerResults pairs that info with the
 * power switch ID used to power the node. Both NodeVersionInfo constructors go through one private
 * Init that zeroes the version numbers and sets the type to Unknown.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Mirovex.Core.Interface.HardwareData
{
    [KnownType(typeof(NodeVersionInfo))]
    [Serializable, DataContract]
    public class NodeVersionInfo : HardwareVersionInfo
    {
        #region Public Parameters
        /// <summary>
        /// Node address
        /// </summary>
        [DataMember, XmlElement("NodeAddress")]
        [Description("The node address")]
        public NodeAddress NodeAddress { get; set; }

        /// <summary>
        /// Node firmware major version
        /// </summary>
        [DataMember, XmlElement("MajorVersion")]
        [Description("The major version of the node firmware")]
        public int MajorVersion { get; set; }

        /// <summary>
        /// Node firmware minor version
        /// </summary>
        [DataMember, XmlElement("MinorVersion")]
        [Description("The minor version of the node firmware")]
        public int MinorVersion { get; set; }

        /// <summary>
        /// Node firmware build number
        /// </summary>
        [DataMember, XmlElement("BuildNumber")]
        [Description("The build number of the node firmware")]
        public int BuildNumber { get; set; }

        [DataMember, XmlElement("CurrentFirmwareType")]
        [Description("The firmware type currently noded firmware")]
        public NodeType CurrentFirmwareType { get; set; }

        #endregion

        #region Functions
        public string GetVersionString()
        {
            // Pads minor to two digits and build to three without truncating longer values: type
            // Motor with versions 1, 5 and 7 gives "Motor 1.05.007".
            return string.Format("{0} {1}.{2}.{3}", CurrentFirmwareType, MajorVersion, MinorVersion.ToString("D2"), BuildNumber.ToString("D3"));
        }

        public string GetAddressAndVersionString()
        {
            // Puts the node name from NodeAddress.GetNodeName in front of GetVersionString's text,
            // joined by " version ".
            return string.Format("{0} version {1}", NodeAddress.GetNodeName(), GetVersionString());
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public NodeVersionInfo()
        {
            // A default instance holds a new NodeAddress rather than null, so
            // GetAddressAndVersionString has an address to name.
            Init(new NodeAddress());
        }

        /// <summary>
        /// Constructs node version info with the given node address
        /// </summary>
        public NodeVersionInfo(NodeAddress nodeAddress)
        {
            Init(nodeAddress);
        }

        /// <summary>
        /// Shared by both constructors; a DataContract deserializer that skips constructors does
        /// not run it, leaving the members to the incoming data.
        /// </summary>
        private void Init(NodeAddress nodeAddress)
        {
            NodeAddress = nodeAddress;
            MajorVersion = 0;
            MinorVersion = 0;
            BuildNumber = 0;
            CurrentFirmwareType = NodeType.Unknown;
        }
        #endregion
    }

    [Serializable, DataContract]
    public class ProbePowerResults
    {
        #region Public Parameters

        [DataMember, XmlElement("Version")]
        [Description("The node's address and version information")]
        public NodeVersionInfo Version { get; set; }

        [DataMember, XmlElement("PowerSwitchId")]
        [Description("The system board power switch ID used to power the node")]
        public int PowerSwitchId { get; set; }

        #endregion

        #region Constructors
        public ProbePowerResults()
        {
            // The default carries a zeroed NodeVersionInfo and switch ID -1.
            Version = new NodeVersionInfo();
            PowerSwitchId = -1;
        }

        public ProbePowerResults(int powerSwitchId, NodeVersionInfo versionInfo)
        {
            // Keeps the given NodeVersionInfo object itself, with no null check, so later edits to
            // that object show through here.
            Version = versionInfo;
            PowerSwitchId = powerSwitchId;
        }
        #endregion

    }
}
