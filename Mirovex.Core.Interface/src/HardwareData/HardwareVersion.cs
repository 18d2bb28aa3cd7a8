using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [Serializable]
	[DataContract]
	public class HardwareVersion
	{
        /// <summary>
		/// Version of the main board - from the IO Processor
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("HardwareRevision")]
		[Description("Version of the main board - from the IO Processor")]
		public string HardwareRevision { get; set; }

		/// <summary>
		/// Serial number of the main board - from the IO Processor
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("SerialNumber")]
		[Description("Serial number of the main board - from the IO Processor")]
		public string SerialNumber { get; set; }

		/// <summary>
		/// Date of the FPGA build
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("FpgaBuildTime")]
		[Description("The date and time of the FPGA build")]
		public DateTime FpgaBuildTime { get; set; }
		
		/// <summary>
		/// RTOS major version number (from FPGA)
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("RTOSMajor")]
		[Description("RTOS major version number")]
		public uint RTOSMajor { get; set; }
		
		/// <summary>
		/// RTOS minor version number (from FPGA)
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("RTOSMinor")]
		[Description("RTOS minor version number")]
		public uint RTOSMinor { get; set; }
		
		/// <summary>
		/// RTOS sub-version number (from FPGA)
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("RTOSSubVer")]
		[Description("RTOS sub-version number")]
		public uint RTOSSubVer { get; set; }
		
		/// <summary>
		/// RTOS build number (from FPGA)
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("RTOSBuild")]
		[Description("RTOS build number")]
		public uint RTOSBuild { get; set; }

        /// <summary>
        /// Information about the amplifier board
        /// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("Amplifier")]
		[Description("Amplifier version")]         
        public HardwareVersionInfo Amplifier { get; set; }
        
        /// <summary>
		/// Information about the pulser board
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("Pulser")]
		[Description("Pulser version")]
		public HardwareVersionInfo Pulser { get; set; }

		/// <summary>
		/// An array of the version data for each node on the CAN bus
		/// </summary>
		[DataMember]
		[System.Xml.Serialization.XmlElement("Nodes")]
		[Description("List of nodes and thier version information")]
		public List<NodeHardware> Nodes { get; set; }

		/// <summary>
		/// Constructor. Base class for Module version info.
		/// </summary>
		public HardwareVersion()
		{
			// Empty strings rather than null, so the version strings can be displayed without null
			// checks.
			HardwareRevision = "";
			SerialNumber = "";
			Nodes = new List<NodeHardware>();
		}
        /// <summary>
        /// Reads packed BCD: each 4-bit nibble holds one decimal digit, least significant first.
        /// Example: 0x20240315 with shift 16 and 4 digits gives the nibbles 0x2024, which becomes
        /// 2024.
        /// </summary>
        private int HexStringToDec(uint hexValue, int shift, int numDigits)
        {
            int dec = 0;
            hexValue >>= shift;
            int decdigit = 1;
            // Nibbles above 9 are not rejected; 0xA adds 10 times the digit weight, giving a
            // number that is not a valid decimal value.
            for (int i = 0; i < numDigits; i++)
            {
                dec += decdigit * (int)(hexValue & 0xF);
                hexValue >>= 4;
                decdigit *= 10;
            }
            return dec;
        }

        /// <summary>
        /// Set the FPGA build time. This arrives as hex
        /// and is stored as a DateTime.
        /// </summary>
        /// <param name="fpgaBuildDate">FPGA build date</param>
        /// <param name="fpgaBuildTime">FPGA build time</param>
        public void SetFpgaBuildTime(uint fpgaBuildDate, uint fpgaBuildTime)
        {
            // The date word is laid out as YYYYMMDD in BCD: the year in the upper 16 bits, the
            // month in bits 8 to 15 and the day in bits 0 to 7. The time word is laid out the same
            // way as HHHHMMSS.
            int year = HexStringToDec(fpgaBuildDate, 16, 4);
            int month = HexStringToDec(fpgaBuildDate, 8, 2);
            int day = HexStringToDec(fpgaBuildDate, 0, 2);
            // The hour is read from four BCD digits, although only the lower two can be valid for
            // a DateTime.
            int hour = HexStringToDec(fpgaBuildTime, 16, 4);
            int minute = HexStringToDec(fpgaBuildTime, 8, 2);
            int second = HexStringToDec(fpgaBuildTime, 0, 2);

            // DateTime throws ArgumentOutOfRangeException for a zero or out-of-range field, for
            // example an all-zero date word, which gives year 0 and month 0.
            FpgaBuildTime = new DateTime(year, month, day, hour, minute, second);
        }
    }
}
