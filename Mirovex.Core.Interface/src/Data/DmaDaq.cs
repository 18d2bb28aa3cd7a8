/*
 * Pairs a configured node name with its DAQ program. ToString returns the name, so lists and
 * editors show it.
 */
using Mirovex.Core.Daq;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class DmaDaq
    {
        [System.Runtime.Serialization.DataMember]
        [XmlElement("Name")]
        [Description("Config's Name of DAQ node")]
        public string ProgramName { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("Attribute")]
        [Description("DAQ Program")]
        public DaqProgram Daq { get; set; }

        /// <summary>
        /// Starts with an empty name and no program assigned.
        /// </summary>
        public DmaDaq()
        {
            ProgramName = string.Empty;
            Daq = null;
        }

        public override string ToString()
        {
            return ProgramName;
        }

    }
}
