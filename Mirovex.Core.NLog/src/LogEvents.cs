using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mirovex.Core.NLog
{
    /// <summary>
    /// Event arguments for a device that notifies of a new log item.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// The log item in this event.
        /// </summary>
        [DataMember()]
        public List<LogItem> LogItems { get; set; }

        ///<summary>
        /// Overloaded constructor for a LogEventArgs object.
        /// </summary>
        /// <param name="logItems">The LogItems associated with the event.</param>
        public LogEventArgs(List<LogItem> logItems)
        {
            // Keeps the caller's list reference without copying, so later changes to that list
            // show in LogItems; null is accepted.
            this.LogItems = logItems;
        }

        /// <summary>
        /// Overloaded constructor for logEventArgs.
        /// </summary>
        public LogEventArgs()
        { }

    }

    /// <summary>
    /// Event arguments for a log that has its file deleted.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class DeletedFileArgs : EventArgs
    {
        private string _fileName;

        /// <summary>
        /// Creates a new DeletedFileArgs object.
        /// </summary>
        public DeletedFileArgs()
        {
            // Starts as an empty string, so FileName is null only if null is passed or set.
            _fileName = String.Empty;
        }

        /// <summary>
        /// Creates a new DeletedFileArgs object.
        /// </summary>
        public DeletedFileArgs(string filename)
            : this()
        {
            // Runs the parameterless constructor first, so the empty default is overwritten here;
            // a null filename is kept, leaving FileName null.
            _fileName = filename;
        }

        /// <summary>
        /// The name of the deleted logFile.
        /// </summary>
        [DataMember()]
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
    }

    [Serializable]
    [DataContract()]
    public class NotifyEventArgs : EventArgs
    {
        string _message;

        /// <summary>
        /// Message to send to upper level.
        /// </summary>
        [DataMember()]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// The only constructor, so every instance needs a message.
        /// </summary>
        public NotifyEventArgs(string message)
        {
            _message = message;
        }
        
    }
}
