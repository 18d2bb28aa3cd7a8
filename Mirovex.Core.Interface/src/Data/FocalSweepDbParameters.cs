/*
 * Holds the configuration for a focal sweep as a serializable settings object. It carries a start,
 * end and step position in millimetres, averaging and curve-fit counts, the DAQ ping programs as
 * XML, and power-window offsets and ToF limits in microseconds. The constructor fills in defaults,
 * including a built-in ping program, and leaves the window offsets and ToF limits at NaN until
 * they are configured. No member validates the values or relates them to one another.
 */
using System;
using System.Runtime.Serialization;
using Mirovex.Core.Daq;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    public class FocalSweepDbParameters
    {
        /// <summary>
        /// Default DAQ program text is a UTF-16 XML document for one immediate-trigger program
        /// holding a single Ping and a Capture with a Peaks result. The constructor wraps it in a
        /// DaqWaveformString, so editing this text changes the ping program that every new instance
        /// starts with.
        /// </summary>
        public const String DefaultFocalSweepml = "<?xml version=\"1.0\" encoding=\"utf-16\" standalone=\"yes\"?>\r\n" +
                                                  "<DaqProgram name = \"ToFFocusPing\" triggerType=\"immediate\">\r\n" +
                                                  "     <Ping name = \"Ping1\" waitForTrigger=\"false\" start=\"0\" sync=\"true\" delay=\"0\"" +
                                                  " amplitude=\"0.05\" receive=\"true\" waveform=\"+3=2-3\" mipPrePing=\"false\" mip=\"false\" mipEjectThreshold=\"false\"" +
                                                  " mipReportWidth=\"false\" frequency=\"false\" />\r\n" +
                                                  "     <Capture start = \"20\" length=\"20\" saturationThreshold=\"0\" smoothingKernel=\"10\">\r\n" +
                                                  "          <Results >\r\n" +
                                                  "               <Peaks threshold=\"200\" kernel=\"0.08\" />\r\n" +
                                                  "          </Results>\r\n" +
                                                  "</Capture>\r\n" +
                                                  "</DaqProgram>\r\n";

        /// <summary>
        /// DataContractSerializer does not run this constructor when deserializing, so members
        /// absent from the stream come back as 0 or null rather than these defaults; only instances
        /// built with new get them. StartPositionInMm and EndPositionInMm stay at 0, so a fresh
        /// instance describes a zero-length sweep.
        /// </summary>
        public FocalSweepDbParameters()
        {
            AverageCount = 3;
            CurveFitLength = 20;
            PingProgramXml = new DaqWaveformString(DefaultFocalSweepml);
            // The optional program starts as an empty DaqWaveformString object rather than null.
            OptionalPingProgramXml = new DaqWaveformString();
            FdmlName = "default";
            IncrementMm = 0.1;
            BBTBPowerPeakFactor = 0.1;
            // NaN marks the four power-window offsets as unset and keeps them distinct from a
            // configured offset of 0.
            BBPowerWindowStartOffsetUs = Double.NaN;
            BBPowerWindowEndOffsetUs = Double.NaN;
            TBPowerWindowStartOffsetUs = Double.NaN;
            TBPowerWindowEndOffsetUs = Double.NaN;
            // Both ToF limits default to NaN, which their attached descriptions say means the
            // limit is not used.
            MinValidToFFocusUsec = Double.NaN;
            MaxValidToFFocusUsec = Double.NaN;
        }

        [DataMember]
        public double StartPositionInMm { get; set; }
        [DataMember]
        public double EndPositionInMm { get; set; }
        [DataMember]
        public double IncrementMm { get; set; }
        [DataMember]
        public int AverageCount { get; set; }
        [DataMember]
        public int CurveFitLength { get; set; }
        [DataMember]
        public DaqWaveformString PingProgramXml { get; set; }
        [DataMember]
        public String FdmlName { get; set; }
        [DataMember]
        public DaqWaveformString OptionalPingProgramXml { get; set; }
        [DataMember]
        public double BBTBPowerPeakFactor { get; set; }
        [DataMember] 
        public double BBPowerWindowStartOffsetUs { get; set; }
        [DataMember]
        public double BBPowerWindowEndOffsetUs { get; set; }
        [DataMember]
        public double TBPowerWindowStartOffsetUs { get; set; }
        [DataMember]
        public double TBPowerWindowEndOffsetUs { get; set; }
        [DataMember]
        [System.ComponentModel.Description("The minimum valid value of the time of flight focus, in uSeconds.  Used to validate new ToF values prior to setting them from certain public interfaces. Not used if set to NaN")]
        public double MinValidToFFocusUsec { get; set; }
        [DataMember]
        [System.ComponentModel.Description("The maximum valid value of the time of flight focus, in uSeconds.  Used to validate new ToF values prior to setting them from certain public interfaces. Not used if set to NaN")]
        public double MaxValidToFFocusUsec { get; set; }
    }
}
