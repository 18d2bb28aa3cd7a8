/*
 * Holds an instrument's identity and version record: model, serial number, MAC address, unique ID,
 * software version, and manufacture and modification dates. It is a DataBase configuration object,
 * and its Filename override names it version.cfg. Besides its data-contract and XML element names,
 * it carries the ZippedData and HardwareData attributes and an expandable type converter for
 * property editors.
 */
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [ZippedData]
    [HardwareData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VersionParameters : DataBase
    {
        public const string VERSION_NAME = "version.cfg";
        #region Data Members
        [DataMember]
        [System.Xml.Serialization.XmlElement("InstrumentModel")]
        [Browsable(true)]
        [Description("InstrumentModel")]
        public InstrumentType InstrumentModel { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("SerialNumber")]
        [Browsable(true)]
        [Description("Instrument's serial number")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Kept as free text; no format is checked, and the constructor leaves it empty.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("MACAddress")]
        [Browsable(true)]
        [Description("Instrument's MAC Address")]
        public string MACAddress { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("UniqueID")]
        [Browsable(true)]
        [Description("Instrument's Unique ID")]
        public string UniqueID { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("SoftwareVersion")]
        [Browsable(true)]
        [Description("Instrument's Software Version")]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Serialized as a DateTime. Values from the constructor come from DateTime.Now and so have
        /// DateTimeKind.Local.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("DateManufactured")]
        [Browsable(true)]
        [Description("Instrument's Date Manufactured")]
        public DateTime DateManufactured { get; set; }

        [DataMember]
        [System.Xml.Serialization.XmlElement("DateLastModified")]
        [Browsable(true)]
        [Description("Instrument's Date Last Modified")]
        public DateTime DateLastModified { get; set; }

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public override string Filename
        {
            get
            {
                return VERSION_NAME;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both dates read DateTime.Now separately, so they can differ by a few ticks.
        /// InstrumentModel defaults to MechSub. Deserializing through DataContractSerializer skips
        /// this constructor, so a member missing from a stream is left at its type default: null
        /// for strings, DateTime.MinValue for dates and the zero value for the enum.
        /// </summary>
        public VersionParameters()
        {
            DateLastModified = DateTime.Now;
            DateManufactured = DateTime.Now;
            SoftwareVersion = "0.0.0";
            UniqueID = "-999XXX";
            MACAddress = String.Empty;
            InstrumentModel = InstrumentType.MechSub;
            SerialNumber = "_-_-_";
        }
        #endregion
    }
}
