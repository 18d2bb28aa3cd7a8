/*
 * Holds the allowed deviations between a fresh health-check measurement and a HealthCheckBaseline.
 * It has one value or FrequencyResponse pair per baseline quantity, plus a limit for the ToF
 * focus. The constructor sets a default for every limit, and no member performs the comparison
 * itself.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Mirovex.Core.Interface.Data
{ 
    [Serializable]
    [DataContract]
    public class HealthCheckTolerance 
    {
        /// <summary>
        /// Each bandwidth tolerance reuses FrequencyResponse, with FrequencyMhz as the frequency
        /// limit and PowerDb as the power limit, both 0.1 here. These defaults apply only to
        /// instances built with new or by XmlSerializer; DataContractSerializer skips the
        /// constructor, so missing members deserialize as 0 or null.
        /// </summary>
        public HealthCheckTolerance()
        {
            EchoStartUs = 0.02;
            EchoAmpDeltaRms = 0.01;
            BandwidthLow = new FrequencyResponse(0.1, 0.1);
            CenterFrequency = new FrequencyResponse(0.1, 0.1);
            BandwidthHigh = new FrequencyResponse(0.1, 0.1);
            // This is a single dB limit rather than a pair because, per its description, the
            // frequency it applies at comes from the baseline's measured response.
            MeasuredResponseDb = 0.1;
            ToFFocus = 0.6;
        }

        [DataMember]
        [Category("Waveform")]
        [XmlElement("EchoStartUs")]
        [Description("The tolerance applied to the start of the Echo")]
        public double EchoStartUs { get; set; }

        [DataMember]
        [Category("Waveform")]
        [XmlElement("EchoAmpDeltaRms")]
        [Description("The maximum value of the RMS of delta between the amplitude of the TFR echo and the baseline")]
        public double EchoAmpDeltaRms { get; set; }

        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("BandwidthLow")]
        [Description("The tolerance applied to both the frequency and power of the reported lower end of the bandwidth with the baseline.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FrequencyResponse BandwidthLow { get; set; }

        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("CenterFrequency")]
        [Description("The tolerance applied to both the frequency and power of the reported center frequency with the baseline.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FrequencyResponse CenterFrequency { get; set; }

        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("BandwidthHigh")]
        [Description("The tolerance applied to both the frequency and power of the reported upper end of the bandwidth with the baseline.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FrequencyResponse BandwidthHigh { get; set; }

        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("MeasuredResponseDb")]
        [Description("The maximum difference in dB between the response from the TFR at the frequency specified by the baselin MeasuredFrequency.FrequencyMhz' parameter and the baseline MeasuredFrequency.PowerDb parameter.")]
        public double MeasuredResponseDb { get; set; }

        [DataMember]
        [Category("FocalSweep")]
        [XmlElement("ToFFocus")]
        [Description("The maximum difference in uSeconds between the measured ToF Focus and the baseline.")]
        public double ToFFocus { get; set; }
    }
}
