/*
 * Holds the frequency-analysis settings for the MIP process: the range and length of signal to
 * analyze, how a valid null spacing is found, and when the fitted coefficient A counts as reaching
 * the target. Each scalar is an XML attribute editable in the property grid; FrequencyRange is a
 * nested element. Several settings use 0 or NaN to turn a check off, as their Descriptions state.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipFrequency
    {
        /// <summary>
        /// Created in the constructor, so unlike DaqFreqParms.Report it is not null on a new
        /// object.
        /// </summary>
        [DataMember]
        [Category("DaqCapture")]
        [ReadOnly(false)]
        [Browsable(true)]
        [XmlElement("FrequencyRange")]
        [Description("Specifies the lower the frequency range to be analyzed. ")]
        public DaqMipFrequencyRange FrequencyRange { get; set; }

        [DataMember]
        [XmlAttribute("length")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Length of the signal to analyze in uSeconds")]
        public float length { get; set; }
        [DataMember]
        [XmlAttribute("targetNullSpacingMhz")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("The target null spacing used to indicate that the MIP target has been achieved during the sweep phase.  If 0, the frequency target is not used to define the MIP target")]
        public float targetNullSpacingMhz { get; set; }
        /// <summary>
        /// With the defaults of -0.5 and 0.3, the Description's accepted band is -0.8 to -0.2.
        /// </summary>
        [DataMember]
        [XmlAttribute("coefficientATarget")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Target 'coefficient A'.  If 0 or coefficientATolerence is 0, coefficient A is not used to define the MIP target")]
        public float coefficientATarget { get; set; }
        [DataMember]
        [XmlAttribute("coefficientATolerence")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Tolerence for the coefficient A Target.  The target has been reached if the calculated coefficient A is within +/- coefficientATolerence of coefficientATarget and minValidCoeeficientAValues have been computed.")]
        public float coefficientATolerence { get; set; }
        /// <summary>
        /// The Description gives a range of 0 to 1; the default of 0 sets no minimum on the fit.
        /// </summary>
        [DataMember]
        [XmlAttribute("minCoefficientAR2")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("The minimum valid value of the coefficient of determination from the fit of the A coefficient (coefficientAR2). Range 0 to 1, with 1 = perfect")]
        public float minCoefficientAR2 { get; set; }
        [DataMember]
        [XmlAttribute("srWidthThresholdUs")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("The minimum SR width in uSeconds to use before considering the frequency data to be valid.")]
        public float srWidthThresholdUs { get; set; }
        [DataMember]
        [XmlAttribute("maxSrWidth")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("The maximum SR width in uSeconds.  When doing frequency based power sweeps, abort sweep if the time domain mound width ever exceeds this value. Ignored if 0")]
        public float maxSrWidth { get; set; }
        [DataMember]
        [XmlAttribute("noPrePingWindowOffsetUs")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("An offset in uSeconds used to calculate the start of the data to use for frequency analysis when no peak was found from the previous pre-ping")]
        public float noPrePingWindowOffsetUs { get; set; }
        /// <summary>
        /// Example per the Description: a local peak of 0.6, a null of 0.3 and a maximum peak of
        /// 1.0 give a factor of 0.3, just above the default 0.25.
        /// </summary>
        [DataMember]
        [XmlAttribute("minPeakToValleyFactor")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Minimum peak to value factor for a valid null space where the peakToValleyFactor = (localPeakAmplitude-nullSpaceAmplitude)/maximumPeakAmplitude")]
        public float minPeakToValleyFactor { get; set; }
        /// <summary>
        /// Chooses which maximum goes into the divisor of the peak-to-valley factor above.
        /// </summary>
        [DataMember]
        [XmlAttribute("useLocalMaxForPVThreshold")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Use the local maximum to compute the peak to valley threshold, rather than the global maximum frequency amplitude")]
        public bool useLocalMaxForPVThreshold { get; set; }
        /// <summary>
        /// The min and max pair default to 7.5 and 11 MHz; per their Descriptions, NaN turns each
        /// bound off.
        /// </summary>
        [DataMember]
        [XmlAttribute("minNullSpacePeakMhz")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Minimum frequency of peak between nulls.  Set to NaN to disable")]
        public float minNullSpacePeakMhz { get; set; }
        [DataMember]
        [XmlAttribute("maxNullSpacePeakMhz")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Maximum frequency of peak between nulls. Set to NaN to disable")]
        public float maxNullSpacePeakMhz { get; set; }
        [DataMember]
        [XmlAttribute("validNullSpaceThresholdMhz")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Maximum null spacing to be considered for use in the calculation of coefficient A")]
        public float validNullSpaceThresholdMhz { get; set; }
        /// <summary>
        /// The attribute string keeps this spelling; correcting it would stop existing XML from
        /// loading into the property.
        /// </summary>
        [DataMember]
        [XmlAttribute("minValidCoeeficientAValues")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Minimum number of valid coefficient A values (within the coefficientATolerence of coefficientATarget) before terminating")]
        public uint minValidCoeeficientAValues { get; set; }

        /// <summary>
        /// Defaults turn off the null-spacing target, the SR width ceiling and the fit minimum by
        /// setting each to 0, and need 2 valid coefficient A values below 3.5 MHz null spacing.
        /// </summary>
        public DaqMipFrequency()
        {
            FrequencyRange = new DaqMipFrequencyRange();
            length = 0;            
            noPrePingWindowOffsetUs = 0.1f;
            targetNullSpacingMhz = 0;
            coefficientATarget = -0.5f;
            coefficientATolerence = 0.3f;
            srWidthThresholdUs = 0.4f;
            validNullSpaceThresholdMhz = 3.5f;
            minValidCoeeficientAValues = 2;
            maxSrWidth = 0;
            minPeakToValleyFactor = 0.25f;
            useLocalMaxForPVThreshold = false;
            minNullSpacePeakMhz = 7.5f;
            maxNullSpacePeakMhz = 11f;
            minCoefficientAR2 = 0;
        }

    }
}
