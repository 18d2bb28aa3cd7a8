/*
 * Holds the list of IO nodes stored in the ionodes.cfg parameter file and offers lookups over it
 * by name and by address. Most lookups treat a null list as having no nodes and return null, an
 * empty string or an empty collection when nothing matches. Among the lookups, only GetIONode
 * replaces a null list with an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    [System.Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]

    // This class is used to store informatoin about the IO Nodes 
    // looks for the XML file "ionodes.cfg" on disk and populates the parameters
    // This file lists all io nodes available to the instruments.
    // This class should be serialized to and from the parameter directory
    public class IONodeParameters : DataBase
    {
        #region Attributes
        /// <summary>
        /// Same file name that Filename returns.
        /// </summary>
        public const string IONODES_NAME = "ionodes.cfg";

        public IONodeParameters()
        {
            // AutoLoad defaults to false and the node list starts empty.
            AutoLoad = false;
            IONodes = new List<IONode>();
        }

        [DataMember]
        [XmlAttribute("AutoLoad")]
        [Description("True to automatically load nodes, false to leave them")]
        public bool AutoLoad { get; set; }

        [ParentNode("IONodes", 3)]
        [DataMember]
        [XmlElement("IONodes")]
        [Browsable(true)]
        [Description("List of IO Nodes available for use")]
        public List<IONode> IONodes { get; set; }
        #endregion

        #region Overrides
        [Browsable(false)]
        [XmlIgnore]
        public override string Filename => "ionodes.cfg";
        #endregion

        #region Methods

        /// <summary>
        /// Replaces a null IONodes with an empty list, so code running after Init can iterate it.
        /// </summary>
        public override void Init()
        {
            if (IONodes == null)
            {
                IONodes = new List<IONode>();
            }
        }

        public IONode GetIONode(string name)
        {
            IONode node = null;
            // A null or empty name returns null at once, without searching or touching the list.
            if (!string.IsNullOrEmpty(name))
            {
                if (IONodes == null) IONodes = new List<IONode>();
                node = IONodes.Find((IONode x) => x.Name == name);
            }
            return node;
        }

        public Dictionary<string, IONode> GetIONodesNameMap()
        {
            var nameNodes = new Dictionary<string, IONode>();
            if (IONodes != null)
            {
                // Uses the indexer, so a later node with the same name replaces an earlier one in
                // the map. For example, two nodes named "A" leave only the second.
                IONodes.ForEach((IONode x) => nameNodes[x.Name] = x);
            }
            return nameNodes;
        }

        public IONode GetIONodeByAddress(NodeAddress address)
        {
            IONode node = null;
            if (address != null)
            {
                // Compares with NodeAddress's == operator and returns the first match; a null
                // address returns null without searching.
                node = IONodes.FirstOrDefault((x) => x.Address == address);
            }
            return node;
        }

        public NodeAddress GetAddressByName(string name)
        {
            NodeAddress node = null;
            if (IONodes != null)
            {
                // Yields null both when no node has the name and when the list is null.
                node = IONodes.FirstOrDefault((x) => x.Name == name)?.Address;
            }
            return node;
        }

        public IONode GetIONodes(string name)
        {
            IONode node = null;
            if (IONodes != null)
            {
                // Returns the first node with that exact name, or null. Unlike GetIONode, a null
                // or empty name is still searched.
                node = IONodes.FirstOrDefault((x) => x.Name == name);
            }
            return node;
        }

        public string GetNameFromAddress(NodeAddress address)
        {
            // Falls back to an empty string, not null, when no node has the address.
            string name = string.Empty;
            var node = GetIONodeByAddress(address);
            if (node != null)
            {
                name = node.Name;
            }
            return name;
        }

        public List<string> GetNames()
        {
            // Never returns null: a null node list gives an empty list.
            return IONodes?.Select((x) => x.Name).ToList() ?? new List<string>();
        }
        #endregion    // Methods
    }
}
