using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Describes the script structure as a tree-structure, with command-instance leaf nodes
    /// and their script commands as branch nodes.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ScriptNodes
    {
        /// <summary>
        /// The list of available nodes containing scripting commands.
        /// </summary>
        [DataMember]
        public List<ScriptNode> Nodes { get; set; }

        /// <summary>
        /// Class constructor that takes the list of script nodes
        /// </summary>
        public ScriptNodes(List<ScriptNode> nodes)
        {
            // The list is stored as given, with no copy, so it may be null or shared with the
            // caller.
            this.Nodes = nodes;
        }

        /// <summary>
        /// Default class constructor
        /// </summary>
        public ScriptNodes()
        {
            // Starts empty so the tree can be enumerated at once.
            this.Nodes = new List<ScriptNode>();
        }
    }
}
