/*
 * Converts a native error log entry into a managed record stamped with client wall-clock time. The
 * entry holds a device-clock value; the constructor takes its distance from the current device
 * time and subtracts that many seconds from the matching client time.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq
{
    [System.Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DaqErrorLog
    {
        private const int MAX_ERROR_STRING_SIZE = 250;

        [DataMember]
        public DaqSts sts { get; set; }
        [DataMember]
        public DateTime timeStamp { get; set; }
        [DataMember]
        public string description { get; set; }

        /// <summary>
        /// Starts as a good status; timeStamp stays DateTime.MinValue and description stays null.
        /// </summary>
        public DaqErrorLog() 
        {
            sts = DaqSts.DaqSts_Good;
        }
        /// <summary>
        /// Example: rtosTime 5000 with an entry stamped 4940 gives a 60 s difference, so timeStamp
        /// is clientTime minus one minute.
        /// </summary>
        public DaqErrorLog(sDaqErrorLogEntry structure, UInt32 rtosTime, DateTime clientTime)
        {
            this.sts = structure.sts;
            TimeSpan diff = new TimeSpan(0, 0, (int)(rtosTime - structure.timeStamp));            
            this.timeStamp = clientTime.Subtract(diff);
            this.description = structure.description;
        }
        [System.ComponentModel.Browsable(false)]
        public struct sDaqErrorLogEntry
        {
            public DaqSts sts;
            public UInt32 timeStamp;
            /// <summary>
            /// Fixed at MAX_ERROR_STRING_SIZE (250) characters to match the native entry layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ERROR_STRING_SIZE)]
            public string description;
        }
    }
}
