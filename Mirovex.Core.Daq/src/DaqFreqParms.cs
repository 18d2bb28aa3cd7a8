/*
 * Wraps the frequency report settings in a single Report element.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqFreqParms
    {
        /// <summary>
        /// Browsable(false) hides it from the property grid, so it is set through XML, DataContract
        /// or code.
        /// </summary>
        [DataMember]
        [Category("DaqCapture")]
        [ReadOnly(false)]
        [Browsable(false)]
        [XmlElement("Report")]
        [Description("Specifies parameters used when capturing frequency data for pings with captureFreq = true. Does not apply to pings used for null spacing or overpower detection. ")]
        public DaqFreqReportParms Report { get; set; }


        /// <summary>
        /// Report starts null, so readers must handle a missing report.
        /// </summary>
        public DaqFreqParms()
        {
            Report = null;
        }

    }
}
