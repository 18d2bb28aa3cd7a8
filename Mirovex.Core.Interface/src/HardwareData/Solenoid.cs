/*
 * Holds a solenoid's name, its ID and the on or off state it should start in. It is a serializable
 * settings record that property grids show as an expandable object.
 */
using Mirovex.Core.Interface.Attributes;
using System.Runtime.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{ 
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ParentNode((int)Data.CoreImageIndexEnum.Solenoid)]
    public class Solenoid
    {               
        /// <summary>
        /// Off is 0, so a solenoid built with the parameterless constructor starts with
        /// InitialState Off.
        /// </summary>
        [DataContract]
        public enum State
        {
            [EnumMember]
            Off,
            [EnumMember]
            On
        }

        [DataMember]
        [XmlElement("Name")]
        [Description("The name of the solenoid")]
        public string Name { get; set; }

        /// <summary>
        /// Nothing here checks the 1 to 6 range given in the description.
        /// </summary>
        [DataMember]
        [XmlElement("ID")]
        [Description("The ID of the solenoid (1 to 6)")]
        public int ID { get; set; }

        [DataMember]
        [XmlElement("InitialState")]
        [Description("The initial state of the solenoid")]
        public State InitialState { get; set; }

        public Solenoid()
        {
            Name = "";
        }

        public Solenoid(string name, int id, State initialState)
        {
            Name = name;            
            ID = id;
            InitialState = initialState;           
        }
    
        public override string ToString()
        {
            return Name;
        }
    }
}
