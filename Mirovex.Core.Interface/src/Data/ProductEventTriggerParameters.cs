using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// The product event trigger configuration.
    /// </summary>
    [Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ProductEventTriggerParameters : DataBase
    {
        /// <summary>
        /// Name of event parameter configuration file.
        /// </summary>
        public const string EVENTPARAMETERS_NAME = "ProductEventTriggers.cfg";

        /// <summary>
        /// The list of available event triggers.
        /// </summary>
        [ParentNode("ProductEventTriggers", 9)]               // Group-n-order
        [DataMember]
        [XmlElement("EventTrigger")]
        [Browsable(true)]
        [Description("List of event triggers")]
        public List<EventTriggerDefinition> EventTriggers { get; set; }

		/// <summary>
		/// Gets the event trigger configuration file name.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public override string Filename
		{
			// Fixed per type, so every instance maps to the same file.
			get { return EVENTPARAMETERS_NAME; }
		}

		/// <summary>
		/// Instance constructor
		/// </summary>
		public ProductEventTriggerParameters()
        {
            // An empty list lets a new instance be enumerated without null checks.
            this.EventTriggers = new List<EventTriggerDefinition>();
        }

        /// <summary>
        /// Initialize this object with contained defaults, if necessary
        /// </summary>
        public override void Init()
        {
            // The constructor does not run on DataContract deserialization, so a missing list is
            // restored here.
            if (this.EventTriggers == null)
            {
                this.EventTriggers = new List<EventTriggerDefinition>();
            }
        }

    }
}
