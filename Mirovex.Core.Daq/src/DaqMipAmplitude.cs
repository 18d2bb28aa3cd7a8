/*
 * Holds the settings for adjusting MIP amplitude: a dB factor and exponent applied to the relative
 * width error, two dB constants, and ceilings on volts and on step size. Each value is an XML
 * attribute editable in the property grid.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipAmplitude
    {
        /// <summary>
        /// Per its Description, this multiplies the width error raised to deltaTargetExponent; with
        /// the default 1 and 1, a width at half the target gives 0.5 dB.
        /// </summary>
        [DataMember]
        [XmlAttribute("adjustmentFactorDb")]
        [Category("DaqMipAmplitude")]
        [Browsable(true)]
        [Description("MIP amplitude adjustment factor in dB applied to ((targetWidth-currentWidth)/targetWidth)^deltaTargetExponent.")]
        public float adjustmentFactorDb { get; set; }
        [DataMember]
        [XmlAttribute("deltaTargetExponent")]
        [Category("DaqMipAmplitude")]
        [Browsable(true)]
        [Description("Exponent applied to (targetWidth-currentWidth)/targetWidth.")]
        public float deltaTargetExponent { get; set; }
        [DataMember]
        [XmlAttribute("adjustmentConstantDb")]
        [Category("DaqMipAmplitude")]
        [Browsable(true)]
        [Description("MIP amplitude adjustment constant in dB.")]
        public float adjustmentConstantDb { get; set; }
        [DataMember]
        [XmlAttribute("freqDomainConst")]
        [Category("DaqMipAmplitude")]
        [Browsable(true)]
        [Description("MIP amplitude adjustment constant used once we are looking for the frequency in dB.")]
        public float freqDomainConst { get; set; }
        [DataMember]
        [XmlAttribute("maxVolts")]
        [Category("DaqMipAmplitude")]
        [Browsable(true)]
        [Description("Maximum amplitude in volts.")]
        public float maxVolts { get; set; }
        [DataMember]
        [XmlAttribute("maxDb")]
        [Category("DaqMipAmplitude")]
        [Browsable(true)]
        [Description("Maximum amount we can increase the amplitude at each step, in dB.")]
        public float maxDb { get; set; }

        /// <summary>
        /// Defaults: factor 1 dB, exponent 1, both constants 0.03 dB, a 2 V ceiling and at most 1
        /// dB per step.
        /// </summary>
        public DaqMipAmplitude()
        {
            adjustmentFactorDb = 1;
            adjustmentConstantDb = 0.03f;
            maxVolts = 2;
            deltaTargetExponent = 1;
            maxDb = 1;
            freqDomainConst = 0.03f;
        }
    }
}
