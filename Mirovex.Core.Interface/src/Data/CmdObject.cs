/*
 * Represents a command sent as a binary message: a command name, an ID, a list of parameters and
 * the state of its reply. The constructor that takes a command string draws a unique ID from a
 * locked static counter. PackageData writes a 12-byte header, then one "Command:ID" segment and
 * one segment per parameter, and UnpackageData reads that layout back. Assigning Result signals
 * the event that WaitForCompletion blocks on, and StartStopwatch and StopStopwatch time the round
 * trip in microseconds.
 */
namespace Mirovex.Core.Interface.Data
{
    using Mirovex.Core.NLog;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Diagnostics;
    using System.Threading;
    using Mirovex.Core.Interface.Attributes;

    public class CmdObject : IMessage
    {
        private const int TIMEOUTMS = 60000; // Allow 60 seconds by default

        public long ID { get; set; }
        public int TimeoutMs;

        public string Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
            }
        }

        public List<object> CommandParams
        {
            get
            {
                return _commandParams;
            }
            set
            {
                _commandParams = value;
            }
        }

        public int Flags { get; set; }

        public CmdResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                // The event is signalled even when value is null, so WaitForCompletion then
                // returns false instead of timing out. An AutoResetEvent set before the wait
                // begins stays signalled until one waiter is released, so a reply that arrives
                // early is not lost.
                _commmandCompleteEvent.Set();
            }
        }

        public long ElapsedMicroseconds { get; set; }
        public bool IsComplete
        {
            get
            {
                return Result != null;
            }
        }

        /// <summary>
        /// Blocks for up to TimeoutMs until Result is assigned. On timeout it throws a
        /// CoreException; otherwise it returns whether Result is non-null.
        /// </summary>
        public bool WaitForCompletion()
        {
            // Wait a maximum of TimeoutMs for the command to finish. Otherwise, fail.
            if (!_commmandCompleteEvent.WaitOne(TimeoutMs))
            {
                throw new CoreException(ErrorCode.CORE_SERVER_CMD_TIMEOUT, 
                    SubsystemCode.RPC_SYSTEM, 
                    string.Format("Fatal system fault: Execute command {0} timed out.", Command), 
                    ErrorSeverity.Low);
            }
            return IsComplete;
        }

        /// <summary>
        /// Shared by all instances and changed only under lockObject, so two constructions never
        /// get the same ID; the first ID issued is 1.
        /// </summary>
        private static long ID_Counter = 0;
        private static object lockObject = new object();
        private string IDCMD = ":";

        private AutoResetEvent _commmandCompleteEvent;
        private string _command;
        private List<object> _commandParams;
        private CmdResult _result;
        private Stopwatch _sw = null;

        public CmdObject()
        {
            Command = null;
            CommandParams = null;
            _commmandCompleteEvent = new AutoResetEvent(false);
            _sw = null;
            ElapsedMicroseconds = 0;
            this.TimeoutMs = TIMEOUTMS;
            this.Flags = 1; // message format version 1...
        }

        /// <summary>
        /// When an explicit null is passed as param, CommandParams becomes an empty list, so after
        /// this constructor it is never null; the default constructor leaves it null.
        /// </summary>
        public CmdObject(string cmdString, params object[] param)
            : this()
        {
            lock (lockObject)
            {
                ID_Counter++;
                ID = ID_Counter;
            }
            Command = cmdString;
            if (param != null)
            {
                CommandParams = new List<object>(param);
            }
            else
            {
                CommandParams = new List<object>();
            }
        }

        public void SetMinTimeout(int minTimeoutMs)
        {
            // Example: with the default 60000, SetMinTimeout(70000) gives 71000 and raises
            // TimeoutMs, while SetMinTimeout(30000) gives 31000 and leaves it at 60000; the
            // timeout only ever grows here.
            minTimeoutMs += 1000; // Overhead for network round trip and other stuff
            if (TimeoutMs < minTimeoutMs)
            {
                TimeoutMs = minTimeoutMs;
            }
        }
        /// <summary>
        /// Produces "Command:ID", so Command "Home" with ID 7 gives "Home:7". An ID of 0 is first
        /// filled from the shared counter, even when Command is empty and the result is an empty
        /// string.
        /// </summary>
        public string ToCommandString()
        {
            if (ID == 0)
            {
                lock (lockObject)
                {
                    ID_Counter++;
                    ID = ID_Counter;
                }
            }
            string cmdResult = String.Empty;
            if (!String.IsNullOrEmpty(Command)) cmdResult += Command + IDCMD + ID.ToString();
            return cmdResult;
        }

        public bool FromCommandString(String cmdStr)
        {
            bool bRes = false;
            if (!String.IsNullOrEmpty(cmdStr))
            {

                string cmdRemoveComment = cmdStr;
                {
                    if (!String.IsNullOrEmpty(cmdRemoveComment))
                    {
                        string[] delimitedStr = cmdRemoveComment.Split(IDCMD.ToCharArray());
                        // Requires exactly one ':', so a string without one, or a command name
                        // containing ':', returns false and leaves ID and Command unchanged;
                        // int.Parse throws for ID text that is not an int.
                        if (delimitedStr.Length == 2)
                        {
                            string tmpCmd = delimitedStr[0];
                            int tmpID = int.Parse(delimitedStr[1]);

                            this.ID = tmpID;
                            Command = tmpCmd;

                            bRes = true;
                        }
                    }
                }
            }
            return bRes;
        }

        public void StartStopwatch()
        {
            if (_sw == null) _sw = Stopwatch.StartNew(); else _sw.Restart();
        }

        public void StopStopwatch()
        {
            if (_sw != null)
            {
                _sw.Stop();

                if (Stopwatch.IsHighResolution)
                {
                    // ElapsedTicks are raw Stopwatch ticks and must be scaled by Frequency; for
                    // example, 25,000 ticks at 10,000,000 per second give 2,500 microseconds.
                    ElapsedMicroseconds = (long)((_sw.ElapsedTicks * 1.0E+06) / Stopwatch.Frequency);
                }
                else
                {
                    ElapsedMicroseconds = (long)(_sw.Elapsed.TotalMilliseconds * 1000.0);
                }

                _sw = null;
            }
        }

        public MessageBuffer PackageData()
        {
            return PackageData(new MessageBuffer());
        }

        public MessageBuffer PackageData(MessageBuffer messageBuffer)
        {
            // Allocate space for our header. This allows us to commit the entire operation
            // at once, upon completion
            messageBuffer.ReserveSpace(MessageHeader.HdrSize);

            // The header's Length counts only the segments that follow; it excludes the 12 bytes of
            // this header, so a reader takes MessageHeader.HdrSize + Length as the whole message

            // Create a package header
            int nSegCount = (CommandParams != null ? CommandParams.Count + 1 : 1); // include extra segment for Command ID string
            // One segment for the Command:ID string plus one per parameter, so two parameters give
            // 3 segments and a null CommandParams gives 1.
            MessageHeader hdr;
            hdr.SegCount = (short)nSegCount;
            hdr.Flags = this.Flags;

            string idCmdStr = ToCommandString();
            // ToSegment appends after the reserved header space, and the size it returns is summed
            // into Length.
            hdr.Length =  CoreHelper.ToSegment(idCmdStr, messageBuffer);
            
            int nItemStart;

            if (CommandParams != null)
            {
                for (int i = 0; i < CommandParams.Count; i++)
                {
                    hdr.Length += CoreHelper.ToSegment(CommandParams[i], messageBuffer);                   
                }
            }

            // Now fill in the header
            nItemStart = messageBuffer.CopyTo(0, BitConverter.GetBytes(hdr.Length));
            // Each CopyTo returns the offset just past what it wrote, so Length, SegCount and
            // Flags land at bytes 0, 4 and 8, the layout UnpackageData reads back.
            nItemStart = messageBuffer.CopyTo(nItemStart, BitConverter.GetBytes(hdr.SegCount));
            messageBuffer.CopyTo(nItemStart, BitConverter.GetBytes(hdr.Flags));

            return (messageBuffer);
        }

        public bool UnpackageData(MessageBuffer messageBuffer)
        {
            bool bRes = false;

            int nOffs = MessageHeader.HdrSize;
            if (messageBuffer != null && messageBuffer.Length > nOffs)
            {
                MessageHeader hdr;
                byte[] buff = messageBuffer.Read(0, nOffs);
                hdr.Length = BitConverter.ToInt32(buff, 0);
                hdr.SegCount = BitConverter.ToInt32(buff, 4);
                hdr.Flags = BitConverter.ToInt32(buff, 8);

                int nBytesRead = 0;
                int nOffsToData = nOffs;
                System.Diagnostics.Debug.Assert(hdr.SegCount >= 1);
                if (hdr.SegCount >= 1)
                {

                    object item = CoreHelper.FromSegment(messageBuffer, nOffsToData, out nBytesRead);
                    System.Diagnostics.Debug.Assert(item is string);
                    if (item is string)
                    {
                        // The return value is ignored: a malformed first segment leaves ID and
                        // Command as they were, and unpacking continues.
                        this.FromCommandString((string)item);
                    }
                    nOffsToData += nBytesRead;
                    nBytesRead = 0;

                    this.CommandParams = new List<object>();
                    if (hdr.SegCount > 1)
                    {
                        // Reading stops at the header's segment count, at the end of the buffer,
                        // or at a segment that consumes no bytes, so a short buffer yields fewer
                        // parameters and the method still returns true.
                        for (int i = 1; i < hdr.SegCount && nOffsToData < messageBuffer.Length; ++i)
                        {
                            item = CoreHelper.FromSegment(messageBuffer, nOffsToData, out nBytesRead);
                            if (nBytesRead <= 0)
                            {
                                break;
                            }
                            this.CommandParams.Add(item);
                            nOffsToData += nBytesRead;
                            nBytesRead = 0;
                        }
                    }
                    bRes = true;
                }
            }

            return bRes;
        }
    }
}
