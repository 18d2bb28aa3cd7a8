/*
 * Holds a zipped configuration section made of an AutoLoad flag and a list of IO peripherals,
 * always stored under the same file name. Init must run before the list is used, because the
 * constructor leaves it null.
 */
using Mirovex.Core.Interface.Attributes;
using System.Xml.Serialization;
using System;
using Mirovex.Core.Interface.HardwareData;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IOPeripheralParameters : DataBase
    {
        /// <summary>
        /// Returned by Filename as the fixed name of this section's file.
        /// </summary>
        public const string IO_PERIPHERAL_PARAMETERS = "IOPeripheralParameters.cfg";

        public IOPeripheralParameters()
        {
            AutoLoad = false;
        }

        [DataMember]
        [XmlAttribute("AutoLoad")]
        [Description("True to automatically load nodes, false to leave them")]
        public bool AutoLoad { get; set; }
        [System.ComponentModel.Browsable(false)]
        [XmlIgnore]
        public override string Filename
        {
            get {
                return IO_PERIPHERAL_PARAMETERS;
            }
        }

        [DataMember]
        [ParentNode("IOPeripheral", 3)]
        [XmlElement("IOPeripherals")]
        [Description("Status Patterns for displaying status LEDs")]
        public System.Collections.Generic.List<IOPeripheral> IOPeripherals { get; set; }

        /// <summary>
        /// Creates the list when deserialization or construction left it null, then initializes
        /// each peripheral. AllHardwareData calls this on a fresh instance when the section was
        /// missing.
        /// </summary>
        public override void Init()
        {
            if (IOPeripherals == null)
            {
                IOPeripherals = new System.Collections.Generic.List<IOPeripheral>();
            }
            foreach (var p in IOPeripherals)
            {
                p.Init();
            }
        }
    }

}
