using System;
using System.Xml.Serialization;

using System.Runtime.Serialization;
using System.ComponentModel;
using Mirovex.Core.Daq;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    ///  A set of parameters to control the execution of a health check
    /// </summary>
    [Serializable]
    [DataContract]
    [DrillDown]
    public class HealthCheckParms
    {
        /// <summary>
        /// The maximum number of plates that can be loaded between health checks
        /// </summary>
        [DataMember]
        [Category("Scheduling")]
        [XmlElement("MaxPlateLoadsPerHealthCheck")]
        [Description("The maximum number of times the source plate can be loaded between health checks.  The system will keep track of how many plates have been loaded since the last health check.  If that # exceeds MaxPlateLoadsPerHealthCheck, a health check will be initiated on the next plate load.")]
        public double MaxPlateLoadsPerHealthCheck { get; set; }

        /// <summary>
        /// The maximum amount of time that can pass between health checks
        /// </summary>
        [DataMember]
        [Category("Scheduling")]
        [XmlElement("HealthCheckFrequencyHours")]
        [Description("The amount of time between health checks.  The system will keep track of  the last time that a health check was performed.  If has been more than  HealthCheckFrequencyHours, a health check will be initiated on the next plate load.")]
        public double HealthCheckFrequencyHours { get; set; }

        /// <summary>
        /// Included a full transducer frequecy response scan in the health check
        /// </summary>
        [DataMember]
        [Category("Scheduling")]
        [XmlElement("IncludeTFR")]
        [Description("Run Transducer Frequency Response during health check.")]
        public bool IncludeTFR { get; set; }

        /// <summary>
        /// Include a full focal sweep in the health check
        /// </summary>
        [DataMember]
        [Category("Scheduling")]
        [XmlElement("IncludeFocalSweep")]
        [Description("Run Focal Sweep during health check.")]
        public bool IncludeFocalSweep { get; set; }

        /// <summary>
        /// Indicates whether to include the averaged peak amplitude in the tfr data for diagnostics or firmware development
        /// </summary>
        [DataMember]
        [Category("General")]
        [XmlElement("LogTFREchoAmplitude")]
        [Description("If true, log the averaged raw echo amplitude in the use data")]
        public bool LogTFREchoAmplitude { get; set; }

        
        /// <summary>
        ///  Charateristics of the baseline echo
        /// </summary>
        [DataMember]
        [Category("General")]
        [XmlElement("Baseline")]
        [ParentNode("HealthCheckBaseline", 19)]
        [Description("The recorded baseline parameters from a previous tranducer frequency response measurement")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public HealthCheckBaseline Baseline { get; set; }

        /// <summary>
        /// THe tolerances allowed around the baseline
        /// </summary>
        [DataMember]
        [Category("General")]
        [XmlElement("Tolerance")]
        [ParentNode("HealthCheckTolerance", 20)]
        [Description("The tolerance parameters to be used to compare the results of the healthcheck and the recorded baseline parameters")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public HealthCheckTolerance Tolerance { get; set; }

        /// <summary>
        ///  A teachpoint to go to before starting the health check
        /// </summary>
        [DataMember]
        [Category("Position")]
        [XmlElement("TeachPointName")]
        [Description("The name of the teachpoint to used to get to the proper health check position")]
        public String TeachPointName { get; set; }

        /// <summary>
        /// The initial guess of the focal depth
        /// </summary>
        [DataMember]
        [Category("Position")]
        [XmlElement("BootstrapZ")]
        [Description("The starting Z position for healtcheck bootstrap")]
        public double BootstrapZ { get; set; }

        /// <summary>
        /// Width of the accepted window, in microseconds, used when searching for the bootstrap
        /// echo.
        /// </summary>
        [DataMember]
        [Category("Position")]
        [XmlElement("BootstrapToleranceUs")]
        [Description("The bootstrap tolerance in uSeconds")]
        public double BootstrapToleranceUs { get; set; }

        /// <summary>
        /// The DaqProgram to use when scanning the Z axis of the survey plate to determine the optimum BB distance for the rest of hte healthcheck.
        /// </summary>
        [DataMember]
        [Category("Position")]
        [XmlElement("BoostrapXml")]
        [Description("The ping waveform to execute during bootstrap")]
        public DaqWaveformString BoostrapXml { get; set; }

        /// <summary>
        /// The DaqProgram to use to establish a BB baseline.
        /// </summary>
        [DataMember]
        [Category("Survey")]
        [XmlElement("BBBaselinePing")]
        [Description("The ping waveform to execute to establish a BB baseline")]
        public DaqWaveformString BBBaselinePing { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public HealthCheckParms()
        {
            // NaN marks scheduling and position values that have not been configured; comparisons
            // with NaN are always false, so code reading these must test for NaN explicitly.
            MaxPlateLoadsPerHealthCheck = double.NaN;
            HealthCheckFrequencyHours = double.NaN;
            IncludeTFR = true;
            IncludeFocalSweep = true;
            LogTFREchoAmplitude = false;
            Baseline = new HealthCheckBaseline();
            Tolerance = new HealthCheckTolerance();
            TeachPointName = String.Empty;
            BootstrapZ = double.NaN;
            // The only numeric default given a real value; the other numeric settings start unset
            // as NaN.
            BootstrapToleranceUs = 0.01;

            // Both waveforms start from the built-in programs below, so a deserialized object
            // without these elements still has a runnable ping.
            BoostrapXml = new DaqWaveformString(DefaultBoostrapXml);
            BBBaselinePing = new DaqWaveformString(DefaultBBBaselineXml);
        }

        // Default bootstrap XML DaqProgram
        public const String DefaultBoostrapXml = "<?xml version=\"1.0\" encoding=\"utf-16\" standalone=\"yes\"?><DaqProgram name = \"HeathCheckBootstrapPing\" txDelay=\"10\" rxDelay=\"5\" ampRamp=\"10\" triggerType=\"immediate\">" +
        "    <Ping name = \"BootstrapPing\" waitForTrigger=\"false\" start=\"0\" sync=\"true\" delay=\"0\" amplitude=\"0.2\" receive=\"true\"" +
        "       waveform=\"+3=2-3\" mipPrePing=\"false\" mip=\"false\" mipEjectThreshold=\"false\" mipReportWidth=\"false\" frequency=\"false\" />" +
        "    <Capture start = \"20\" length=\"30\" saturationThreshold=\"0\" smoothingKernel=\"10\">" +
        "        <Results>" +
        "            <Peaks threshold = \"125\" kernel=\"20\" />" +
        "        </Results>" +
        "    </Capture>" +
        "</DaqProgram>";


        /// <summary>
        /// Runs the same ping 100 times in a loop with a short capture, giving repeated echoes to
        /// average for the baseline; the bootstrap program instead sends one ping with a longer
        /// capture window.
        /// </summary>
        public const String DefaultBBBaselineXml = "<?xml version=\"1.0\" encoding=\"utf-16\" standalone=\"yes\"?><DaqProgram name = \"TransducerBandwidthPing\" txDelay=\"10\" rxDelay=\"5\" ampRamp=\"10\" triggerType=\"immediate\">" +
        "    <Loop name = \"PingLoop\" waitForTrigger=\"false\" start=\"0\" sync=\"false\" delay=\"0\" count=\"100\" forever=\"false\" period=\"100\">" +
        "        <Ping name = \"AmpPing\" waitForTrigger=\"false\" start=\"0\" sync=\"true\" delay=\"0\" amplitude=\"0.2\" receive=\"true\" " +
        "           waveform =\"+3=2-3\" mipPrePing=\"false\" mip=\"false\" mipEjectThreshold=\"false\" mipReportWidth=\"false\" frequency=\"false\" />" +
        "    </Loop>" +
        "    <Capture start = \"0\" length=\"0.5\" saturationThreshold=\"0\" smoothingKernel=\"10\">" +
        "        <Results>" +
        "            <Peaks threshold = \"125\" kernel=\"20\" />" +
        "        </Results>" +
        "    </Capture>" +
        "</DaqProgram>";
    }
}
