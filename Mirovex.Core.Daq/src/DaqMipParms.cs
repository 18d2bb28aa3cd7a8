/*
 * Holds the serializable settings for MIP measurement, oscillation handling, over-power detection
 * and DVA capture. Each class carries DataContract, XmlSerializer and property-grid attributes, so
 * one object can be saved, loaded and edited. DaqMipParms is the root: its constructor builds
 * every child object, and its ToStructure flattens its own fields and those of the children into
 * one sDaqMipParms value. While flattening, microsecond values become ticks through
 * DaqBase.ConvertMicroSecondsToTicks, percentages become fractions, decibels become linear
 * factors, and zero or negative settings become sentinels. The smaller classes supply ToStructure
 * methods that the root calls to fill its nested structs.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Daq
{
    /// <summary>
    /// A frequency band in MHz. It is used alone by the frequency settings and as a pair by
    /// over-power detection.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipFrequencyRange
    {
        /// <summary>
        /// Lower edge of the band. Nothing here checks that it stays below endingFrequencyMhz, so a
        /// reversed band is copied through as it is.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("startingFrequencyMhz")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Specifies the lower limit of the frequency range to be analyzed in Mhz")]
        public float startingFrequencyMhz { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("endingFrequencyMhz")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Specifies the upper limit of the frequency range to be analyzed in Mhz")]
        public float endingFrequencyMhz { get; set; }

        /// <summary>
        /// The default band spans 6.0 to 12.4 MHz. The over-power detection constructor splits this
        /// same span into two bands at 9.5 MHz.
        /// </summary>
        public DaqMipFrequencyRange()
        {
            startingFrequencyMhz = 6.0f;
            endingFrequencyMhz = 12.4f;
        }
        public DaqMipFrequencyRange(float start, float stop)
        {
            startingFrequencyMhz = start;
            endingFrequencyMhz = stop;
        }

        /// <summary>
        /// Plain-field copy of the band. Unlike the time values in this file, the frequencies are
        /// not converted and stay in MHz.
        /// </summary>
        [Browsable(false)]
        public struct sFrequencyRange
        {
            public float startingFrequencyMhz;
            public float endingFrequencyMhz;
        }
        /// <summary>
        /// Copies both limits field by field. DaqMipOverPowerDetection.ToStructure and
        /// DaqMipParms.ToStructure call this to embed the band in their own structs.
        /// </summary>
        public sFrequencyRange ToStructure()
        {
            sFrequencyRange s = new sFrequencyRange();
            s.startingFrequencyMhz = startingFrequencyMhz;
            s.endingFrequencyMhz = endingFrequencyMhz;

            return s;
        }
    }

    /// <summary>
    /// Oscillation settings read by DaqMipParms.ToStructure through Sweep.Oscillation. The two
    /// width values are converted to ticks there; the counts and the Hz adjustment are copied
    /// unchanged.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipOscillation
    {
        /// <summary>
        /// Converted to ticks as minOscillationWidth. At the default 0, the copied minimum width is
        /// zero ticks.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("minWidthUs")]
        [Category("DaqMipOscillation")]
        [Browsable(true)]
        [Description("Minimum mound withd in uSeconds for ocsillation protection.")]
        public float minWidthUs { get; set; }

        /// <summary>
        /// Converted to ticks as oscillationThreshold. With the default 0.05 µs, the tick count
        /// depends only on DaqBase's conversion rate.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("thresholdUs")]
        [Category("DaqMipOscillation")]
        [Browsable(true)]
        [Description("Drop in width (in uSeconds) indicating oscillation.")]
        public float thresholdUs { get; set; }

        /// <summary>
        /// Copied as a uint with no conversion. The constructor sets it to 10.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("maxOscillations")]
        [Category("DaqMipOscillation")]
        [Browsable(true)]
        [Description("The maximum number of oscillations before going on to the next rep rate.")]
        public uint maxOscillations { get; set; }

        /// <summary>
        /// Copied straight into sDaqMipParms.maxRepRateAdjustments. The default is 0.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("maxRepRateAdjustments")]
        [Category("DaqMipOscillation")]
        [Browsable(true)]
        [Description("Maximum number of rep rate adjustments")]
        public uint maxRepRateAdjustments { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("repRateAdjustmentHz")]
        [Category("DaqMipOscillation")]
        [Browsable(true)]
        [Description("Amount to adjust rep-rate in Hz if the width is oscillating")]
        public float repRateAdjustmentHz { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("coolingOffCount")]
        [Category("DaqMipOscillation")]
        [Browsable(true)]
        [Description("Number of toneburst to wait before adjusting amplitude after oscillation has been detected")]
        public uint coolingOffCount { get; set; }

        /// <summary>
        /// Every value defaults to zero except thresholdUs (0.05 µs) and maxOscillations (10). By
        /// default, rep-rate adjustment and cooling off therefore start at zero counts and zero Hz.
        /// </summary>
        public DaqMipOscillation()
        {
            minWidthUs = 0;
            thresholdUs = 0.05f;
            maxOscillations = 10;
            maxRepRateAdjustments = 0;
            repRateAdjustmentHz = 0;
            coolingOffCount = 0;
        }

    }

    /// <summary>
    /// Over-power detection settings. They are turned into their own sOverPowerDetection struct,
    /// which DaqMipParms.ToStructure nests inside sDaqMipParms.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipOverPowerDetection
    {
        /// <summary>
        /// The constructor never assigns this, so a new instance starts with the bool default,
        /// false.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("enabled")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Enable over power detection")]
        public bool enabled { get; set; }

        /// <summary>
        /// The microsecond values in this class become uint ticks in ToStructure. The struct fields
        /// drop the "Us" suffix but hold ticks, not microseconds.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("windowOffsetUs")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Offset of overpower window with respect to pre-ping peak in uSeconds.")]
        public float windowOffsetUs { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("noPrePingWindowOffsetUs")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("An offset in uSeconds used to calculate the start of the data to use for frequency analysis when no peak was found from the previous pre-ping")]
        public float noPrePingWindowOffsetUs { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("srWidthThreshold")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("The minimum SR width in uSeconds to use before considering the frequency data to be valid")]
        public float srWidthThreshold { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("length")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Length of the signal to analyze in uSeconds")]
        public float length { get; set; }


        /// <summary>
        /// Copied unchanged as frequencyPowerDeltaLimit. The constructor sets it to 0.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("deltaFreqPowerLimit")]
        [Category("DaqFrequencyParms")]
        [Browsable(true)]
        [Description("Maximum value of (the the sum of the powers in frequencyRanges[1] - sum of the powers in frequencyRanges[0])/total frequency power")]
        public float deltaFreqPowerLimit { get; set; }

        /// <summary>
        /// ToStructure reads only elements 0 and 1. An array with fewer than two entries, or a null
        /// slot, makes ToStructure throw. Any extra entries are serialized but ignored. With
        /// XmlElement on an array, XmlSerializer writes each entry as a repeated FrequencyRange
        /// element, with no wrapper element.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("FrequencyRange")]
        [Category("DaqMipParms")]
        [ReadOnly(false)]
        [Browsable(true)]
        [Description("Defines the range of frequencies to analyze")]
        public DaqMipFrequencyRange[] FrequencyRanges { get; set; }

        /// <summary>
        /// The default values mirror the over-power part of the frequency analysis: a 1.28 µs
        /// signal length and two adjacent bands. The bands meet at 9.5 MHz and together cover 6.0
        /// to 12.4 MHz. The array is created with exactly the two entries that ToStructure expects.
        /// </summary>
        public DaqMipOverPowerDetection()
        {
            windowOffsetUs = 0.65f;
            noPrePingWindowOffsetUs = 0.75f;
            srWidthThreshold = 0.4f;
            length = 1.28f;
            deltaFreqPowerLimit = 0;
            FrequencyRanges = new DaqMipFrequencyRange[2];
            FrequencyRanges[0] = new DaqMipFrequencyRange(6.0f, 9.5f);
            FrequencyRanges[1] = new DaqMipFrequencyRange(9.5f, 12.4f);
        }

        /// <summary>
        /// Fixed-shape copy of the settings. The two bands are inline structs rather than an array,
        /// which is why ToStructure maps index 0 to frequencyRange1 and index 1 to frequencyRange2.
        /// </summary>
        [Browsable(false)]
        public struct sOverPowerDetection
        {
            public bool enabled;
            public uint windowOffset;
            public uint noPrePingWindowOffset;
            public uint srWidthThreshold;
            public uint length;
            public float frequencyPowerDeltaLimit;
            public DaqMipFrequencyRange.sFrequencyRange frequencyRange1;
            public DaqMipFrequencyRange.sFrequencyRange frequencyRange2;
        }

        /// <summary>
        /// Turns each microsecond value into ticks and casts it to uint. It copies enabled and the
        /// power-delta limit as they are, and turns the first two bands into their struct form.
        /// </summary>
        public sOverPowerDetection ToStructure()
        {
            sOverPowerDetection s = new sOverPowerDetection();
            s.enabled = enabled;
            // The same DaqBase conversion is used for all four time values. Changing units here
            // changes every tick count the struct carries.
            s.windowOffset = (uint)DaqBase.ConvertMicroSecondsToTicks(windowOffsetUs);
            s.noPrePingWindowOffset = (uint)DaqBase.ConvertMicroSecondsToTicks(noPrePingWindowOffsetUs);
            s.srWidthThreshold = (uint)DaqBase.ConvertMicroSecondsToTicks(srWidthThreshold);
            s.length = (uint)DaqBase.ConvertMicroSecondsToTicks(length);
            s.frequencyPowerDeltaLimit = deltaFreqPowerLimit;
            s.frequencyRange1 = FrequencyRanges[0].ToStructure();
            s.frequencyRange2 = FrequencyRanges[1].ToStructure();

            return s;
        }
    }

    /// <summary>
    /// DVA capture settings. Unlike the other classes here, it defines no ToStructure; its values
    /// are reached only through these properties.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqDvaParms
    {
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("enabled")]
        [Category("DaqDvaParms")]
        [Browsable(true)]
        [Description("Enable or disable DVA measurment")]
        public bool enabled { get; set; }

        /// <summary>
        /// The property name is spelled this way in both the property and the XML attribute name.
        /// Renaming either one changes the serialized form.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("compressedEnvolopeLength")]
        [Category("DaqDvaParms")]
        [Browsable(true)]
        [Description("The number envelope samples for each element of the DVA image")]
        public int compressedEnvolopeLength { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("compressionFactor")]
        [Category("DaqDvaParms")]
        [Browsable(true)]
        [Description("The number envelope samples for each element of the DVA image")]
        public int compressionFactor { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("firstDropIndex")]
        [Category("DaqDvaParms")]
        [Browsable(true)]
        [Description("The zero based index of the first drop for which a DVA image will be computed.")]
        public int firstDropIndex { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("dropSampleRate")]
        [Category("DaqDvaParms")]
        [Browsable(true)]
        [Description("Defines the frequency with which DVA images are produced. A DVA image is produced for every 'dropSampleRate' drops")]
        public int dropSampleRate { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("maxImages")]
        [Category("DaqDvaParms")]
        [Browsable(true)]
        [Description("Defines the maximum number of DVA images that will be produced for this transfer.  Set to 0 to leave unlimited.")]
        public int maxImages { get; set; }

        /// <summary>
        /// Only enabled is set explicitly. The int settings keep their default of 0, and for
        /// maxImages that default is described as the unlimited setting.
        /// </summary>
        public DaqDvaParms()
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Root of the MIP settings tree. It owns the Sweep, Eject, EjectionThreshold, Frequency and
    /// OverPowerDetection children, and its ToStructure reads all of them into one flat struct.
    /// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipParms
    {
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("enabled")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Enable MIP measurment")]
        public bool enabled { get; set; }

        /// <summary>
        /// Converted to ticks in ToStructure. A value of 0 gives a zero-tick period.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("solveMIPPeriodUs")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Time between start to start of loop  in microseconds for solving MIP, derives from SolveMIPRepRateHz.  A value of 0 means as fast as possible")]
        public float solveMIPPeriodUs { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("windowSizeUs")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("MIP window size in uSeconds.")]
        public float windowSizeUs { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("windowOffsetUs")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Offset of MIP window with respect to pre-ping peak in uSeconds.")]
        public float windowOffsetUs { get; set; }

        /// <summary>
        /// Entered as a percentage. ToStructure divides it by 100, so the default 37 becomes 0.37
        /// in peakThreshold.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("peakThresholdPercent")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Percentage of peak used as reference value at which to measure the base of the right hand side of Hilbert Envelope")]
        public float peakThresholdPercent { get; set; }

        /// <summary>
        /// Any negative value, not only -1, makes ToStructure copy the right-hand fraction. A value
        /// of 0 is kept as a 0.0 fraction.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("leftHandPeakThresholdPercent")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Percentage of peak used as reference value at which to measure the base of the left hand side of Hilbert Envelope. Specify -1 to be the same as right hand side")]
        public float leftHandPeakThresholdPercent { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("useSmoothing")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Determine whether to use the smooted or unsmoothed envelope")]
        public bool useSmoothing { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("useRightHandSmoothing")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("If true, only smooth the right hand side of the envelope. It is an error for both useSmoothing and useRightHandSmoothing to be true")]
        public bool useRightHandSmoothing { get; set; }


        /// <summary>
        /// Entered in microseconds, then stored as ticks in sDaqMipParms.smoothingOffset.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlAttribute("smoothingOffset")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("An offset in uSeconds relative to the two ends of the unsmoothed mound to use for smoothing")]
        public float smoothingOffset { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("enableDynamicWindow")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("Determine whether to dynamically adjust the MIP window")]
        public bool enableDynamicWindow { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("dynamicWindowThresholdUs")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("The minimum mound size in uSeconds required before dynamic window adjustments are made")]
        public float dynamicWindowThresholdUs { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute("useMoundHeight")]
        [Category("DaqMipParms")]
        [Browsable(true)]
        [Description("If set, use mound heigh rather than mound width or frequency to measure mound")]
        public bool useMoundHeight { get; set; }

        /// <summary>
        /// The child objects below are dereferenced without null checks in ToStructure. If any
        /// child, or Sweep.Amplitude or Sweep.Oscillation, is null, the call throws a
        /// NullReferenceException.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("Sweep")]
        [Category("DaqMipParms")]
        [ReadOnly(false)]
        [Browsable(true)]
        [Description("A Sweep node is a child of the MIP node and contains MIP Sweep parameters. ")]
        public DaqMipSweep Sweep { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("Ejection")]
        [Category("DaqCapture")]
        [ReadOnly(false)]
        [Browsable(true)]
        [Description("An Eject node is a child of the MIP node and contains parameters to eject after obtaining MIP amplitude. ")]
        public DaqMipEject Eject { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("EjectionThreshold")]
        [Category("DaqCapture")]
        [ReadOnly(false)]
        [Browsable(true)]
        [Description("An EjectionThreshold node is a child of the MIP node and contains parameters to find the ejection threhsold after obtaining MIP amplitude. ")]
        public DaqMipEjectionThreshold EjectionThreshold { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("Frequency")]
        [Category("DaqCapture")]
        [ReadOnly(false)]
        [Browsable(true)]
        [Description("An Frequency node is a child of the MIP node and contains parameters to caputure and use frequency data. ")]
        public DaqMipFrequency Frequency { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("OverPowerDetection")]
        [Category("DaqCapture")]
        [ReadOnly(false)]
        [Browsable(true)]
        [Description("An OverPowerDetection node is a child of the MIP node and contains parameters to detect being overpowered. ")]
        public DaqMipOverPowerDetection OverPowerDetection { get; set; }

        /// <summary>
        /// Sets the MIP window to 1.28 µs with a 0.15 µs offset and a 37 % right-hand threshold.
        /// The left-hand threshold is set to -1 so that it follows the right-hand one. The
        /// constructor then creates every child object, which ToStructure relies on.
        /// </summary>
        public DaqMipParms()
        {
            windowSizeUs = 1.28f;
            windowOffsetUs = 0.15f;
            peakThresholdPercent = 37.0f;
            leftHandPeakThresholdPercent = (float)(-1.0);
            enabled = false;
            useSmoothing = true;
            useRightHandSmoothing = false;
            smoothingOffset = 0.05f;
            enableDynamicWindow = true;
            dynamicWindowThresholdUs = 0.3f;
            useMoundHeight = false;
            Sweep = new DaqMipSweep();
            this.Eject = new DaqMipEject();
            EjectionThreshold = new DaqMipEjectionThreshold();
            Frequency = new DaqMipFrequency();
            OverPowerDetection = new DaqMipOverPowerDetection();
        }

        /// <summary>
        /// Turns an amplitude ratio in dB into a linear factor, 10^(db/20). For example, 20 dB
        /// gives 10, 6 dB gives about 1.995, and 0 dB gives 1.
        /// </summary>
        private float DbToFactor(float db)
        {

            return (float)Math.Pow(10, (float)(db / 20f));
        }

        /// <summary>
        /// Gives the change relative to unity instead of the full factor. For example, 6 dB gives
        /// about 0.995, 0 dB gives 0, and -6 dB gives about -0.499.
        /// </summary>
        private float DbToDeltaFactor(float db)
        {
            return this.DbToFactor(db) - 1;
        }

        /// <summary>
        /// Returns the struct boxed as Object, so callers must cast or unbox it to sDaqMipParms to
        /// read its fields. The struct is built from scratch on each call, so later edits to this
        /// object do not change a struct already returned.
        /// </summary>
        public Object ToStructure()
        {
            // A new struct starts with every field at zero, false or a zeroed nested struct. Only
            // the fields assigned below carry settings.
            sDaqMipParms p = new sDaqMipParms();

            p.enabled = enabled;
            p.solveMIPPeriod = (uint)DaqBase.ConvertMicroSecondsToTicks(solveMIPPeriodUs);
            p.windowSize = (uint)DaqBase.ConvertMicroSecondsToTicks(windowSizeUs);
            p.windowOffset = (uint)DaqBase.ConvertMicroSecondsToTicks(windowOffsetUs);
            // Percentage to fraction: for example, 37 gives 0.37. The left-hand value below is
            // then either this same fraction or its own percentage divided by 100.
            p.peakThreshold = peakThresholdPercent / 100.0f;
            // Any negative value selects the right-hand fraction. With the defaults (37 and -1),
            // both thresholds end up as 0.37.
            if (leftHandPeakThresholdPercent < 0)
            {
                p.leftHandPeakThresholdPercent = p.peakThreshold;
            }
            else
            {
                // The struct field name ends in Percent, but it receives the fraction. For
                // example, 25 becomes 0.25.
                p.leftHandPeakThresholdPercent = leftHandPeakThresholdPercent / 100.0f;
            }
            p.useSmoothing = useSmoothing;
            p.useRightHandSmoothing = useRightHandSmoothing;
            p.smoothingOffset = (uint)DaqBase.ConvertMicroSecondsToTicks(smoothingOffset);
            p.enableDynamicWindow = enableDynamicWindow;
            p.dynamicWindowThreshold = (uint)DaqBase.ConvertMicroSecondsToTicks(dynamicWindowThresholdUs);
            p.useMoundHeight = useMoundHeight;

            // The Sweep time targets, including targetHeightUs, go through the same
            // microsecond-to-tick conversion as the window values.
            p.targetWidth = (uint)DaqBase.ConvertMicroSecondsToTicks(Sweep.targetWidthUs);
            p.targetTolerance = (uint)DaqBase.ConvertMicroSecondsToTicks(Sweep.targetToleranceUs);
            p.minTries = Sweep.minTries;
            p.maxTries = Sweep.maxTries;
            p.powerSweep = Sweep.powerSweep;
            p.targetHeight = (uint)DaqBase.ConvertMicroSecondsToTicks(Sweep.targetHeightUs);

            // The amplitude settings are copied in their original dB and exponent units. The
            // linear conversion is applied only to the Eject and EjectionThreshold values below.
            p.ampFactorDb = Sweep.Amplitude.adjustmentFactorDb;
            p.ampDeltaTargetExponent = Sweep.Amplitude.deltaTargetExponent;
            p.ampConstDb = Sweep.Amplitude.adjustmentConstantDb;
            p.ampFreqDomainConst = Sweep.Amplitude.freqDomainConst;
            // maxVolts is the only value in this file converted with
            // DaqBase.ConvertVoltageToScaledAmplifier. Its result is stored in the uint ampMax.
            p.ampMax = DaqBase.ConvertVoltageToScaledAmplifier(Sweep.Amplitude.maxVolts);
            p.ampMaxDb = Sweep.Amplitude.maxDb;
 
            // Oscillation widths become ticks, while counts and the Hz adjustment are copied
            // directly.
            p.minOscillationWidth = (uint)DaqBase.ConvertMicroSecondsToTicks(Sweep.Oscillation.minWidthUs);
            p.oscillationThreshold = (uint)DaqBase.ConvertMicroSecondsToTicks(Sweep.Oscillation.thresholdUs);
            p.maxOscillations = Sweep.Oscillation.maxOscillations;
            p.maxRepRateAdjustments = Sweep.Oscillation.maxRepRateAdjustments;
            p.repRateAdjustmentHz = Sweep.Oscillation.repRateAdjustmentHz;
            p.coolingOffCount = Sweep.Oscillation.coolingOffCount;

            // Eject
            p.numEjections = (uint)Eject.count;

            // Stored as a delta from unity. For example, an amplitudeAdjustmentDb of 6 gives about
            // 0.995, and 0 dB gives 0.
            p.ejectionAmpDelta = DbToDeltaFactor(Eject.amplitudeAdjustmentDb);

            // The Eject count settings are cast to uint. The cast does not change whole values
            // from 0 upward.
            p.reavaluationPeriod = (uint)Eject.countPerMIP;
            p.ejectCoefficientA = Eject.coefficientA;
            p.ejectCoefficientB = Eject.coefficientB;
            // Unlike ejectionAmpDelta, this keeps the full factor. For example, 0 dB gives a gain
            // of 1 and 20 dB gives 10.
            p.thresh2TransferGain = DbToFactor(Eject.thresh2TransferDb);

            //EjectionThreshold
            p.maxEjectionThresholdAttempts = (uint)EjectionThreshold.maxTries;

            // The same dB-to-delta conversion as ejectionAmpDelta. For example, -6 dB gives about
            // -0.499.
            p.ejectionThresholdAmpConst = DbToDeltaFactor(EjectionThreshold.amplitudeAdjustmentDb);

            // A zero percentage is mapped to the sentinel -1 in the struct, not to a computed
            // fraction.
            if (EjectionThreshold.widthThresholdPercent == 0)
            {
                p.ejectionWidthThreshold = -1;
            }
            else
            {
                p.ejectionWidthThreshold = (100 - EjectionThreshold.widthThresholdPercent) / 100;
            }

            // The SR-width, window offset and window length settings become ticks.
            // srAmpThresholdDb becomes a full linear factor.
            p.ejectionThresholdMinSrWidth = (uint)DaqBase.ConvertMicroSecondsToTicks(EjectionThreshold.minSrWidthUs);
            p.ejectionThresholdSrAmpFactor = DbToFactor(EjectionThreshold.srAmpThresholdDb);
            p.ejectionThresholdWindowOffset = (uint)DaqBase.ConvertMicroSecondsToTicks(EjectionThreshold.windowOffsetUs);
            p.ejectionThresholdWindowLength = (uint)DaqBase.ConvertMicroSecondsToTicks(EjectionThreshold.windowLengthUs);
            p.ejectionThresholdMinSignalStrength = EjectionThreshold.minSignalStrength;
            // Zero again selects the sentinel -1. For any other value, the complement fraction is
            // stored: 20 gives (100 - 20) / 100 = 0.8, and 100 gives 0.
            if (EjectionThreshold.signalStrengthThresholdPercent == 0)
            {
                p.ejectionThresholdSignalThreshold = -1;
            }
            else
            {
                p.ejectionThresholdSignalThreshold = (100.0f - EjectionThreshold.signalStrengthThresholdPercent) / 100.0f;

            }


            // Frequency
            p.frequencyRange = Frequency.FrequencyRange.ToStructure();
            // The frequency band is embedded as an sFrequencyRange in MHz. The time values become
            // ticks, and the remaining settings are copied in their original units.
            p.freqLength = (uint)DaqBase.ConvertMicroSecondsToTicks(Frequency.length);
            p.freqTargetNullSpacingMhz = Frequency.targetNullSpacingMhz;
            p.freqSrWidthThreshold = (uint)DaqBase.ConvertMicroSecondsToTicks(Frequency.srWidthThresholdUs);
            p.freqMaxSrWidth = (uint)DaqBase.ConvertMicroSecondsToTicks(Frequency.maxSrWidth);
            p.freqNoPrePingWindowOffset = (uint)DaqBase.ConvertMicroSecondsToTicks(Frequency.noPrePingWindowOffsetUs);
            p.freqMinPeakToValleyFactor = Frequency.minPeakToValleyFactor;
            p.freqMinNullSpacePeakMhz = Frequency.minNullSpacePeakMhz;
            p.freqMaxNullSpacePeakMhz = Frequency.maxNullSpacePeakMhz;
            p.freqUseLocalMaxForPVThreshold = Frequency.useLocalMaxForPVThreshold;
            p.freqCoefficientATarget = Frequency.coefficientATarget;
            p.freqCoefficientATolerence = Frequency.coefficientATolerence;
            p.freqMinCoefficientAR2 = Frequency.minCoefficientAR2;
            p.freqValidNullSpaceThresholdMhz = Frequency.validNullSpaceThresholdMhz;
            p.freqMinValidCoeeficientAValues = Frequency.minValidCoeeficientAValues;


            //MipOverPowerDetection
            p.overPowerDetection = OverPowerDetection.ToStructure();

            // The struct is boxed here as it is returned through the Object return type.
            return p;
        }

        /// <summary>
        /// Flat copy of all MIP settings. A C# struct uses sequential layout by default, so the
        /// declaration order below, not the order of assignment in ToStructure, fixes the field
        /// layout. Reordering or inserting fields changes that layout.
        /// </summary>
        [Browsable(false)]
        public struct sDaqMipParms
        {
            public bool enabled;
            public uint solveMIPPeriod;
            public uint windowSize;
            public uint windowOffset;
            /// <summary>
            /// Holds a fraction of the peak, for example 0.37, not a percentage.
            /// </summary>
            public float peakThreshold;
            /// <summary>
            /// Despite the name, this holds a fraction, as does peakThreshold.
            /// </summary>
            public float leftHandPeakThresholdPercent;
            public bool useSmoothing;
            public uint smoothingOffset;
            public bool useRightHandSmoothing;
            public bool enableDynamicWindow;
            public uint dynamicWindowThreshold;
            public bool powerSweep;
            public uint targetWidth;
            public uint targetTolerance;
            public uint minTries;
            public uint maxTries;
            public float ampFactorDb;
            public float ampDeltaTargetExponent;
            public float ampConstDb;
            public float ampFreqDomainConst;
            /// <summary>
            /// Holds the output of DaqBase.ConvertVoltageToScaledAmplifier, not volts.
            /// </summary>
            public uint ampMax;
            public float ampMaxDb;
            public uint minOscillationWidth;
            public uint oscillationThreshold;
            public uint maxOscillations;
            public uint maxRepRateAdjustments;
            public float repRateAdjustmentHz;
            public uint coolingOffCount;
            public uint numEjections;
            /// <summary>
            /// Holds the dB setting minus unity as a linear delta, not dB.
            /// </summary>
            public float ejectionAmpDelta;
            public uint reavaluationPeriod;
            public float ejectCoefficientA;
            public float ejectCoefficientB;
            public float thresh2TransferGain;
            public uint maxEjectionThresholdAttempts;
            public float ejectionThresholdAmpConst;
            /// <summary>
            /// Holds -1 when the EjectionThreshold width percentage is 0. Otherwise it holds the
            /// converted percentage.
            /// </summary>
            public float ejectionWidthThreshold;
            public uint ejectionThresholdMinSrWidth;
            public uint ejectionThresholdWindowOffset;
            public uint ejectionThresholdWindowLength;
            public float ejectionThresholdSrAmpFactor;
            public float ejectionThresholdMinSignalStrength;
            /// <summary>
            /// Holds -1 when the signal strength percentage is 0. Otherwise it holds the complement
            /// fraction, for example 0.8 for 20 %.
            /// </summary>
            public float ejectionThresholdSignalThreshold;
            public DaqMipFrequencyRange.sFrequencyRange frequencyRange; // (start and end frequency in MHz)
            public uint freqLength;
            public float freqTargetNullSpacingMhz;
            public uint freqSrWidthThreshold;
            public uint freqMaxSrWidth;
            public uint freqNoPrePingWindowOffset;
            public float freqMinPeakToValleyFactor;
            public bool freqUseLocalMaxForPVThreshold;
            public float freqMinNullSpacePeakMhz;
            public float freqMaxNullSpacePeakMhz;
            public float freqCoefficientATarget;
            public float freqCoefficientATolerence;
            public float freqMinCoefficientAR2;
            public float freqValidNullSpaceThresholdMhz;
            public uint freqMinValidCoeeficientAValues;
            public bool useMoundHeight;
            public uint targetHeight;
            /// <summary>
            /// A nested struct copied by value from DaqMipOverPowerDetection.ToStructure, holding
            /// its two bands inline.
            /// </summary>
            public DaqMipOverPowerDetection.sOverPowerDetection overPowerDetection;
        }
    }
}
