/*
 * Holds the DMA measurement settings, an on/off switch and a limit on images, as XML attributes
 * editable in a property grid.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqDmaParms
    {
        [DataMember]
        [XmlAttribute("enabled")]
        [Category("DaqDmaParms")]
        [Browsable(true)]
        [Description("Enable or disable DMA measurment")]
        public bool enabled{ get; set; }
        [DataMember]
        [XmlAttribute("maxPowers")]
        [Category("DaqDmaParms")]
        [Browsable(true)]
        [Description("Defines the maximum number of DMA images that will be produced for this transfer.")]
        public int maxPowers { get; set; }
        /// <summary>
        /// Only enabled is set; maxPowers keeps the int default of 0.
        /// </summary>
        public DaqDmaParms()
        {
            enabled = false;
        }
    }
}
