/*
 * Holds the settings for measuring a transducer's frequency response: the DAQ ping program,
 * averaging count, ping amplitude, ping and echo time windows, median filtering, background
 * subtraction, tapering, zero padding, reflector gain, frequency band and bandwidth criterion.
 * Each setting is exposed three ways at once: as a data-contract member, as an XML element for
 * XmlSerializer, and with Category and Description attributes for property editors. The
 * constructor fills every value. DeepClone copies an instance by serializing it through
 * DataContractSerializer and reading it back.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using Mirovex.Core.Daq;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// DataContractSerializer picks up the DataMember properties by property name, while
    /// XmlSerializer uses the XmlElement names. Renaming a property therefore changes the
    /// data-contract form but not the XML form.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TransducerFrequencyResponseParms
    {
        /// <summary>
        /// A complete DAQ program used as the default ping sequence: one loop with a count of 1
        /// runs a 0.01 amplitude BackgroundSignal ping and then an AmpPing. A capture follows that
        /// returns raw data and peaks. Its AmpPing amplitude is 0.3, while the constructor sets
        /// PingAmplitudeVolts to 0.2, and NumToAverage defaults to 128.
        /// </summary>
        public const string DefaultWaveformXml =
            "<?xml version=\"1.0\" encoding=\"utf-16\" standalone=\"yes\"?>" +
            "<DaqProgram name = \"TransducerBandwidthPing\" txDelay=\"10\" rxDelay=\"5\" ampRamp=\"10\" triggerType=\"immediate\">" +
            "    <Loop name = \"PingLoop\" waitForTrigger=\"false\" start=\"0\" sync=\"false\" delay=\"0\" count=\"1\" forever=\"false\" period=\"5000\">" +
            "        <Ping name = \"BackgroundSignal\" waitForTrigger=\"false\" start=\"0\" sync=\"true\" delay=\"500\" amplitude=\"0.01\" receive=\"true\" " +
            "          waveform=\"+3=2-3\" mipPrePing=\"false\" mip=\"false\" mipEjectThreshold=\"false\" mipReportWidth=\"false\" frequency=\"false\" />" +
            "        <Ping name = \"AmpPing\" waitForTrigger=\"false\" start=\"0\" sync=\"true\" delay=\"0\" amplitude=\"0.3\" receive=\"true\" " +
            "          waveform =\"+3=2-3\" mipPrePing=\"false\" mip=\"false\" mipEjectThreshold=\"false\" mipReportWidth=\"false\" frequency=\"false\" />" +
            "    </Loop>" +
            "    <Capture start = \"0\" length=\"81.92\" saturationThreshold=\"0\" smoothingKernel=\"10\">" +
            "        <Results>" +
            "            <Raw />" +
            "            <Peaks threshold = \"125\" kernel=\"20\" />" +
            "        </Results>" +
            "    </Capture>" +
            "" +
            "</DaqProgram>";

        /// <summary>
        /// Ping Settings
        /// </summary>
        [DataMember]
        [Category("General")]
        [System.Xml.Serialization.XmlElement("WaveformXML")]
        [Description("The ping waveform to execute")]
        public DaqWaveformString WaveformXML { get; set; }

        /// <summary>
        /// Stored as unsigned, so a negative count cannot be represented. Zero is accepted, and
        /// nothing in this class rejects it.
        /// </summary>
        [DataMember]
        [Category("General")]
        [System.Xml.Serialization.XmlElement("NumToAverage")]
        [Description("Number of times to collect data to be averaged together. Overrides loop count in DAQ program.")]
        public uint NumToAverage { get; set; }

        /// <summary>
        /// Nothing in this class ties this value to WaveformXML. The two are stored separately, and
        /// DeepClone copies both.
        /// </summary>
        [DataMember]
        [Category("General")]
        [System.Xml.Serialization.XmlElement("PingAmplitudeVolts")]
        [Description("The amplitude of the ping (volts). Overrides the amplitude of the AmpPing in the DAQ program")]
        public double PingAmplitudeVolts { get; set; }

        /// <summary>
        /// ADF Settings
        /// </summary>
        [DataMember]
        [Category("CoupledInput")]
        [System.Xml.Serialization.XmlElement("PingStartPeakOffsetUs")]
        [Description("The start of the ping, relative to the ping peak (uSeconds)")]
        public double PingStartPeakOffsetUs { get; set; }

        /// <summary>
        /// With the defaults, the ping window opens 0.1 µs before the peak (offset -0.1) and runs
        /// for 1.5 µs, ending 1.4 µs after the peak, if offset and length are applied as their
        /// descriptions state.
        /// </summary>
        [DataMember]
        [Category("CoupledInput")]
        [System.Xml.Serialization.XmlElement("PingLengthUs")]
        [Description("The length of the ping")]
        public double PingLengthUs { get; set; }

        /// <summary>
        /// Echo Time Location and Extraction
        /// </summary>
        [DataMember]
        [Category("Echo")]
        [System.Xml.Serialization.XmlElement("EchoStartPeakOffsetUs")]
        [Description("The start of the echo, relative to the echo peak (uSeconds)")]
        public double EchoStartPeakOffsetUs { get; set; }

        /// <summary>
        /// Defaults to 1.5 µs, the same as PingLengthUs. With the -0.3 start offset, the echo
        /// window would end 1.2 µs after the echo peak.
        /// </summary>
        [DataMember]
        [Category("Echo")]
        [System.Xml.Serialization.XmlElement("EchoLengthUs")]
        [Description("The start of the echo (uSeconds)")]
        public double EchoLengthUs { get; set; }

        /// <summary>
        /// Together with EchoRangeEndUs, the defaults give a search span from 25 to 45 µs, 20 µs
        /// wide. Nothing in this class checks that the start lies below the end.
        /// </summary>
        [DataMember]
        [Category("Echo")]
        [System.Xml.Serialization.XmlElement("EchoRangeStartUs")]
        [Description("The lowest ToF to start looking for the echo peak (uSeconds)")]
        public double EchoRangeStartUs { get; set; }

        [DataMember]
        [Category("Echo")]
        [System.Xml.Serialization.XmlElement("EchoRangeEndUs")]
        [Description("The largets ToF to start looking for the echo peak (uSeconds)")]
        public double EchoRangeEndUs { get; set; }

        /// <summary>
        /// Pre-processing Power Spectrum
        /// </summary>
        [DataMember]
        [Category("Signal Processing")]
        [System.Xml.Serialization.XmlElement("ApplyMedianFiltering")]
        [Description("If set, remove any waveform(s) whose Hilbert transform peak amplitude or location is an 'outlier'")]
        public bool ApplyMedianFiltering { get; set; }

        /// <summary>
        /// Defaults to NaN, like MedianFilterLocation. In C# every ordered comparison with NaN is
        /// false, so a threshold left at NaN satisfies no greater-than or less-than test.
        /// </summary>
        [DataMember]
        [Category("Signal Processing")]
        [System.Xml.Serialization.XmlElement("MedianFilterPeakAmp")]
        [Description("Remove a waveform from averaging (if ApplyMedianFiltering is set), if the Hilbert transform peak amplitude is +/- this amount outside from the median")]
        public double MedianFilterPeakAmp { get; set; }

        /// <summary>
        /// The XML element is named MedianFilterLocationUs, but the property, and so its
        /// data-contract name, lacks the Us suffix. XML and data-contract streams therefore store
        /// this value under different names.
        /// </summary>
        [DataMember]
        [Category("Signal Processing")]
        [System.Xml.Serialization.XmlElement("MedianFilterLocationUs")]
        [Description("Remove a waveform from averaging (if ApplyMedianFiltering is set), if the Hilbert transform peak location is +/- this amount outside from the median")]
        public double MedianFilterLocation { get; set; }

        /// <summary>
        /// On by default, like ApplyTapering, while ApplyMedianFiltering is off.
        /// </summary>
        [DataMember]
        [Category("Signal Processing")]
        [System.Xml.Serialization.XmlElement("ApplyBackgroundSubtraction")]
        [Description("Subtract noise bias from raw signal")]
        public bool ApplyBackgroundSubtraction { get; set; }

        /// <summary>
        /// Windowing
        /// </summary>
        [DataMember]
        [Category("Signal Processing")]
        [System.Xml.Serialization.XmlElement("ApplyTapering")]
        [Description("Apply a Hann window to smooth out the transition from the capture window zone to the zero padding zone")]
        public bool ApplyTapering { get; set; }

        /// <summary>
        /// The default is 0.2 µs on each side, which makes 0.4 µs of taper per ping or echo window.
        /// </summary>
        [DataMember]
        [Category("Signal Processing")]
        [System.Xml.Serialization.XmlElement("TaperingWindowUs")]
        [Description("The length of the tapering window that appears on each side of the ping and echo (uSeconds)")]
        public double TaperingWindowUs { get; set; }

        /// <summary>
        /// Typed as a double although it counts samples. The default 32768 is 2^15, and nothing in
        /// this class enforces the power-of-two rule.
        /// </summary>
        [DataMember]
        [Category("Signal Processing")]
        [System.Xml.Serialization.XmlElement("PaddingLength")]
        [Description("Pad the echo and ping signals with zeros to reach this number of samples for each signal; only powers of 2 are allowed")]
        public double PaddingLength { get; set; }

        /// <summary>
        /// Total Signal Gain
        /// </summary>
        [DataMember]
        [Category("Gain")]
        [System.Xml.Serialization.XmlElement("TReflectorDb")]
        [Description("Reflection Coefficient (in dB) of stainless steel reflector plate")]
        public double TReflectorDb { get; set; }

        /// <summary>
        /// Frequency Sweep and Bandwidth Extraction
        /// </summary>
        [DataMember]
        [Category("Frequency")]
        [System.Xml.Serialization.XmlElement("FrequencyRangeLowMhz")]
        [Description("The lower limit of the frequency range of interest")]
        public double FrequencyRangeLowMhz { get; set; }

        /// <summary>
        /// The defaults give a band from 6 to 18 MHz, 12 MHz wide, with MeasurementFrequencyMhz at
        /// 12 MHz in its middle.
        /// </summary>
        [DataMember]
        [Category("Frequency")]
        [System.Xml.Serialization.XmlElement("FrequencyRangeHighMhz")]
        [Description("The upper limit of the frequency range of interest")]
        public double FrequencyRangeHighMhz { get; set; }

        [DataMember]
        [Category("Frequency")]
        [System.Xml.Serialization.XmlElement("MeasurementFrequencyMhz")]
        [Description("The frequency at which the response of the transducer is recorded")]
        public double MeasurementFrequencyMhz { get; set; }

        /// <summary>
        /// Negative values lie below the peak response. The default of -3 dB is a power ratio of
        /// 10^(-0.3), about 0.5, or an amplitude ratio of about 0.708.
        /// </summary>
        [DataMember]
        [Category("Frequency")]
        [System.Xml.Serialization.XmlElement("BandwidthCriterionDb")]
        [Description("The extraction of transducer bandwidth around the peak center frequency uses this value to determine where to set lower and upper edges of the bandwidth, relative to the peak frequency response")]
        public double BandwidthCriterionDb { get; set; }

        /// <summary>
        /// Every property is set here, including the two median thresholds as NaN.
        /// DataContractSerializer does not run constructors, so members missing from a stream come
        /// back as type defaults (0, false, null) rather than these values.
        /// </summary>
        public TransducerFrequencyResponseParms()
        {
            WaveformXML = new DaqWaveformString();
            WaveformXML.WaveformXml = DefaultWaveformXml;
            NumToAverage = 128;
            PingAmplitudeVolts = 0.2;

            PingStartPeakOffsetUs = -0.1;
            PingLengthUs = 1.5;

            EchoStartPeakOffsetUs = -0.3;
            EchoLengthUs = 1.5;
            EchoRangeStartUs = 25.0;
            EchoRangeEndUs = 45.0;
            ApplyMedianFiltering = false;
            MedianFilterPeakAmp = double.NaN;
            MedianFilterLocation = double.NaN;
            ApplyBackgroundSubtraction = true;
            ApplyTapering = true;
            TaperingWindowUs = 0.2;
            PaddingLength = 32768;
            TReflectorDb = -0.57;
            FrequencyRangeLowMhz = 6;
            FrequencyRangeHighMhz = 18;
            MeasurementFrequencyMhz = 12;
            BandwidthCriterionDb = -3.0;
        }

        /// <summary>
        /// Returns the same fixed text for every instance, so two different parameter sets cannot
        /// be told apart by their string form.
        /// </summary>
        public override string ToString()
        {
            return "TransducerFrequencyResponse";
        }

        /// <summary>
        /// Writes this instance to an in-memory stream and reads it back, which gives a new object
        /// built only from the DataMember members. The stream is rewound to position 0 because
        /// ReadObject reads from the current position, which is at the end after WriteObject.
        /// </summary>
        public TransducerFrequencyResponseParms DeepClone()
        {
            TransducerFrequencyResponseParms ret;

            using (var stream = new System.IO.MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(TransducerFrequencyResponseParms));
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                ret = (TransducerFrequencyResponseParms)serializer.ReadObject(stream);
            }

            return ret;
        }
    }
}
