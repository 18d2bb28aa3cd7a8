using Mirovex.Core.Daq;
using Mirovex.Core.Interface.Attributes;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Serializable class representing the Bubbler configuration
    /// </summary>
    /// <seealso cref="Mirovex.Core.Interface.HardwareData.DataBase" />
    [Serializable, DataContract]
    [ZippedData()]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Bubbler : DataBase
    {
        /// <summary>
        /// File name this configuration is saved under, returned by Filename.
        /// </summary>
        public const string BUBBLER_NAME = "bubbler.cfg";

        /// <summary>
        /// Gets the filename for the configuration.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override string Filename
        {
            get { return BUBBLER_NAME; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [verify bubbler gap]. If true, use safe bubbler up the first time performing a bubbler up operation after retracting a new plate. If false, assume that the plate instep is correct
        /// </summary>
        /// <value>
        ///   <c>true</c> if [verify bubbler gap]; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This value is currently expected to always default to false
        /// </remarks>
        [DataMember(Order = 1)]
        [XmlAttribute("VerifyBubblerGap")]
        [Description("If true, use safe bubbler up the first time performing a bubbler up operation after retracting a new plate. If false, assume that the plate instep is correct")]
        public bool VerifyBubblerGap { get; set; }

        /// <summary>
        /// Gets or sets the allowed number of retries of the bubbler verification "no feature" result
        /// </summary>
        [DataMember(Order = 2)]
        [XmlAttribute("VerifyBubblerGapNoFeatureRetryCount")]
        [Description("Number of times to retry bubbler gap verification when no features are detected")]
        public int VerifyBubblerGapNoFeatureRetryCount { get; set; }

        /// <summary>
        /// Gets or sets the delay between retries of the verify bubbler "no feature" results
        /// </summary>
        [DataMember(Order = 3)]
        [XmlAttribute("VerifyBubblerGapNoFeatureDelayMs")]
        [Description("Number of milliseconds to delay between retries of bubbler gap verification when no features are detected")]
        public int VerifyBubblerGapNoFeatureDelayMs { get; set; }

        /// <summary>
        /// Gets or sets the DAQ XML to use to verify aplate plate bottom with no coupling fluid. Note: should always be null on previous backups
        /// </summary>
        [DataMember(Order = 4)]
        [XmlElement("UnCoupledMeniscusCheckDaqXml")]
        [Description("The DAQ Xml used to check verify the ToF of meniscus when the bubler is not coupled")]
        public DaqWaveformString UnCoupledMeniscusCheckDaqXml { get; set; }

        /// <summary>
        /// Gets or sets the lower tolerance to use when verifying a plate plate bottom with no coupling fluid
        /// </summary>
        [DataMember(Order = 5)]
        [XmlAttribute("MinUnCoupledMeniscusToFUs")]
        [Description("The minimum uncoupled ToF of the meniscus when Tz is at the BubblerUp position in uSeconds")]
        public double MinUnCoupledMeniscusToFUs { get; set; }

        /// <summary>
        /// Gets or sets the upper tolerance to use when verifying a plate plate bottom with no coupling fluid
        /// </summary>
        [DataMember(Order = 6)]
        [XmlAttribute("MaxUnCoupledMeniscusToFUs")]
        [Description("The maximum uncoupled ToF of the meniscus when Tz is at the BubblerUp position in uSeconds")]
        public double MaxUnCoupledMeniscusToFUs { get; set; }

        /// <summary>
        /// Date of last fluid change
        /// </summary>
        [DataMember(Order = 7)]
        [XmlAttribute("FluidChangeDate")]
        [Description("Last date of coupling fluid change")]
        public DateTime FluidChangeDate { get; set; }

        /// <summary>
        /// Time in days without fluid change required before fluid freshness event should be emitted.
        /// </summary>
        [DataMember(Order = 8)]
        [XmlAttribute("FluidFreshnessDays")]
        [Description("The maximum number of days after the last coupling fluid change")]
        public int FluidFreshnessDays { get; set; }

        /// <summary>
        /// Fluidics Controller Available
        /// </summary>
        [DataMember]
        [XmlElement("FluidicsController")]
        [Description("The available Fluidics Controller")]
        public FluidicsController FluidicsController { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bubbler"/> class.
        /// </summary>
        public Bubbler()
        {
            // Init is empty here; the fields below are set directly afterwards.
            Init();
            VerifyBubblerGap = false;
            // Three retries with 20 ms between them when gap verification finds no features.
            VerifyBubblerGapNoFeatureRetryCount = 3;
            VerifyBubblerGapNoFeatureDelayMs = 20;
            UnCoupledMeniscusCheckDaqXml = new DaqWaveformString();
            // NaN means the uncoupled meniscus time-of-flight window has not been configured.
            MinUnCoupledMeniscusToFUs = Double.NaN;
            MaxUnCoupledMeniscusToFUs = Double.NaN;
            // Freshness window counts from FluidChangeDate, which starts as today, so a fresh
            // configuration is never overdue at first.
            FluidFreshnessDays = 28;
            FluidChangeDate = DateTime.Today;
        }

        /// <summary>
        /// Restores all values to their default.
        /// </summary>
        public override void Init()
        {
        }
    }
}
