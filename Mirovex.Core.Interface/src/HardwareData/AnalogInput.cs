/*
 * Extends Sensor with two optional free-text strings, a unit and a sensor type. Both are exposed
 * to data contract and XML serialization and shown as an expandable object in property editors,
 * and no code here checks or converts readings by either value.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AnalogInput : Sensor
    {
        #region Attributes
        [DataMember]
        [XmlElement("Unit")]
        [Description("Optional parameter specifying the analog unit. For display purposes only.")]
        public virtual string Unit
        {
            get;
            set;
        }


        [DataMember]
        [XmlElement("Type")]
        [Description("Optional parameter specifying type of analog sensor")]
        public virtual string Type
        {
            get;
            set;
        }
        #endregion //Attributes

        #region Constructors
        public AnalogInput() : base()
        {
        }

        /// <summary>
        /// Passes name and id straight to Sensor; Unit and Type stay null until set.
        /// </summary>
        public AnalogInput(string name, int id) : base(name, id)
        {
        }
        #endregion //Constructors
    }
}
