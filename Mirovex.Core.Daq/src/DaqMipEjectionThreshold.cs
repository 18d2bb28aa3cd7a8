/*
 * Holds the settings for the search for an ejection threshold: the try limit, the dB step per try,
 * the percent drops in width and signal strength that mark ejection, the minimums to reach first,
 * and the time window measured against the pre-ping SR ToF. Each value is an XML attribute
 * editable in the property grid. Per the Descriptions, setting either percent to 0 turns off that
 * measurement, and a window length of 0 uses the rest of the capture.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqMipEjectionThreshold
    {
        [DataMember]
        [XmlAttribute("maxTries")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("The maximum number of times to try to find the ejection threshold.")]
        public uint maxTries { get; set; }
        [DataMember]
        [XmlAttribute("amplitudeAdjustmentDb")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("Increase in amplitude in dB for each step in the search for the ejection threshold.")]
        public float amplitudeAdjustmentDb { get; set; }
        /// <summary>
        /// Per its Description, at the default 20 percent a peak width of 1.0 µs counts as ejected
        /// once it falls to 0.8 µs.
        /// </summary>
        [DataMember]
        [XmlAttribute("widthThresholdPercent")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("Threshold used to determine when the ejection has occurred, expressed as a percentage drop relative to the maximum measured width. Set to 0 to disable width measurement.")]
        public float widthThresholdPercent { get; set; }
        [DataMember]
        [XmlAttribute("minSrWidthUs")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("The minimum SR width in uSeconds that must be acheived prior to reaching ejection threshold.")]
        public float minSrWidthUs { get; set; }
        [DataMember]
        [XmlAttribute("windowOffsetUs")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("Defines the left hand side of the ejection threshold window relative to the pre-ping SR ToF.")]
        public float windowOffsetUs { get; set; }
        [DataMember]
        [XmlAttribute("windowLengthUs")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("Defines the length of the ejection threshold window in uSeconds. 0 Indicates the rest of the captured window should be used.")]
        public float windowLengthUs { get; set; }
        /// <summary>
        /// A value in dB relative to the previous SR amplitude; the default is -1000.
        /// </summary>
        [DataMember]
        [XmlAttribute("srAmpThresholdDb")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("The minimum SR amplitude in dB relative to the previous SR amplitude")]
        public float srAmpThresholdDb { get; set; }
        [DataMember]
        [XmlAttribute("minSignalStrength")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("The minimum signal strength that must be acheived prior to reaching ejection threshold.")]
        public float minSignalStrength { get; set; }
        [DataMember]
        [XmlAttribute("signalStrengthThresholdPercent")]
        [Category("DaqMipEjectionThreshold")]
        [Browsable(true)]
        [Description("% by which the signal threshold must drop from maximum to be considered an ejection threshold.  Set to 0 to disable signal strength measurement. Set to 0 to disable signal strength measurements")]
        public float signalStrengthThresholdPercent { get; set; }

        /// <summary>
        /// Defaults: maxTries 0, a step of -0.1 dB, 20 percent width drop, 0.4 µs minimum SR width,
        /// a window from 0.15 µs lasting 1.28 µs, and signal strength checks off because both
        /// values are 0.
        /// </summary>
        public DaqMipEjectionThreshold()
        {
            maxTries = 0;
            amplitudeAdjustmentDb = -0.1f;
            widthThresholdPercent = 20;
            minSrWidthUs = 0.4f;
            srAmpThresholdDb = -1000;
            windowOffsetUs = 0.15f;
            windowLengthUs = 1.28f;
            minSignalStrength = 0;
            signalStrengthThresholdPercent = 0;
        }
    }
}
