/*
 * Describes the command that closes a DAQ loop and converts it to an sDaqEndLoop struct holding
 * only a header. All header fields are inherited from DaqCommandHeader; the constructor changes
 * the type to EndLoop and turns sync off.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable, XmlRoot("DaqEndLoop")]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqEndLoop : DaqCommandHeader
    {
        public const string CommandName = "DaqEndLoop";

        /// <summary>
        /// Serialized as a nested header element; ToStructure reads the inherited fields through
        /// ToHeaderStructure rather than this property.
        /// </summary>
        [DataMember]
        [Category("DaqEndLoop")]
        [XmlElement("header")]
        [Browsable(true)]
        [Description("Command header")]
        public DaqCommandHeader header { get; set; }

        public DaqEndLoop() : base()
        {
            type = DaqCmdType.DaqCmdType_EndLoop;
            sync = false;
        }
        public override object ToStructure()
        {
            sDaqEndLoop f = new sDaqEndLoop();
            // The cast unboxes the struct that ToHeaderStructure returns as object.
            f.header = (DaqCommandHeader.sDaqCommandHeader)ToHeaderStructure();
            return f;
        }
        // Deep copy for c#
        public override object DeepClone()
        {
            // BinaryFormatter copies this object and everything it references, so each reachable
            // type must be marked Serializable or Serialize throws.
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memStream, this);
                // Rewinding is required so that Deserialize reads from the start of what was just
                // written.
                memStream.Position = 0;
                return binaryFormatter.Deserialize(memStream);
            }
        }
        [System.ComponentModel.Browsable(false)]
        public struct sDaqEndLoop
        {
            public DaqCommandHeader.sDaqCommandHeader header;
        }
    }
}
