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
    public class ScriptNode
    {
        /// <summary>
        /// Name of branch node, typically the command type name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Branch or leaf node type, typically either a script command object or a command instance object.
        /// </summary>
        [DataMember]
        public object ObjClass { get; set; }

        /// <summary>
        /// Sub-node(s) of this script node, typically containying the same script command object. May also contain lead node(s).
        /// </summary>
        [DataMember]
        public List<ScriptNode> Nodes { get; set; }

        /// <summary>
        /// Class constructor that takes a tree-structure node name and associated type
        /// </summary>
        public ScriptNode(string name, object objClass)
        {
            // Nodes is never null after either constructor, so children can be added at once.
            this.Name = name;
            this.ObjClass = objClass;
            this.Nodes = new List<ScriptNode>();
        }

        /// <summary>
        /// Default class constructor
        /// </summary>
        public ScriptNode()
        {
            // Empty name rather than null. ObjClass stays null until it is assigned.
            this.Name = string.Empty;
            this.ObjClass = null;
            this.Nodes = new List<ScriptNode>();
        }
    }
}
