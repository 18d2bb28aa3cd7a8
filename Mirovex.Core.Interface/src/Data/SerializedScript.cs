using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Describes the serialized script structure as a tree-structure, with command-instance leaf nodes
    /// and their script commands as branch nodes.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SerializedScriptNode
    {
        /// <summary>
        /// Name of branch node, typically the command type name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Assembly qualified name of type contained in SerializedObject.
        /// </summary>
        [DataMember]
        public string ObjectType { get; set; }

        /// <summary>
        /// Serialized form of node type instance, typically either a script command object or a command instance object.
        /// </summary>
        [DataMember]
        public string SerializedObject { get; set; }

        /// <summary>
        /// Sub-node(s) of this serialized script node, typically containying the same script command object. May also contain lead node(s).
        /// </summary>
        [DataMember]
        public List<SerializedScriptNode> Nodes { get; set; }

        /// <summary>
        /// Class constructor that takes a tree-structure node name, its type and the serialized object
        /// </summary>
        public SerializedScriptNode(string name, Type objectType, string serializedObject)
        {
            this.Name = name;
            // The assembly-qualified name lets the type be resolved later from another assembly. A
            // null objectType throws here.
            this.ObjectType = objectType.AssemblyQualifiedName;
            this.SerializedObject = serializedObject;
            this.Nodes = new List<SerializedScriptNode>();
        }

        /// <summary>
        /// Default class constructor
        /// </summary>
        public SerializedScriptNode()
        {
            // Empty strings rather than null for every text field.
            this.ObjectType = string.Empty;
            this.Name = string.Empty;
            this.SerializedObject = string.Empty;
            this.Nodes = new List<SerializedScriptNode>();
        }
    }

    /// <summary>
    /// Describes the serialized script structure as a tree-structure, with command-instance leaf nodes
    /// and their serialized script commands and types as branch nodes.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SerializedScript
    {
        /// <summary>
        /// The list of available nodes containing serialized scripting commands.
        /// </summary>
        [DataMember]
        public List<SerializedScriptNode> Nodes { get; set; }

        /// <summary>
        /// Class constructor that takes the list of serialized script nodes
        /// </summary>
        public SerializedScript(List<SerializedScriptNode> nodes)
        {
            // The list is stored as given, with no copy, so it may be null or shared with the
            // caller.
            this.Nodes = nodes;
        }

        /// <summary>
        /// Default class constructor
        /// </summary>
        public SerializedScript()
        {
            // Starts empty so the tree can be enumerated at once.
            this.Nodes = new List<SerializedScriptNode>();
        }
    }
}
