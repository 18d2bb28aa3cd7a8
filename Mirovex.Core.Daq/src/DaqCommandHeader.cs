/*
 * Defines the header that DAQ command classes such as Eject and DaqEndLoop derive from, and
 * converts it into the sDaqCommandHeader struct. A derived command's ToStructure calls
 * ToHeaderStructure and then fills the struct fields the header leaves at zero. The XmlAttribute
 * strings and DataMember property names are the persisted names, so renaming either breaks files
 * already saved.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable, XmlRoot("Header")]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqCommandHeader : DaqBase
    {
        /// <summary>
        /// XmlIgnore keeps the type out of XML; each class's constructor sets it instead, and
        /// XmlSerializer runs that constructor on load. DataContract serialization still writes it.
        /// </summary>
        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        [DataMember]
        [Description("Data aquisition command type")]
        public DaqBase.DaqCmdType type { get; set; }
        [DataMember]
        [XmlAttribute("waitForTrigger")]
        [Category("Header")]
        [Browsable(true)]
        [Description("Wait for trigger.  The type of trigger is defined by the program")]
        public bool waitForTrig { get; set; }
        [DataMember]
        [XmlAttribute("start")]
        [Category("Header")]
        [Browsable(true)]
        [Description("Number of ticks to delay before operation")]
        public float start { get; set; }
        [DataMember]
        [XmlAttribute("sync")]
        [Category("Header")]
        [Browsable(true)]
        [Description("If true, send sync out just before start of operation (after startDelay)")]
        public bool sync { get; set; }
        [DataMember]
        [XmlAttribute("delay")]
        [Category("Header")]
        [Browsable(true)]
        [Description("Delay after ejection is complete in μSeconds.")]
        public float delay { get; set; }

        /// <summary>
        /// Derived constructors run this first, then override type and, where needed, sync.
        /// </summary>
        public DaqCommandHeader()
        {
            type = DaqCmdType.DaqCmdType_BeginLoop;
            delay = 0;
            sync = true;
            waitForTrig = false;
            start = 0;
        }
        /// <summary>
        /// Returns the struct boxed as object, so callers unbox it with a cast. amplitude and
        /// receive stay zero here.
        /// </summary>
        public object ToHeaderStructure()
        {
            sDaqCommandHeader f = new sDaqCommandHeader();
            // Convert.ToUInt16 takes the enum's underlying value and throws OverflowException if
            // it lies outside 0 to 65535.
            f.type = Convert.ToUInt16(this.type);
            f.waitForTrig = waitForTrig;
            // start and delay both go through ConvertMicroSecondsToTicks and are cast to uint.
            f.start = (uint)ConvertMicroSecondsToTicks(start);
            f.sync = sync;
            f.delay = (uint)ConvertMicroSecondsToTicks(delay);
            return f;
        }
        [System.ComponentModel.Browsable(false)]
        public struct sDaqCommandHeader
        {
            public ushort type;
            public bool waitForTrig;
            public uint start;
            public bool sync;
            public uint amplitude;
            public uint delay;
            public bool receive;
        };
    }
}
