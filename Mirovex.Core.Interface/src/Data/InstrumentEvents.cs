using System;
using System.Collections.Generic;
using System.Diagnostics;
using Mirovex.Core.NLog;
using Mirovex.Core.Interface.Attributes;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// An event object. Used for internal event logging 
    /// </summary>
    public class EventObject : IMessage
    {
        /// <summary>
        /// Process-wide ID sequence shared by all EventObjects. It is guarded by lockObject so
        /// concurrent constructors never hand out the same ID.
        /// </summary>
        private static Int64 ID_Counter = 0;
        private static object lockObject = new object();

        /// <summary>
        /// ID of the recored event object. Used to match events and responses;
        /// </summary>
        public Int64 ID { get; set; }

        /// <summary>
        /// The name of the event
        /// </summary>
        private string _event;
        public string Event {
            get
            {
                return _event;
            }
            set
            {
                _event = value;
            }
        }
        /// <summary>
        /// Null only after the parameterless constructor. The params constructor always sets a
        /// list.
        /// </summary>
        List<object> _eventParams;

        /// <summary>
        /// Additional parameters associated with the event
        /// </summary>
        public List<object> EventParams 
        { 
            get 
            {
                return _eventParams;
            }
            set
            {
                _eventParams = value;
            }        
        }

        EventResult _result;

        /// <summary>
        /// The result of the event
        /// </summary>
        public EventResult Result 
        { 
            get 
            {
                return _result;
            } 
            set
            {
                _result = value; 
            }
        }

        /// <summary>
        /// Created by StartStopwatch and released by StopStopwatch. Null means no timing is in
        /// progress.
        /// </summary>
        Stopwatch _sw;   
        public long ElapsedMicroseconds { get; set; }

        /// <summary>
        /// Returns true if the event is complete, false otherwise
        /// </summary>
        public bool IsComplete { get { return this.Result != null; } }        

        public int Flags { get; set; }

        /// <summary>
        /// return true if a result is required, false otherwise
        /// </summary>
        public bool ResponsRequired
        {
            get
            {
                // Bit 0 of Flags is the response-required flag. The setter changes only that bit
                // and preserves the others.
                return (this.Flags & 1) != 0;
            }
            set
            {
                if (value)
                {
                    this.Flags = this.Flags | 1;
                }
                else
                {
                    this.Flags = this.Flags & ~1;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public EventObject() 
        {
            // This constructor leaves ID at 0. ToEventString assigns an ID when it is first
            // needed.
            this.Event = null;
            this.EventParams = null;
            _sw = null;
            this.ElapsedMicroseconds = 0;
            this.Flags = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventString"></param>
        /// <param name="param"></param>
        public EventObject(
            string eventString,
            params object[] param)
            : this()
        {
            // The increment and the read happen under one lock so each event gets a unique,
            // increasing ID.
            lock (lockObject)
            {
                ID_Counter++;
                this.ID = ID_Counter;
            }

            this.Event = eventString;

            // A null params array, passed as (string)null cast to object[], still produces an
            // empty list.
            if (param != null)
            {
                this.EventParams = new List<object>(param);
            }
            else
            {
                this.EventParams = new List<object>();
            }
        }

        /// <summary>
        /// Separator between the event name and the ID.
        /// </summary>
        private string IDCMD = ":";

        /// <summary>
        /// Generates an event string for the event object
        /// </summary>
        /// <returns></returns>
        public string ToEventString()
        {
            // Assigns an ID lazily for objects built without one, so the string always carries a
            // non-zero ID.
            if (this.ID == 0)
            {
                lock (lockObject)
                {
                    ID_Counter++;
                    this.ID = ID_Counter;
                }
            }

            var resultStr = string.Empty;

            // Format is name:ID, for example "Home:7". An empty or null Event yields an empty
            // string, but an ID is still assigned.
            if (!string.IsNullOrEmpty(Event))
                resultStr += Event + IDCMD + this.ID.ToString();

            return resultStr;
        }

        /// <summary>   
        /// Initializes the object from an event string
        /// </summary>
        /// <param name="evtString"></param>
        /// <returns></returns>
        public bool FromEventString(string evtString)
        {
            var result = false;

            if (!string.IsNullOrEmpty(evtString))
            {
                var cmdStr = evtString;

                if (!string.IsNullOrEmpty(cmdStr))
                {
                    // Splits on every ':'. A name containing ':' gives more than two parts, so the
                    // method returns false and leaves the object unchanged.
                    var strSplit = cmdStr.Split(IDCMD.ToCharArray());

                    if (strSplit.Length == 2)
                    {
                        var eventName = strSplit[0];
                        // int.Parse throws on a non-numeric or out-of-range ID rather than
                        // returning false.
                        var id = int.Parse(strSplit[1]);

                        this.ID = id;
                        this.Event = eventName;
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the stopwatch
        /// </summary>
        public void StartStopwatch()
        {
            // Calling this again restarts timing from zero.
            if (_sw == null)
                _sw = Stopwatch.StartNew();
            else
                _sw.Restart();
        }

        /// <summary>
        /// Stops the stopwatch 
        /// </summary>
        public void StopStopwatch()
        {
            if (_sw != null)
            {
                _sw.Stop();

                if (Stopwatch.IsHighResolution)
                {
                    // Converts ticks to µs. For example, 5,000 ticks at 10,000,000 ticks per
                    // second gives 500 µs.
                    ElapsedMicroseconds = (long)((_sw.ElapsedTicks * 1e6) / Stopwatch.Frequency);
                }
                else
                {
                    ElapsedMicroseconds = (long)(_sw.Elapsed.TotalMilliseconds * 1e3);
                }

                // Clearing the stopwatch makes a second Stop call do nothing, so
                // ElapsedMicroseconds keeps the first result.
                _sw = null;
            }
        }

        /// <summary>
        /// Packages the contents of the event object into a MessageBuffer instance.
        /// </summary>
        /// <returns>
        /// A MessageBuffer that contains copy of this object's properties.
        /// </returns>
        public MessageBuffer PackageData() { return PackageData(new MessageBuffer()); }

        /// <summary>
        /// Packages the contents of the event object into a MessageBuffer instance.
        /// </summary>
        /// <param name="messageBuffer">
        /// MessageBuffer to receive the event data
        /// </param>
        /// <returns>
        /// A MessageBuffer that contains copy of this object's properties.
        /// </returns>
        public MessageBuffer PackageData(MessageBuffer messageBuffer)
        {
            // Make room for header data
            messageBuffer.ReserveSpace(MessageHeader.HdrSize);

            MessageHeader header;
            // SegCount includes the event-string segment. For example, 2 parameters give a
            // SegCount of 3.
            header.SegCount = (short)(EventParams != null ? EventParams.Count + 1 : 1);
            header.Flags = this.Flags;

            string eventString = ToEventString();
            // Length is the sum of the segment sizes returned by ToSegment and excludes the 12
            // header bytes.
            header.Length = CoreHelper.ToSegment(eventString, messageBuffer);

            if (this.EventParams != null)
            {
                for (int i = 0; i < this.EventParams.Count; i++)
                {
                    header.Length += CoreHelper.ToSegment(this.EventParams[i], messageBuffer);
                }
            }

            var messageOffset = 0;

            // The header can only be written after the segments, because Length is known only
            // then. CopyTo returns the next write offset.
            messageOffset = messageBuffer.CopyTo(0, BitConverter.GetBytes(header.Length));

            messageOffset = messageBuffer.CopyTo(messageOffset, BitConverter.GetBytes(header.SegCount));
            messageBuffer.CopyTo(messageOffset, BitConverter.GetBytes(header.Flags));
            return messageBuffer;
        }

        /// <summary>
        /// Initializes this object from a MessageBuffer created by the PackageData(MessageBuffer) method.
        /// </summary>
        /// <param name="messageBuffer">
        /// MessageBuffer that contains event data packaged up by this
        /// object's PackageData() method.
        /// </param>
        /// <returns>
        /// True if MessageBuffer content was valid, false if not.
        /// </returns>
        /// <seealso cref="PackageData()"/>
        /// <seealso cref="PackageData(MessageBuffer)"/>
        public bool UnpackageData(MessageBuffer messageBuffer)
        {
            bool result = false;
            const int headerBytes = MessageHeader.HdrSize;

            // A buffer holding only a header, or nothing at all, is rejected with false.
            if (messageBuffer != null && messageBuffer.Length > headerBytes)
            {
                MessageHeader header;
                byte[] bytes = messageBuffer.Read(0, headerBytes);
                header.Length = BitConverter.ToInt32(bytes, 0);
                header.SegCount = BitConverter.ToInt32(bytes, 4);
                header.Flags = BitConverter.ToInt32(bytes, 8);

                int segSize = 0;
                int readPosition = 0 + headerBytes;

                System.Diagnostics.Debug.Assert((header.SegCount >= 1));

                if (header.SegCount >= 1)
                {
                    var evtString = CoreHelper.FromSegment(messageBuffer, readPosition, out segSize);

                    Debug.Assert(evtString is string);

                    if (evtString is string)
                    {
                        // If the string does not parse, ID and Event keep their earlier values,
                        // but the method still returns true.
                        FromEventString((string)evtString);
                    }

                    readPosition += segSize;
                    
                    // Any existing parameters are replaced, not appended to.
                    EventParams = new List<object>();

                    if (header.SegCount > 1)
                    {
                        // Segments are read in order. Each read advances by the size the previous
                        // segment reported.
                        for (int j = 1; j < header.SegCount; j++)
                        {
                            var seg = CoreHelper.FromSegment(messageBuffer, readPosition, out segSize);
                            EventParams.Add(seg);
                            readPosition += segSize;
                        }
                    }

                    result = true;
                }
            }

            return result;
        }  
    }

    /// <summary>
    /// The event result object
    /// </summary>
    public class EventResult : IMessage
    {
        /// <summary>
        /// The ID of the event result. Used to match events and responses;
        /// </summary>
        public long ID { get; set; }
        public string Event { 
            get
            {
                return _event;
            }
            set
            {
                _event = value;
            }
            }
        private string _event;

        /// <summary>
        /// The response of the event
        /// </summary>
        public object EventResponse { 
            get
            {
                return _eventResponse;
            }
            set
            {
                _eventResponse = value;
            }
        }
        object _eventResponse;

        public int ErrorID
        {
            get
            {
                return _errorID;
            }
            set
            {
                _errorID = value;
            }
        }
        private int _errorID;

        public string ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }
        private string _errorCode;

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
            }
        }
        private string _errorMessage;

        /// <summary>
        /// Returns true if the event result contains an error flag, an error code or an error message
        /// </summary>
        public bool IsError
        {
            get
            {
                // Any one of a positive ErrorID, a non-empty ErrorCode or a non-empty ErrorMessage
                // marks an error.
                return (this.ErrorID > 0 || !string.IsNullOrEmpty(this.ErrorCode)) || !string.IsNullOrEmpty(this.ErrorMessage);
            }
        }

        /// <summary>
        /// This is always 0 in the shown code, so it is written as 0 into the packed header.
        /// </summary>
        private int Flags { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public EventResult()
        {
            this.Event = null;
            this.EventResponse = null;
            this.ErrorID = 0;
            this.ErrorCode = null;
            this.ErrorMessage = null;
            Flags = 0;
        }

        public EventResult(string eventString, long id)
            : this()
        {
            this.ID = id;
            this.Event = eventString;
        }

        private string IDCMD = ":";
        private string DELIMITER = "|";

        /// <summary>
        /// Converts the event result into a string with
        /// the following format:
        /// id:event
        /// e.g.
        /// "3:initialize"
        /// </summary>
        /// <returns></returns>
        public string ToEventString()
        {
            var resultStr = string.Empty;

            // The order is the reverse of EventObject, ID:name, for example "3:initialize". An
            // empty Event yields an empty string.
            if (!string.IsNullOrEmpty(Event))
                resultStr += this.ID.ToString() + IDCMD + this.Event;
            return resultStr;
        }

        /// <summary>
        /// Initializes the object from an event response string
        /// </summary>
        /// <param name="cmdStr"></param>
        /// <returns></returns>
        public bool FromEventString(string cmdStr)
        {
            var result = false;

            if (!string.IsNullOrEmpty(cmdStr))
            {
                var eventStr = cmdStr;

                if (!string.IsNullOrEmpty(eventStr))
                {
                    // Splits on every ':'. An event name containing ':' makes the method return
                    // false.
                    var strSplit = eventStr.Split(IDCMD.ToCharArray());

                    if (strSplit.Length == 2)
                    {
                        // int.Parse throws on a non-numeric ID.
                        var id = int.Parse(strSplit[0]);
                        var eventName = strSplit[1];

                        this.ID = id;
                        this.Event = eventName;
                        result = true;
                    }
                }
            }

            return result;
        }

        public string ToErrorResponseString()
        {
            var resultStr = string.Empty;

            // For example, ID 3 with code "E12" and message "Timeout" gives "3:Error|E12|Timeout".
            // With ID 0 the string begins with the delimiter.
            if (ID > 0)
                resultStr += ID.ToString() + IDCMD + "Error";

            if (!string.IsNullOrEmpty(ErrorCode))
                resultStr += DELIMITER + ErrorCode;

            if (!string.IsNullOrEmpty(ErrorMessage))
                resultStr += DELIMITER + ErrorMessage;

            return resultStr;
        }

        /// <summary>
        /// Packages the contents of the event result into a MessageBuffer instance.
        /// </summary>
        /// <returns>
        /// A MessageBuffer that contains copy of this object's properties.
        /// </returns>
        public MessageBuffer PackageData() { return PackageData(new MessageBuffer()); }

        /// <summary>
        /// Packages the contents of the event result into a MessageBuffer instance.
        /// </summary>
        /// <param name="messageBuffer">
        /// MessageBuffer to receive the event result data
        /// </param>
        /// <returns>
        /// A MessageBuffer that contains copy of this object's properties.
        /// </returns>
        public MessageBuffer PackageData(MessageBuffer messageBuffer)
        {
            // Make room for header data
            messageBuffer.ReserveSpace(MessageHeader.HdrSize);

            MessageHeader header;
            // Carries at most two segments: the event string and one response object. Error fields
            // are not packed.
            header.SegCount = (short)(EventResponse != null ? 2 : 1);
            header.Flags = this.Flags;

            string eventString = ToEventString();
            header.Length = CoreHelper.ToSegment(eventString, messageBuffer);

            if (this.EventResponse != null)
            {
                header.Length += CoreHelper.ToSegment(this.EventResponse, messageBuffer);
            }

            var messageOffset = 0;

            messageOffset = messageBuffer.CopyTo(0, BitConverter.GetBytes(header.Length));
            messageOffset = messageBuffer.CopyTo(messageOffset, BitConverter.GetBytes(header.SegCount));
            messageBuffer.CopyTo(messageOffset, BitConverter.GetBytes(header.Flags));
            return messageBuffer;
        }

        /// <summary>
        /// Initializes this object from a MessageBuffer created by the PackageData(MessageBuffer) method.
        /// </summary>
        /// <param name="messageBuffer">
        /// MessageBuffer that contains event result data packaged up by this
        /// object's PackageData() method.
        /// </param>
        /// <returns>
        /// True if MessageBuffer content was valid, false if not.
        /// </returns>
        /// <seealso cref="PackageData()"/>
        /// <seealso cref="PackageData(MessageBuffer)"/>
        public bool UnpackageData(MessageBuffer messageBuffer)
        {
            bool result = false;
            const int headerBytes = MessageHeader.HdrSize;

            if (messageBuffer != null && messageBuffer.Length > headerBytes)
            {
                MessageHeader header;
                byte[] bytes = messageBuffer.Read(0, headerBytes);
                header.Length = BitConverter.ToInt32(bytes, 0);
                header.SegCount = BitConverter.ToInt32(bytes, 4);
                header.Flags = BitConverter.ToInt32(bytes, 8);

                int segSize = 0;
                int readPosition = 0 + headerBytes;

                System.Diagnostics.Debug.Assert((header.SegCount >= 1));

                if (header.SegCount >= 1)
                {
                    var evtString = CoreHelper.FromSegment(messageBuffer, readPosition, out segSize);

                    Debug.Assert(evtString is string);

                    if (evtString is string)
                    {
                        FromEventString((string)evtString);
                    }

                    readPosition += segSize;

                    // Only the first segment after the event string is read. Further segments, if
                    // present, are ignored.
                    if (header.SegCount > 1)
                    {
                        var seg = CoreHelper.FromSegment(messageBuffer, readPosition, out segSize);
                        EventResponse = seg;
                    }

                    result = true;
                }
            }

            return result;
        }


    }

    /// <summary>
    /// Message event args
    /// </summary>
    [DataContract]
    [Serializable]
    public class MessageEventArgs : EventArgs
    {
        [DataMember]
        public String Message { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public LogLevel MessageType { get; set; }

        /// <summary>
        /// TimeStamp uses local time, not UTC.
        /// </summary>
        public MessageEventArgs()
        {
            TimeStamp = DateTime.Now;
            MessageType = LogLevel.Info;
            Message = String.Empty;
        }

        public MessageEventArgs(string message) : this()
        {
            Message = message;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so a null message stays null.
        /// </summary>
        public MessageEventArgs(DateTime timeStamp, LogLevel type, string message)
        {
            TimeStamp = timeStamp;
            MessageType = type;
            Message = message;
        }
    }

    /// <summary>
    /// Alert arguments
    /// </summary>
    public class AlertArgs : EventArgs
    {
        /// <summary>
        /// The alert
        /// </summary>
        public Alert Alert { get; set; }
    }

    [DataContract]
    [Serializable]
    public class DIOEventArgs : EventArgs
    {
        /// <summary>
        /// Dictionary with no [DataMember], so the data contract does not carry it.
        /// </summary>
        public Dictionary<string, bool> DIOState { get; set; }
    }

    [DataContract]
    [Serializable]
    public class AIOEventArgs : EventArgs
    {
        public Dictionary<string, double> AIOState { get; set; }
    }

    /// <summary>
    /// Soft Trigger args
    /// </summary>
    public class SoftTriggerArgs : EventArgs
    {
        /// <summary>
        /// The date and time of the trigger
        /// </summary>
        public DateTime TriggerDate { get; set; }

        /// <summary>
        /// instance identifier (leave blank to get all)
        /// </summary>
        public string ID { get; set; }


        /// <summary>
        /// Optional arguments to give to the listener.
        /// </summary>
        public object[] Args { get; set; }   
    }

    /// <summary>
    /// Data ready arguments
    /// </summary>
    public class DataReadyArgs : EventArgs
    {
        /// <summary>
        /// The device identifier ID associated with the data
        /// </summary>
        public string IdentifierID { get; set; }

        /// <summary>
        /// Gets the kind of data contained within the result (or that
        /// must be gathered to produce the result.
        /// </summary>
        public BulkDataType Type { get; set; }

        public List<object> Args { get; set; }

        /// <summary>
        /// The bulk data, in a serialized form
        /// </summary>
        public string BulkData { get; set; }
    }

    /// <summary>
    /// Event args container class for system event
    /// </summary>
    public class SystemEventArgs : EventArgs
    {
        public SystemEventData SystemEventData { get; set; }   
    }
}
