/*
 * Represents the reply to a command: the echoed ID and command name, an optional response object
 * and error fields. PackageData uses the same 12-byte header layout, followed by an "ID:Command"
 * string segment and, when CommandResponse is set, one response segment; UnpackageData reads them
 * back. The text form puts the ID first, the reverse of the "Command:ID" string that CmdObject
 * writes.
 */
namespace Mirovex.Core.Interface.Data
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Mirovex.Core.Interface.Attributes;

    public class CmdResult : IMessage
    {
        public long ID { get; set; }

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
        public object CommandResponse
        {
            get
            {
                return _commandResponse;
            }
            set
            {
                _commandResponse = value;
            }
        }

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

        public bool IsError
        {
            get
            {
                // Any one of these marks an error: a positive ErrorID, a non-empty ErrorCode or a
                // non-empty ErrorMessage; an ErrorID of zero or below does not count by itself.
                return (this.ErrorID > 0 || !string.IsNullOrEmpty(this.ErrorCode) || !string.IsNullOrEmpty(this.ErrorMessage));
            }
        }
        public int Flags { get; set; }
                
        private string _command;
        private object _commandResponse;
        private int _errorID;
        private string _errorCode;
        private string _errorMessage;
        /// <summary>
        /// IDCMD separates the ID from the command, and DELIMITER separates the fields of the error
        /// response string.
        /// </summary>
        private string IDCMD = ":";
        private string DELIMITER = "|";

        public CmdResult()
        {
            this.Command = null;
            this.CommandResponse = null;
            this.ErrorID = 0;
            this.ErrorCode = null;
            this.ErrorMessage = null;
            this.Flags = 0;
        }


        /// <summary>
        /// Stores the given ID and command, so ToCommandString emits "id:command".
        /// </summary>
        public CmdResult(string cmdString, long id)
            : this()
        {
            this.ID = id;
            this.Command = cmdString;
        }

        
        public string ToCommandString()
        {

            string responseString = String.Empty;
            // Example: ID 7 with Command "Home" gives "7:Home". A null or empty Command yields an
            // empty string, so the ID is dropped as well.
            if (!String.IsNullOrEmpty(Command)) responseString += this.ID.ToString() + IDCMD + Command;

            return (responseString);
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
                        if (delimitedStr.Length == 2)
                        {
                            // The ID comes first here, so parsing a "Home:7" string makes
                            // int.Parse throw; a string without exactly one ':' returns false and
                            // changes nothing.
                            int tmpID = int.Parse(delimitedStr[0]);
                            string tmpCmd = delimitedStr[1];

                            this.ID = tmpID;
                            Command = tmpCmd;

                            bRes = true;
                        }
                    }
                }
            }
            return bRes;
        }

        public string ToErrorResponseString()
        {
            string responseString = String.Empty;
                        
            // Example: ID 7, ErrorCode "E12" and ErrorMessage "Jam" give "7:Error|E12|Jam". With
            // ID 0 the prefix is dropped, giving "|E12|Jam", and with no error fields only
            // "7:Error" remains.
            if (this.ID > 0) responseString += this.ID.ToString() + IDCMD + "Error";

            if (!String.IsNullOrEmpty(this.ErrorCode)) responseString += DELIMITER + this.ErrorCode;
            if (!String.IsNullOrEmpty(this.ErrorMessage)) responseString += DELIMITER + this.ErrorMessage;

            return (responseString);
        }

        public MessageBuffer PackageData()
        {
            return PackageData(new MessageBuffer());
        }

        public MessageBuffer PackageData(MessageBuffer messageBuffer)
        {
            // Reserve space for our header. This allows us to commit the entire operation
            // at once, upon completion
            messageBuffer.ReserveSpace(MessageHeader.HdrSize);

            // The header's Length counts only the segments that follow; it excludes the 12 bytes of
            // this header, so a reader takes MessageHeader.HdrSize + Length as the whole message

            // Create a package header
            int nSegCount = (this.CommandResponse != null ? 2 : 1);
            // One segment for the ID:Command string, plus one for CommandResponse when it is not
            // null.
            MessageHeader hdr;
            hdr.SegCount = (short)nSegCount;                        

            string idCmdStr = this.ToCommandString();
            hdr.Length = CoreHelper.ToSegment(idCmdStr, messageBuffer);
            hdr.Flags = Flags;

            if (this.CommandResponse != null)
            {
                hdr.Length += CoreHelper.ToSegment(this.CommandResponse, messageBuffer);
            }

            // Now fill in the header
            int nItemStart = messageBuffer.CopyTo(0, BitConverter.GetBytes(hdr.Length));
            // The header fields land at bytes 0, 4 and 8, using the offset that each CopyTo
            // returns.
            nItemStart = messageBuffer.CopyTo(nItemStart, BitConverter.GetBytes(hdr.SegCount));
            messageBuffer.CopyTo(nItemStart, BitConverter.GetBytes(hdr.Flags));

            return (messageBuffer);
        }

        public bool UnpackageData(MessageBuffer messageBuffer)
        {
            bool bRes = false;
            int nOffs = MessageHeader.HdrSize;
            // A buffer no longer than the header returns false and leaves this object untouched.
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
                        // The result is ignored: a malformed first segment leaves ID and Command
                        // unchanged.
                        this.FromCommandString((string)item);
                    }
                    nOffsToData += nBytesRead;
                    if (hdr.SegCount > 1)
                    {
                        // Only the second segment is read, and any further segments counted in
                        // SegCount are ignored. When SegCount is 1, CommandResponse keeps whatever
                        // value it had before.
                        item = CoreHelper.FromSegment(messageBuffer, nOffsToData, out nBytesRead);
                        this.CommandResponse = item;
                    }
                    bRes = true;
                }
            }
            return bRes;
        }
    }
}
