/*
 * Defines the parts of a DAQ program that are edited as XML and shown in a property grid, and
 * converts each part into a plain struct through ToStructure. During that conversion, microsecond
 * values become ticks and volt values become counts through DaqBase helpers. DaqProgram is the
 * root: DeserializeMe builds the object graph from XML text, SerializeMe writes it back, and
 * ToStructure fills a header whose command count is recomputed by walking the command tree. Ping
 * and NOP extend the shared command header and take default names from static counters, which the
 * DaqProgram constructor resets. Waveforms pairs a DaqProgram with its XML text, producing the XML
 * lazily, and can hash any string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Mirovex.Core.Daq
{
    /// <summary>
    /// Defines the FrequencyReport ping attributes
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public partial class DaqFreqReportParms
    {
        /// <summary>
        /// Struct form of these parameters: offset and length hold ticks rather than microseconds,
        /// and the frequency range is nested in its own struct form.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public struct sFreqReportParms
        {
            public bool startRelativeToMipWindow;
            public uint startOffset;
            public uint length;
            public DaqMipFrequencyRange.sFrequencyRange frequencyRange;
        }
        /// <summary>
        /// Chooses the reference point for startOffsetUs: the MIP window when true, the start of
        /// capture when false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("startRelativeToMipWindow")]
        [System.ComponentModel.Category("DaqFrequencyParms"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("If true, the starting offset of the raw waveform is relative to the start of the MIP window, otherwise its relative to the start of capture")]
        public bool startRelativeToMipWindow { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("startOffsetUs")]
        [System.ComponentModel.Category("DaqFrequencyParms"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("The starting offset relative to the capture window or pre-ping in uSecond")]
        public float startOffsetUs { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("lengthUs")]
        [System.ComponentModel.Category("DaqFrequencyParms"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Length of the signal to analyze in uSeconds")]
        public float lengthUs { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlElement("FrequencyRange")]
        [System.ComponentModel.Category("DaqCapture"), System.ComponentModel.ReadOnly(false), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Specifies the lower the frequency range to be analyzed. ")]
        public DaqMipFrequencyRange FrequencyRange { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public DaqFreqReportParms()
        {
            //  defaults
            startRelativeToMipWindow = true;
            // A length of 0 converts to 0 ticks in ToStructure.
            startOffsetUs = 0;
            lengthUs = 0;
            // Created here so that ToStructure can call FrequencyRange.ToStructure without a null
            // check; replacing it with null would make ToStructure throw.
            FrequencyRange = new DaqMipFrequencyRange();
        }
        /// <summary>
        /// Converts both microsecond values with DaqBase.ConvertMicroSecondsToTicks and casts the
        /// results to uint, which drops any fractional tick. The struct is returned boxed as
        /// object, so callers unbox it to sFreqReportParms.
        /// </summary>
        public object ToStructure()
        {
            sFreqReportParms temp = new();
            temp.frequencyRange = FrequencyRange.ToStructure();
            temp.startRelativeToMipWindow = this.startRelativeToMipWindow;
            temp.startOffset = (uint)DaqBase.ConvertMicroSecondsToTicks(startOffsetUs);
            temp.length = (uint)DaqBase.ConvertMicroSecondsToTicks(lengthUs);
            return temp;
        }
    }
	
    /// <summary>
    /// DAQ NOP command
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute("NOP")]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public partial class NOP : DaqCommandHeader
    {
        /// <summary>
        /// Struct form of a NOP command, which carries nothing beyond the common command header.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public struct sDaqNOP
        {
            public sDaqCommandHeader header;
        }

        /// <summary>
        /// Shared by every NOP instance and raised by one on each construction, so default names
        /// are unique only until DaqProgram's constructor sets the counter back to 0.
        /// </summary>
        public static int nameID = 0;
        /// <summary>
        /// Name of the command wave: used for SL data header command - 
        /// see Legacy\data.c line 3007
        /// </summary>
        public static string CommandName = "NOP";

        /// <summary>
        /// After a reset, the first NOP built is named NOP0 and the next one NOP1.
        /// </summary>
        public NOP() : base()
        {
            //  default node name for XML editor
            Name = CommandName + nameID.ToString();
            nameID++;
            type = DaqCmdType.DaqCmdType_NOP;
            // Unlike Ping, a NOP sets sync to false explicitly.
            sync = false;   //  default
        }
        public override object ToStructure()
        {
            // The header fields come from the base class's ToHeaderStructure, which is cast to
            // sDaqCommandHeader.
            sDaqNOP temp = new();
            temp.header = (sDaqCommandHeader)this.ToHeaderStructure();
            return temp;
        }
        /// <summary>
        /// Makes an independent copy by writing the whole object graph to an in-memory binary
        /// stream and reading it back. Every object reachable from this command must be
        /// [Serializable], or Serialize throws.
        /// </summary>
        public override object DeepClone()
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, this);
                // The stream must be rewound after writing, or Deserialize would start reading at
                // its end.
                ms.Position = 0;
                return formatter.Deserialize(ms);
            }
        }
    }
    /// <summary>
    /// Defines the smoothing kernel ping attributes
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public partial class DaqSmoothingParms
    {
        /// <summary>
        /// The kernel size field is not stored on this class; the caller supplies it to
        /// ToStructure.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public struct sDaqSmoothingParms
        {
            public uint kernelSize;
            public bool smoothMipSrOnly;
        };
        /// <summary>
        /// When true, smoothing is limited to the edges of the MIP SR measurement and the rest of
        /// the signal stays 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("smoothMipSrOnly")]
        [System.ComponentModel.Category("DaqPeaksParms"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("If true, only smooth edges of the MIP SR measurement. The rest of the signal is left at 0")]
        public bool smoothMipSrOnly { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public DaqSmoothingParms()
        {
            smoothMipSrOnly = false;
        }
        /// <summary>
        /// The caller decides the kernel size, presumably shared with other settings; the value is
        /// copied unchanged, with no unit conversion.
        /// </summary>
        public object ToStructure(uint kernelSize)
        {
            sDaqSmoothingParms temp = new();
            temp.kernelSize = kernelSize;
            temp.smoothMipSrOnly = this.smoothMipSrOnly;
            return temp;
        }
    }
    /// <summary>
    /// Defines the MIP sweep attributes
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public partial class DaqMipSweep
    {
        /// <summary>
        /// The target, tolerance and height values are in microseconds, as their names and
        /// descriptions state; no conversion happens in this class.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("powerSweep")]
        [System.ComponentModel.Category("DaqMipSweep"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("If true, perform a power sweep.")]
        public bool powerSweep { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("targetWidthUs")]
        [System.ComponentModel.Category("DaqMipSweep"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("MIP target width in uSeconds.  Used when 'useHeight' attribute is cleared. For frequency based sweeps, used only for dynamic amplitude adjustment.")]
        public float targetWidthUs { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("targetToleranceUs")]
        [System.ComponentModel.Category("DaqMipSweep"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Tolerance of the target MIP width in uSeconds. Not used when doing frequency based sweeps")]
        public float targetToleranceUs { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("targetHeightUs")]
        [System.ComponentModel.Category("DaqMipSweep"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("MIP target height in uSeconds. Used when 'useHeight' attribute is set")]
        public float targetHeightUs { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("minTries")]
        [System.ComponentModel.Category("DaqMipSweep"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("MIP minimum tries prior to firing dops: for timing regulation.")]
        public uint minTries { get; set; }
        /// <summary>
        /// minTries and maxTries bound how many MIP attempts are made; the defaults are 0 and 100.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("maxTries")]
        [System.ComponentModel.Category("DaqMipSweep"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("MIP maximum tries.")]
        public uint maxTries { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlElement("Amplitude")]
        [System.ComponentModel.Category("DaqCapture"), System.ComponentModel.ReadOnly(false), System.ComponentModel.Browsable(true), System.ComponentModel.Description("An Amplitude node is a child of the MIP node and contains MIP Amplitude parameters. ")]
        public DaqMipAmplitude Amplitude { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlElement("Oscillation")]
        [System.ComponentModel.Category("DaqCapture"), System.ComponentModel.ReadOnly(false), System.ComponentModel.Browsable(true), System.ComponentModel.Description("An Oscillation node is a child of the MIP node and contains parameters used to detect and correct oscillation. ")]
        public DaqMipOscillation Oscillation { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public DaqMipSweep()
        {
            //  defaults
            targetWidthUs = 0.525f;
            // targetHeightUs is not assigned here, so it starts at 0.
            targetToleranceUs = 0.025f;
            minTries = 0;
            maxTries = 100;
            powerSweep = true;
            // The child Amplitude and Oscillation nodes are created up front so that a new sweep
            // has both, even before any XML fills them.
            Amplitude = new DaqMipAmplitude();
            Oscillation = new DaqMipOscillation();
        }
    }
    /// <summary>
    /// Defines the peaks ping attributes
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public partial class DaqPeaksParms
    {
        /// <summary>
        /// Struct form, with threshold in counts and kernel size in ticks.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public struct sDaqPeakParms
        {
            public uint threshold;
            public uint kernelSize;
        };

        /// <summary>
        /// Value used to convert volts to scaled amplitude
        /// </summary>
        public const double DAQ_SCALED_AMPLITUDE = 409.6;

        /// <summary>
        /// Peak threshold in volts (0-5) or counts (0-2047).
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("threshold")]
        [System.ComponentModel.Category("DaqPeaksParms"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Peak threshold in volts (0-5) or counts (0-2047).")]
        public float threshold { get; set; }
        /// <summary>
        /// Size of kernel used to calculate peaks in samples (2-30) or uSeconds (0.01-0.15)
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("kernel")]
        [System.ComponentModel.Category("DaqPeaksParms"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Size of kernel used to calculate peaks in samples (2-30) or uSeconds (0.01-0.15)")]
        public float kernelSize { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public DaqPeaksParms()
        {
            // Because 123 is greater than 5, ToStructure treats the default threshold as counts
            // rather than volts.
            threshold = 123.0f;
            kernelSize = 0.08f;
        }
        /// <summary>
        /// Both fields accept either of two units, and the unit is chosen by magnitude, so a value
        /// on the boundary picks one branch only.
        /// </summary>
        public object ToStructure()
        {
            sDaqPeakParms temp = new();
            // A threshold of exactly 5.0 is still treated as volts and becomes 2048 counts. Any
            // larger value, such as 6, is passed through as 6 counts.
            if (this.threshold <= 5.0f)
            {   //  convert volts to counts
                temp.threshold = (uint)(this.threshold * DAQ_SCALED_AMPLITUDE);
            }
            else
            {
                // The cast truncates the value, so a threshold of 123.9 becomes 123 counts.
                temp.threshold = (uint)(this.threshold);
            }
            // A kernel of exactly 1 goes to the microsecond branch. A kernel of 8.7 becomes 8
            // ticks through truncation, and the default 0.08 is converted from microseconds.
            if (this.kernelSize > 1)
            {   //  don't allow sub-sample size kernels
                temp.kernelSize = (uint)this.kernelSize;    //  assume ticks
            }
            else
            {
                temp.kernelSize = (uint)DaqBase.ConvertMicroSecondsToTicks(this.kernelSize);
            }
            return temp;
        }
	}
    /// <summary>
    /// Ultrasonic pulse for transducer
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute("Ping")]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public partial class Ping : DaqCommandHeader
    {
        /// <summary>
        /// Struct form of a ping: the common header with amplitude and receive overwritten, a bit
        /// mask of ping roles, and the waveform text.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public struct sDaqPing
        {
            public sDaqCommandHeader header;
            //  ping attributes
            public uint pingAttr;   //  bit 0 ISPRE - pre-ping tone burst, bit 1 (MIP) - apply mip algorithm
                //  bit 2 ISMIPET - MIP ejection threshold, 3 ISMIPRW - MIP width
                //  bit 4 - frequency analysis requested
                //  bit 5 - frequency analysis NOT to be included in MOUND measurement
                //  bit 6 - DVA data point (not available on ArdExe yet)
                //  bit 7 - DMA data point (not available on ArdExe yet)
            public string waveform;
        };

        /// <summary>
        /// A static counter shared by all Ping instances and advanced on each construction;
        /// DaqProgram's constructor resets it, which gives names Ping0, Ping1 and so on within a
        /// program.
        /// </summary>
        public static int nameID = 0;
        /// <summary>
        /// Name of the command wave: used for SL data header command - 
        /// see Legacy\data.c line 3007
        /// </summary>
        public static string CommandName = "Ping";
        /// <summary>
        /// Amplitude of pulse in volts. 0.5 V polarity determined by waveform (0.0-4.0v).
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("amplitude")]
        [System.ComponentModel.Category("Header"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Amplitude of pulse")]
        public float amplitude { get; set; }
        /// <summary>
        /// if TRUE, place in receive mode
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("receive")]
        [System.ComponentModel.Category("Header"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("if TRUE, place in receive mode")]
        public bool receive { get; set; }
        /// <summary>
        /// Waveform describes ping data in quantized units of 5ns. 
		/// For example, +3=2-1 is 15ns positive, 10ns zero, 5ns negative.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("waveform")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Waveform describes ping data in quantized units of 5ns. For example, +3=2-1 is 15ns positive, 10ns zero, 5ns negative.")]
        public string waveform { get; set; }
        /// <summary>
        /// Pre-ping tone burst
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("mipPrePing")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("if TRUE, this ping acts as an MIP pre-toneburst ping.")]
        public bool mipPrePing { get; set; }
        /// <summary>
        /// MIP algorithm detector
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("mip")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("if TRUE, this ping is used for MIP measurements.")]
        public bool mip { get; set; }
        /// <summary>
        /// Use this ping for MIP ejection threshold measurement
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("mipEjectThreshold")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("if TRUE, this ping is used for MIP ejection threshold measurements.")]
        public bool mipEjectThreshold { get; set; }
        /// <summary>
        /// Use this ping for MIP width measurement
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("mipReportWidth")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("if TRUE, this ping is used make mound width measurements for reporting purposes only.")]
        public bool mipReportWidth { get; set; }
        /// <summary>
        /// Frequency analysis
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("frequency")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("if TRUE, perform a frequency analysis of the data within the MIP window.")]
        public bool frequency { get; set; }
        /// <summary>
        /// Report frequencies only: do not use for MIP width
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("reportFrequency")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("If true, perform frequency analisys but do not use for MIP null spacing detection.")]
        public bool reportFrequency { get; set; }
        /// <summary>
        /// Include in DMA image. Cannot be used with non-frequency commands: ping, peaks, smooth
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("dma")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("If true, include the frequency data for this ping in the DMA image.")]
        public bool dma { get; set; }
        /// <summary>
        /// Include in DVA image. Cannot be used with non-peaks commands: ping, frequency, smooth
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("dva")]
        [System.ComponentModel.Category("DaqPing"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("If true, include the envelope data for this ping in the DVA image.")]
        public bool dva { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public Ping()
            : base()
        {
            //  default node name for XML editor
            Name = CommandName + nameID.ToString();
            nameID++;
            amplitude = 0.5f;
            // Pings default to receive mode and a 0.5 V amplitude; the waveform starts as an empty
            // string rather than null.
            receive = true;
            type = DaqCmdType.DaqCmdType_Ping;
            mipPrePing = false;
            mip = false;
            mipEjectThreshold = false;
            waveform = "";
        }
        /// <summary>
        /// The base header is filled first and then two of its fields are replaced. The amplitude
        /// goes through ConvertVoltageToScaledAmplifier, and receive is copied from this ping.
        /// </summary>
        public override object ToStructure()
        {
            sDaqPing temp = new();
            temp.header = (sDaqCommandHeader)this.ToHeaderStructure();
            temp.header.amplitude = ConvertVoltageToScaledAmplifier(this.amplitude);
            temp.header.receive = this.receive;
            temp.waveform = waveform;
            // The mask starts at zero and each true flag ORs in its bit. For example, mip plus
            // frequency gives 0x02 | 0x10 = 0x12, and mipPrePing with reportFrequency gives 0x21.
            temp.pingAttr = 0;
            if (this.mipPrePing)
                temp.pingAttr |= 0x01u;
            if (this.mip)
                temp.pingAttr |= 0x02u;
            if (this.mipEjectThreshold)
                temp.pingAttr |= 0x04u;
            if (this.mipReportWidth)
                temp.pingAttr |= 0x08u;
            if (this.frequency)
                temp.pingAttr |= 0x10u;
            if (this.reportFrequency)
                temp.pingAttr |= 0x20u;
            return temp;
        }
        /// <summary>
        /// Same in-memory binary round trip as NOP.DeepClone; the result is a separate Ping graph
        /// returned as object.
        /// </summary>
        public override object DeepClone()
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, this);
                ms.Position = 0;
                return formatter.Deserialize(ms);
            }
        }
    }
    /// <summary>
    /// "DaqProgram" is structure which allows the list of waveform commands
    /// to be downloaded to the Ardent instrument.  The waveform commands must
    /// not exceed the "MAX_DAQ_COMMANDS"
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute("DaqProgram")]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlInclude(typeof(Loop))]
    [System.Xml.Serialization.XmlInclude(typeof(Ping))]
    [System.Xml.Serialization.XmlInclude(typeof(Eject))]
    [System.Xml.Serialization.XmlInclude(typeof(NOP))]
    [System.Runtime.Serialization.KnownType(typeof(Loop))]
    [System.Runtime.Serialization.KnownType(typeof(Ping))]
    [System.Runtime.Serialization.KnownType(typeof(Eject))]
    [System.Runtime.Serialization.KnownType(typeof(NOP))]
    public partial class DaqProgram : DaqBase
    {
        /// <summary>
        /// Also used as the XML root element name this class serializes under; DeserializeMe
        /// accepts the older root name Program and renames it to this.
        /// </summary>
        public const string CommandName = "DaqProgram";
        /// <summary>
        /// max length of daq program name
        /// </summary>
        public const int DAQ_NAME_LENGTH = 128;
        /// <summary>
        /// max commands allowed in Daq program
        /// </summary>
        public const int MAX_DAQ_COMMANDS = 256;
        /// <summary>
        /// Daq program version
        /// </summary>
        public const int DAQ_PROGRAM_FORMAT_VERSION = 0x00000003;

        /// <summary>
        /// Exact match to Legacy daq.h daq program
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
            public struct sDaqProgram
        {
            /// <summary>
            /// Filled from DAQ_PROGRAM_FORMAT_VERSION on every ToStructure call.
            /// </summary>
            public uint daqProgramFormatVersion;    // Daq Program Version
            /// <summary>
            /// Set from Marshal.SizeOf of this struct, so any field added here changes the offset
            /// at which commands start.
            /// </summary>
            public uint headerSize;                 // size of this header in bytes, used to start commands
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr,
                SizeConst = DAQ_NAME_LENGTH)]
                public string programName;
            /// <summary>
            /// The PulserTriggerType value is narrowed to ushort by Convert.ToUInt16.
            /// </summary>
            public ushort /* PulserTriggerType */ triggerType;  // read Capture.triggerType
            public DaqCapture.sDaqCapture /* DaqCapture */ captureInfo;         // data acquisition parameters
            /// <summary>
            /// Includes two entries for each counted loop; see CountCommands.
            /// </summary>
            public uint numCommands;                            // number of commands.
        };


        /// <summary>
        /// Kept out of the property grid and described as set internally, but it is still written
        /// to and read from XML.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("ProgramNameHandle")]
        [System.ComponentModel.Category("Command"), System.ComponentModel.Browsable(false), System.ComponentModel.Description("set internally")]
        public string ProgramNameHandle { get; set; }
        /// <summary>
        /// Type of trigger (set at load for external, timed or immediate), continuous trigger supported after v1.09.09
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlAttribute("triggerType")]
        [System.ComponentModel.Category("DaqProgram"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Type of trigger used for this program.  The wait for trigger")]
        public PulserTriggerType TriggerType { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlElement("Capture")]
        [System.ComponentModel.Category("DaqProgram"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Capture input"), System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public DaqCapture Capture { get; set; }
        /// <summary>
        /// Not written to XML; its value comes from the last ToStructure call and is 0 on a freshly
        /// deserialized program.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.Category("DaqProgram"), System.ComponentModel.Browsable(false), System.ComponentModel.ReadOnly(true), System.ComponentModel.Description("Number of commands in the program")]
        public uint NumCommands { get; set; }
        /// <summary>
        /// Not written to XML, and it is not set anywhere in this code.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.Category("DaqProgram"), System.ComponentModel.Browsable(false)]
        public string DebugLog { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public DaqProgram()
            : base()
        {
            //  In order to allow the uniqueness of Ping and Eject names, these must be reset when 
            //  DaqProgram is created (ie. called).
            Ping.nameID = Eject.nameID = Loop.nameID = NOP.nameID = 0;
            // Default name used unless XML or the caller sets another; ToStructure copies it into
            // the fixed-length program name.
            Name = "Wave1";
            TriggerType = PulserTriggerType.immediate;
            Capture = new DaqCapture();
        }

        /// <summary>
        /// Daq program which takes in a string and parses it into the Daqcommand classes
        /// </summary>
        /// <param name="daqProgramXml">Xml string to parse into an object</param>
        /// <returns>Populated DaqProgram class</returns>
        public static DaqProgram DeserializeMe(string daqProgramXml)
        {
            // Null or empty input throws instead of returning null.
            DaqProgram returnVal = null;
            System.Xml.XmlDocument xmlDoc = new();
            if (string.IsNullOrEmpty(daqProgramXml))
            {
                throw new System.Exception("Error: daq program xml is empty");
            }
            // A parse error is rethrown as a plain Exception whose message holds the XML line,
            // position and text of the error, so callers see one exception type.
            try
            {   //  catch any exceptions
                xmlDoc.LoadXml(daqProgramXml);
            }
            catch (XmlException e)
            {
                string msg = string.Format("DAQ Program XML Error on line {0} position {1}. Message: {2}, Data: {3}", 
                    e.LineNumber, e.LinePosition, e.Message, e.Data);
                throw new System.Exception(msg);
            }
            if (xmlDoc.DocumentElement != null)
            {
                XmlNode xn = xmlDoc.DocumentElement;
                // The root is renamed by text replacement on the whole string. Every occurrence of
                // these tag prefixes anywhere in the document changes, not only the root, and the
                // text is then parsed again.
                if (xn.Name == "Program")
                {   //  convert legacy single waveform program to new master node type
                    daqProgramXml = daqProgramXml.Replace("<Program", "<DaqProgram");
                    daqProgramXml = daqProgramXml.Replace("</Program", "</DaqProgram");
                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(daqProgramXml);
                    xn = xmlDoc.DocumentElement;
                }
                // Deserialization starts from the root element node, so the XmlInclude list on
                // this class decides which command types are recognized under it.
                XmlSerializer daqProgramXmlSerializer = new(typeof(DaqProgram));
                XmlNodeReader reader = new(xn);

                returnVal = (DaqProgram)daqProgramXmlSerializer.Deserialize(reader);
                // These post-load steps run on Capture.Results first and then on Capture. Both
                // objects must exist after deserialization, or these calls throw
                // NullReferenceException.
                returnVal.Capture.Results.RunDeserializeTasks();
                returnVal.Capture.RunDeserializeTasks();

            }
            return returnVal;
        }

        /// <summary>
        /// DaqProgram serializer to string
        /// </summary>
        /// <param name="daqProgram">DaqProgram to serialize</param>
        /// <returns>Xml string for program</returns>
        public static string SerializeMe(DaqProgram daqProgram)
        {
            // A null program, or any exception during serialization, yields null; errors are only
            // written to the console.
            string returnXml = null;
            try
            {	
                XmlDocument xmlDoc = new();
                if (daqProgram != null)
                {
                    XmlSerializer daqProgramXmlSerializer = new(typeof(DaqProgram));
                    XmlDocument doc = new();
                    // Serializing through a navigator's AppendChild writer builds the nodes
                    // directly inside doc, so the XML text comes from the document rather than
                    // from a string buffer.
                    XPathNavigator nav = doc.CreateNavigator();
                    XmlWriter w = nav.AppendChild();
                    daqProgramXmlSerializer.Serialize(w, daqProgram);
                    // The writer must be flushed and closed before OuterXml is read, so that all
                    // written nodes are committed to doc.
                    w.Flush();
                    w.Close();
                    returnXml = doc.OuterXml;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Xml DaqProgram DeserializeMe error: " + e.Message);
            }

            return returnXml;
        }

        /// <summary>
        /// Besides building the header, this updates NumCommands, so reading the struct also
        /// changes the object's state.
        /// </summary>
        public override object ToStructure()
        {
            sDaqProgram temp = new();
            temp.daqProgramFormatVersion = DAQ_PROGRAM_FORMAT_VERSION;
            // Reflects the marshaled size, including the fixed-length name buffer, not the managed
            // object size.
            temp.headerSize = (uint)Marshal.SizeOf(typeof(sDaqProgram));
            temp.programName = this.Name;
            // Converts the enum's underlying value; a value outside the ushort range makes Convert
            // throw OverflowException.
            temp.triggerType = Convert.ToUInt16(this.TriggerType);
            // Capture must not be null; its own ToStructure provides the nested acquisition
            // struct.
            temp.captureInfo = (DaqCapture.sDaqCapture)this.Capture.ToStructure();
            // Commands is inherited from DaqBase; a null list would make the foreach in
            // CountCommands throw.
            NumCommands = CountCommands(Commands);
            temp.numCommands = NumCommands;
            return temp;
        }

        /// <summary>
        /// Called before downloading a program to provide Daq with an updated command count.
        /// Loops count as two commands (C_STRT) and (C_NEXT).
        /// </summary>
        /// <param name="commands">List of DaqBase commands</param>
        /// <returns>Total number of commands</returns>
        private uint CountCommands(List<DaqBase> commands)
        {
            // Counts each non-null command once, then recurses into its children; a Loop adds one
            // more entry for its closing step. Example: [Ping, Loop(count 3){Ping, Eject}, NOP]
            // gives 1 + (1 + 2 + 1) + 1 = 6. Null entries count as nothing.
            uint commandCount = 0;
            foreach (var command in commands)
            {
                if (command != null)
                {
                    commandCount++;
                    if (command.Commands != null)
                    {
                        // A Loop with count 0 that is not forever counts as one command only: its
                        // children and closing step are skipped. A Loop whose Commands list is
                        // null also counts as one, with no closing entry.
                        if (command is Loop && (command as Loop).count == 0 && !(command as Loop).forever)
                            continue;
                        commandCount += CountCommands(command.Commands);
                        // The extra count matches the two-entry loop encoding described in the
                        // summary, so nested loops add two each at every level.
                        if (command is Loop)
                            commandCount++;
                    }
                }
            }
            return commandCount;
        }
    }
    /// <summary>
    /// Used to deserialize obsolete DaqSegments (plural) XML
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public partial class ObsoleteDaqSegments
    {
        /// <summary>
        /// Obsolete representation of DaqCaptureSeg class
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [System.Xml.Serialization.XmlElement("Segment")]
        [System.ComponentModel.Category("DaqSegment"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Obsolete collection of segments")]
        public DaqCaptureSeg[] segment { get; set; }
        /// <summary>
        /// Leaves segment null; the XML serializer fills it when a Segment element is present.
        /// </summary>
        public ObsoleteDaqSegments()
        {
        }
    }
    /// <summary>
    /// Defines a group of Daq commands for data acquisition
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public partial class DaqWaveformString
    {
        [DataMember]
        [System.Xml.Serialization.XmlElement("WaveformXml")]
        [System.ComponentModel.Description("The waveform XML")]
        public string WaveformXml { get; set; }
        public DaqWaveformString()
        {
            // Defaults to an empty string; the second constructor stores whatever it is given,
            // including null.
            WaveformXml = "";
        }
        public DaqWaveformString(string waveform)
        {
            WaveformXml = waveform;
        }
        public override string ToString()
        {
            // Returns the stored XML text itself, so it can be null if the object was built with
            // null.
            return WaveformXml;
        }
    }
    /// <summary>
    /// Defines a group of Daq commands for data acquisition. Used to store persistence information in the DataV2 database.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Runtime.Serialization.KnownType(typeof(Waveforms))]
    public partial class Waveforms
    {
        /// <summary>
        /// Name and WaveformHash are not set here and start as null; ProgramRequestedData starts
        /// false.
        /// </summary>
        public Waveforms()
        {
            ProgramHandle = 0;
            TotalFrames = 0;
            WaveformBinary = null;
            WaveformXml = String.Empty;
        }

        /// <summary>
        /// The XML is kept as given, and WaveformBinary stays null, so Segment returns a new empty
        /// segment.
        /// </summary>
        public Waveforms(string xml) : this()
        {
            WaveformXml = xml;
        }

        /// <summary>
        /// The XML starts empty, so the first read of WaveformXml serializes this program.
        /// </summary>
        public Waveforms(DaqProgram daqProgram) : this()
        {
            WaveformBinary = daqProgram;
        }

        /// <summary>
        /// When both are given, the supplied XML takes precedence and is never regenerated from the
        /// program while it stays non-empty.
        /// </summary>
        public Waveforms(string xml, DaqProgram daqProgram) : this()
        {
            WaveformXml = xml;
            WaveformBinary = daqProgram;
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public uint ProgramHandle { get; set; }
        [DataMember]
        public uint TotalFrames { get; set; }
        [DataMember]
        public bool ProgramRequestedData { get; set; }
        [DataMember]
        public string WaveformHash {get; set; }
        /// <summary>
        /// Shared by WaveformBinary, the Segment pass-through and lazy XML generation.
        /// </summary>
        private DaqProgram _waveformBinary;
        [DataMember]
        public DaqProgram WaveformBinary
        {
            get { return _waveformBinary; }
            set { _waveformBinary = value; }
        }
        /// <summary>
        /// Reads and writes pass through to the program's capture segment. When there is no program
        /// or capture, the getter returns a fresh DaqCaptureSeg on each call and the setter does
        /// nothing, so changes made in that state are lost.
        /// </summary>
        [DataMember]
        public DaqCaptureSeg Segment
        {
            get
            {
                if (_waveformBinary != null && _waveformBinary.Capture != null)
                    return _waveformBinary.Capture.CaptureSegment;
                else
                    return new DaqCaptureSeg();
            }
            set
            {
                if (_waveformBinary != null && _waveformBinary.Capture != null)
                    _waveformBinary.Capture.CaptureSegment = value;
            }
        }

        /// <summary>
        /// Excluded from binary serialization; the WaveformXml property has no DataMember either,
        /// so after a round trip the XML is rebuilt from WaveformBinary on first read.
        /// </summary>
        [NonSerialized]
        private string _waveformXml; // XML DaqProgram
        public string WaveformXml
        {
            // The generated XML is cached in _waveformXml on first read. Later changes to
            // WaveformBinary are not reflected until the property is set to null or an empty
            // string. If SerializeMe returns null, the next read tries again.
            get
            {   //  dynamically generate xml from _waveformBinary
                //  don't modify _waveformXml. WaveformXml can be set from DB
                if (string.IsNullOrEmpty(_waveformXml) && _waveformBinary != null)
                    _waveformXml = DaqProgram.SerializeMe(_waveformBinary);
                return _waveformXml;
            }
            set
            {
                _waveformXml = value;
            }
        }

        /// <summary>
        /// Takes the MD5 of the string's UTF-8 bytes and formats it as 32 uppercase hex digits with
        /// BitConverter's hyphens removed. It does not touch WaveformHash or any other member, and
        /// a null argument makes GetBytes throw ArgumentNullException.
        /// </summary>
        public string DAQHash(string targetString)
        {
            string hash;
            using (var md5 = MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(targetString)))
                    .Replace("-", String.Empty);
            }
            return hash;
        }
    }
}
