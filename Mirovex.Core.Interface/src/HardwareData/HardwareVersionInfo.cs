using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(HardwareVersionInfo))]
    public class HardwareVersionInfo
    {
        /// <summary>
        /// The type of board
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("BoardType")]
        [Description("The type of board")]
        public int BoardType { get; set; }

        /// <summary>
        /// The major version of the node hardware. 
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("BoardMajorVersion")]
        [Description("The major version of the node hardware")]
        public int BoardMajorVersion { get; set; }

        /// <summary>
        /// The minor version of the node hardware.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("BoardMinorVersion")]
        [Description("The minor version of the node hardware")]
        public int BoardMinorVersion { get; set; }

        /// <summary>
        /// Vendor Id
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("VendorId")]
        [Description("Which vendor built the board")]
        public int VendorId { get; set; }

        /// <summary>
        /// The hardware serial number
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlElement("SerialNumber")]
        [Description("The hardware serial number")]
        public int SerialNumber { get; set; }

        /// <summary>
        /// Formats and returns the board type string
        /// </summary>
        /// <returns>Board type string</returns>
        public string GetBoardTypeString()
        {
            string boardType = "";

            // Enum.IsDefined with an int works here only if BoardTypes has an int underlying type;
            // otherwise it throws ArgumentException.
            if (Enum.IsDefined(typeof(BoardTypes), BoardType))
                boardType = ((BoardTypes)BoardType).ToString();
            else
                boardType = String.Format("Unknown board type {0}", BoardType);

            return boardType;
        }

        /// <summary>
        /// Formats and returns the board version string
        /// </summary>
        /// <returns>Board version string</returns>
        public string GetBoardVersionString()
        {
            return String.Format("{0}.{1}", BoardMajorVersion, BoardMinorVersion);
        }


        /// <summary>
        /// Formats and returns the serial number 
        /// </summary>
        /// <returns>Serial Number</returns>
        public string GetSerialNumberString()
        {
            // Cast to uint so a negative stored value prints as a large positive number; D10 pads
            // with zeros to 10 digits, enough for the full uint range (for example 42 prints as
            // "0000000042").
            return ((uint)SerialNumber).ToString("D10");
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HardwareVersionInfo()
        {
            BoardType = 0;
            BoardMajorVersion = 0;
            BoardMinorVersion = 0;
            SerialNumber = 0;
            VendorId = 0;
        }

        /// <summary>
        /// Overrride ToString to provide nice readout strings 
        /// </summary>
        /// <returns>A string describing the device</returns>
        public override String ToString()
        {
            // Example output: "Ver 1.2, SN 0000000042".
            return string.Format("Ver {0}, SN {1}", GetBoardVersionString(), GetSerialNumberString());
        }
    }
}
