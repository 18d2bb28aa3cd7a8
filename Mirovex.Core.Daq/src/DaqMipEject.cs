/*
 * Holds the settings for ejections after a MIP is found: how many to do, how many before MIP is
 * found again, and how the eject voltage is derived. Each value is an XML attribute editable in
 * the property grid. The Description names two ways to set the voltage: a dB offset from the MIP
 * amplitude, or coefficientA, coefficientB and thresh2TransferDb applied to the MIP voltage and
 * the null spacing.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipEject
    {
        [DataMember]
        [XmlAttribute("count")]
        [Category("DaqMipEject")]
        [Browsable(true)]
        [Description("Number of ejections to perform after MIP has been found.")]
        public uint count { get; set; }
        /// <summary>
        /// Per its Description, 0 selects the coefficient route instead of a fixed dB offset.
        /// </summary>
        [DataMember]
        [XmlAttribute("amplitudeAdjustmentDb")]
        [Category("DaqMipEject")]
        [Browsable(true)]
        [Description("Ejection amplitude relative to the amplitude found during the MIP process, in dB.  Set to 0 to use CoefficientA, CoefficientB and thresh2TransferDb to calculated ejection voltage instead.")]
        public float amplitudeAdjustmentDb { get; set; }
        [DataMember]
        [XmlAttribute("countPerMIP")]
        [Category("DaqMipEject")]
        [Browsable(true)]
        [Description("Number of ejections before MIP must be re-evaluated.")]
        public uint countPerMIP { get; set; }
        /// <summary>
        /// The XML attribute names for coefficientA, coefficientB and thresh2TransferDb start with
        /// a capital letter although the properties do not; saved files use the capitalized form.
        /// </summary>
        [DataMember]
        [XmlAttribute("CoefficientA")]
        [Category("DaqMipEject")]
        [Browsable(true)]
        [Description("Coefficient A. Used with CoefficientB and thresh2TransferDb to calculate the ejection voltage based on MIP solution voltage  and measured null spacing.Coefficient A represents the logarithmic slope of null spacing vs toneburst voltage.")]
        public float coefficientA { get; set; }
        [DataMember]
        [XmlAttribute("CoefficientB")]
        [Category("DaqMipEject")]
        [Browsable(true)]
        [Description("Coefficient B. Used with CoefficientA and thresh2TransferDb to calculate the ejection voltage based on MIP solution voltage  and measured null spacing.Coefficient B represents the offset from the MIP solution voltage to achieve a zero velocity drop.")]
        public float coefficientB { get; set; }
        [DataMember]
        [XmlAttribute("Thresh2TransferDb")]
        [Category("DaqMipEject")]
        [Browsable(true)]
        [Description("Voltage gain  in dB relative to zero velocity drop to obtain the eject voltage. First CoefficientA and CoefficientB are used to calcultate the zero velocity drop voltage based on MIP solution voltage  and measured null spacing, then thresh2TransferDb is applied to the calculated zero velocity drop voltage to get the ection voltage")]
        public float thresh2TransferDb { get; set; }

        /// <summary>
        /// Defaults: no ejections, MIP found again every 50 ejections, and 0 for the dB offset and
        /// all three coefficients, so the coefficient route is chosen with zero values.
        /// </summary>
        public DaqMipEject()
        {
            count = 0;
            amplitudeAdjustmentDb = 0;
            countPerMIP = 50;
            coefficientA = 0;
            coefficientB = 0;
            thresh2TransferDb = 0;
        }
    }
}
