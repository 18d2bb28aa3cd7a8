/*
 * Defines the reference values a health check compares against. FrequencyResponse pairs a
 * frequency in MHz with a power in dB. HealthCheckBaseline groups an echo start time and echo
 * amplitude samples with four such responses: the low, centre and high bandwidth points and one
 * measured point. Both classes carry DataContract and XmlSerializer attributes, so either
 * serializer can persist them. The nested HealthCheckStatus enum names each pass or failure
 * outcome, and HealthCheckTolerance reuses FrequencyResponse for its limits.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Serializable container class for a frequency response
    /// </summary>
    [Serializable]
    [DataContract]
    public class FrequencyResponse
    {
        /// <summary>
        /// NaN in both fields marks a response that has not been measured or configured, which
        /// keeps it distinct from a real 0 MHz or 0 dB reading.
        /// </summary>
        public FrequencyResponse()
        {
            FrequencyMhz = Double.NaN;
            PowerDb = Double.NaN;
        }

        /// <summary>
        /// Stores both arguments as given with no range check; HealthCheckTolerance calls this
        /// overload with tolerances rather than readings.
        /// </summary>
        public FrequencyResponse(double frequencyMhz, double powerDb)
        {
            FrequencyMhz = frequencyMhz;
            PowerDb = powerDb;
        }

        [DataMember]
        [XmlElement("FrequencyMhz")]
        [Description("The frequency at which the response was measured, in Mhz")]
        public double FrequencyMhz { get; set; }

        [DataMember]
        [XmlElement("PowerDb")]
        [Description("The power at the measured frequency, in dB")]
        public double PowerDb { get; set; }
    }

    [Serializable]
    [DataContract]
    public class HealthCheckBaseline
    {
        /// <summary>
        /// Creates every nested object and the array, so a new baseline has no null members: the
        /// four responses start as NaN pairs and EchoAmplitude as an empty array. XmlSerializer
        /// runs this constructor, but DataContractSerializer does not, so members missing from a
        /// data-contract stream stay null.
        /// </summary>
        public HealthCheckBaseline()
        {
            EchoStartUs = 0;
            EchoAmplitude = new double[0];
            BandwidthLow = new FrequencyResponse();
            CenterFrequency = new FrequencyResponse();
            BandwidthHigh = new FrequencyResponse();
            MeasuredResponse = new FrequencyResponse();
        }

        /// <summary>
        /// Explicit values fix each outcome's integer, so a stored or transmitted status keeps its
        /// meaning if members are reordered. NonePerformed is 0 and is therefore the value of any
        /// unset status field. The enum is nested here, but no member of HealthCheckBaseline has
        /// this type.
        /// </summary>
        public enum HealthCheckStatus
        {
            [EnumMember]
            [Description("No healthcheck test was performed")]
            NonePerformed = 0,
            [EnumMember]
            [Description("Healthcheck passed")]
            Passed = 1,
            [EnumMember]
            [Description("The frequency of the lower range of the bandwidth is out of tolerance")]
            FailedBandwidthLowFreq = 2,
            [EnumMember]
            [Description("The power of the lower range of the bandwidth is out of tolerance")]
            FailedBandwidthLowPower = 3,
            [EnumMember]
            [Description("The center frequency  is out of tolerance")]
            FailedCenterFrequencyFreq = 4,
            [EnumMember]
            [Description("The power at the center frequency is out of tolerance")]
            FailedCenterFrequencyPower = 5,
            [EnumMember]
            [Description("The frequency of the upper range of the bandwidth is out of tolerance")]
            FailedBandwidthHighFreq = 6,
            [EnumMember]
            [Description("The power of the upper range of the bandwidth is out of tolerance")]
            FailedBandwidthHighPower = 7,
            [EnumMember]
            [Description("The power at the measured frequency is out of tolerance")]
            FailedMeasuredFrequencyPower = 8,
            [EnumMember]
            [Description("The start of the Echo signal is out of tolerance")]
            FailedEchoStart = 9,
            [EnumMember]
            [Description("The amplitude of the echo is out of tolerance")]
            FailedEchoAmplitude = 10,
            
            [EnumMember]
            [Description("The ToF Focus is out of tolerance")]
            FailedToFFocus = 11,
        }

        [DataMember]
        [Category("Waveform")]
        [XmlElement("EchoStartUs")]
        [Description("The start of the echo signal in uSeconds")]
        public double EchoStartUs { get; set; }

        [DataMember]
        [Category("Waveform")]
        [XmlElement("EchoAmplitude")]
        [Description("The baseline echo")]
        public double[] EchoAmplitude { get; set; }

        /// <summary>
        /// ExpandableObjectConverter lets a property grid expand the response into its frequency
        /// and power fields instead of showing it as a single text value.
        /// </summary>
        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("BandwidthLow")]
        [Description("The frequency and power of the lower end of the bandwidth")]
        [TypeConverter(typeof(ExpandableObjectConverter))] 
        public FrequencyResponse BandwidthLow { get; set; }

        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("CenterFrequency")]
        [Description("The frequency and power of the center of the bandwidth")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FrequencyResponse CenterFrequency { get; set; }

        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("BandwidthHigh")]
        [Description("The frequency and power of the upper end of the bandwidth")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FrequencyResponse BandwidthHigh { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        [DataMember]
        [Category("Bandwidth")]
        [XmlElement("MeasuredResponse")]
        [Description("The power at a specified frequency")]
        public FrequencyResponse MeasuredResponse { get; set; }
    }
}
