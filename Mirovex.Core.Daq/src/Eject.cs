/*
 * Describes a single eject pulse and converts it to the sDaqEject struct. The header part comes
 * from ToHeaderStructure; the pulse adds amplitude and receive to that header, plus length,
 * frequency, chirp, cycles and two flags packed into ejectAttr. Each constructor call also gives
 * the object a numbered Name from a static counter.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable, XmlRoot("Eject", Namespace = "")]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Eject : DaqCommandHeader
    {
        /// <summary>
        /// Shared by all Eject instances in the process; each constructor call uses it and then
        /// increments it.
        /// </summary>
        public static int nameID = 0;
        public const string CommandName = "Eject";

        [DataMember]
        [XmlAttribute("amplitude")]
        [Category("Header")]
        [Browsable(true)]
        [Description("Amplitude of pulse")]
        public float amplitude { get; set; }
        [DataMember]
        [XmlAttribute("receive")]
        [Category("Header")]
        [Browsable(true)]
        [Description("if TRUE, place in receive mode")]
        public bool receive { get; set; }
        [DataMember]
        [XmlAttribute("length")]
        [Category("DaqEject")]
        [Browsable(true)]
        [Description("Length of eject in μSeconds")]
        public float length { get; set; }
        [DataMember]
        [XmlAttribute("frequency")]
        [Category("DaqEject")]
        [Browsable(true)]
        [Description("Base frequency of eject in MHZ.  The actual frequency ranges from (frequency – chirp) to (frequency + chirp)")]
        public float frequency { get; set; }
        [DataMember]
        [XmlAttribute("chirp")]
        [Category("DaqEject")]
        [Browsable(true)]
        [Description("Delta frequency of chirp")]
        public float chirp { get; set; }
        [DataMember]
        [XmlAttribute("cycles")]
        [Category("DaqEject")]
        [Browsable(true)]
        [Description("Number of cycles of chirp")]
        public uint cycles { get; set; }
        [DataMember]
        [XmlAttribute("postMIP")]
        [Category("DaqEject")]
        [Browsable(true)]
        [Description("if true, suppress eject until MIP target has been found.")]
        public bool postMIP { get; set; }
        [DataMember]
        [XmlAttribute("constAmplitude")]
        [Category("DaqEject")]
        [Browsable(true)]
        [Description("if true, suppress amplitude adjustment during power sweep.")]
        public bool constAmplitude { get; set; }

        /// <summary>
        /// Bit values that ToStructure ORs into ejectAttr.
        /// </summary>
        public enum EjectAttrMask
        {
            [EnumMember]
            EJECT_ATTR_NONE = 0,
            [EnumMember]
            EJECT_ATTR_POST_MIP = (1 << 0),
            [EnumMember]
            EJECT_ATTR_CONST_AMPLITUDE = (1 << 1)
        }

        /// <summary>
        /// The base constructor runs first; this one then overrides sync and type.
        /// </summary>
        public Eject()
        {
            // The first Eject is named Eject0, the next Eject1 and so on. A BinaryFormatter copy
            // from DeepClone runs no constructor, so it keeps the source's Name.
            Name = CommandName + nameID.ToString();
            ++nameID;
            amplitude = 0.5f;
            sync = false;
            receive = false;
            postMIP = false;            
            constAmplitude = false;
            type = DaqCmdType.DaqCmdType_Eject;
        }
        public override object ToStructure()
        {
            sDaqEject f = new sDaqEject(); // default is already zero'ed by the C# compiler
            f.header = (DaqCommandHeader.sDaqCommandHeader)ToHeaderStructure();
            // The two header fields left at zero by ToHeaderStructure are set here; amplitude goes
            // through ConvertVoltageToScaledAmplifier.
            f.header.amplitude = ConvertVoltageToScaledAmplifier(amplitude);
            f.header.receive = receive;
            // Length is converted in the same way as start and delay, then cast to uint.
            f.length = (uint)ConvertMicroSecondsToTicks(length);
            f.frequency = frequency;
            f.chirp = chirp;
            f.cycles = cycles;
            // Starts from no flags; postMIP adds 1 and constAmplitude adds 2, so both set give 3.
            f.ejectAttr = (uint)EjectAttrMask.EJECT_ATTR_NONE;
            if (postMIP)
                f.ejectAttr |= (uint)EjectAttrMask.EJECT_ATTR_POST_MIP;            
            if (constAmplitude)
                f.ejectAttr |= (uint)EjectAttrMask.EJECT_ATTR_CONST_AMPLITUDE;            
            return f;
        }
        // Deep copy for c#
        public override object DeepClone()
        {
            // Same copy as DaqEndLoop.DeepClone; the result is object and needs a cast to Eject.
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memStream, this);
                memStream.Position = 0;
                return binaryFormatter.Deserialize(memStream);
            }
        }
        [System.ComponentModel.Browsable(false)]
        public struct sDaqEject
        {
            public DaqCommandHeader.sDaqCommandHeader header;
            public uint ejectAttr;
            public uint length;
            public float frequency;
            public float chirp;
            public uint cycles;
        };
    }
}
