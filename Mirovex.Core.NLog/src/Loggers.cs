/*
 * Holds logger settings and single log entries, both marked for data contract serialization, and
 * turns entries into comma-separated lines and back. LoggerPrefs records where a logger writes,
 * its file name and which levels it accepts, and AddLoggingLevel keeps the minimum level and the
 * level list in step. In LogItem, Titles gives the header row, ToString writes an entry in the
 * same twelve-column order, and Parser reads such a line back, so the three must change together.
 * Every LogItem shares one static buffer for ToString, and a lock makes callers take turns using
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

using Mirovex.Core.NLog;

namespace Mirovex.Core.NLog
{
    /// <summary>
    /// Settings for one logger: its output location, level filter and file size limits.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class LoggerPrefs
    {
        [DataMember()]
        public string LogDirectory { get; set; }

        [DataMember()]
        public string LoggerName { get; set; }

        /// <summary>
        /// Determines the minimum level required to be logged.
        /// </summary>
        [DataMember()]
        public LogLevel LoggingLevel { get; set; }

        /// <summary>
        /// Built on each read from LogDirectory and LoggerName, so the defaults "." and
        /// "CoreServer" give "./CoreServer.csv" where the separator is '/'. The setter drops any
        /// value assigned to it.
        /// </summary>
        [DataMember()]
        public string Filename { get { return LogDirectory + Path.DirectorySeparatorChar + LoggerName + ".csv"; } private set { } }

        [DataMember()]
        public LogLevelTypeEnum LogLevelType { get; set; } 

        [DataMember()]
        public List<LogLevel> LoggingLevels { get; set; }

        [DataMember()]
        public int MaxLogSize { get; set; }

        [DataMember()]
        public int MaxArchivedLogFiles { get; set; }

        public LoggerPrefs()
        {
            LogDirectory = ".";
            LoggerName = "CoreServer";
            // LoggingLevel starts at Off, and AddLoggingLevel only lowers it when a level with a
            // smaller integer value is added.
            LoggingLevel = LogLevel.Off;
            LogLevelType = LogLevelTypeEnum.DownToMinimumGivenLevel;
            LoggingLevels = new List<LogLevel> ();
            MaxLogSize = 0; // No file size limit
            MaxArchivedLogFiles = 0; // No Archived Files
        }

        /// <summary>
        /// Adds a new log level to the preferences
        /// </summary>
        /// <param name="lvl"></param>
        public void AddLoggingLevel(LogLevel lvl)
        {
            // update the minimum level, if needed
            int currentMinLevel = (int)lvl;
            // Compares the enum's integer values, and a lower new value replaces the current
            // minimum. For example, with a current value of 4, adding 2 sets it to 2, and adding 3
            // afterwards leaves it at 2.
            int newMinLevel = (int)this.LoggingLevel;
            if (currentMinLevel < newMinLevel) this.LoggingLevel = lvl;
            
            // The Contains check stops the same level from being listed twice.
            if (!LoggingLevels.Contains(lvl))
            {
                LoggingLevels.Add(lvl);
            }
        }

        /// <summary>
        /// The copy carries over the directory, name, minimum level and both size limits.
        /// </summary>
        public LoggerPrefs Copy()
        {
            LoggerPrefs lp = new LoggerPrefs();
            lp.LogDirectory = LogDirectory;
            lp.LoggerName = LoggerName;
            lp.LoggingLevel = LoggingLevel;
            lp.MaxLogSize = MaxLogSize;
            lp.MaxArchivedLogFiles = MaxArchivedLogFiles;

            return lp;
        }


    }

/// <summary>
/// One log entry, with one property for each column of the comma-separated line.
/// </summary>
[Serializable]
[DataContract()]
    public class LogItem
    {
        /// <summary>
        /// Name of the logger
        /// </summary>
        [DataMember]
        public string LoggerName { get; set; }

        /// <summary>
        /// Log level.
        /// </summary>
        [DataMember]
        public LogLevel Level { get; set; }

        /// <summary>
        /// Timestamp of the message in local time.
        /// </summary>
        [DataMember]
        public DateTime LogTime { get; set; }

        [DataMember]
        public DateTime ServerTime { get; set; }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string EventID { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string SubCategory { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string RunLogSessionName { get; set; }

        [DataMember]
        public string RunLogFolder { get; set; }

        [DataMember]
        public string Message { get; set; }

        public LogItem()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="level"></param>
        /// <param name="id"></param>
        /// <param name="eventID"></param>
        /// <param name="category"></param>
        /// <param name="subCategory"></param>
        /// <param name="devName"></param>
        /// <param name="runLogSessionName"></param>
        /// <param name="runLogFolder"></param>
        /// <param name="msg"></param>
        public LogItem(string logger, 
            LogLevel level, 
            int id, 
            string eventID, 
            string category, 
            string subCategory, 
            string devName, 
            string runLogSessionName, 
            string runLogFolder, 
            string msg)
        {
            LoggerName = logger;
            Level = level;
            ID = id;
            // LogTime comes from the local clock at construction. ServerTime is set to MinValue,
            // which ToString treats as unset and writes as an empty column.
            LogTime = DateTime.Now;
            EventID = eventID;
            Category = category;
            SubCategory = subCategory;
            DeviceName = devName;
            RunLogSessionName = runLogSessionName;
            RunLogFolder = runLogFolder;
            Message = msg;
            ServerTime = DateTime.MinValue;
        }

        /// <summary>
        /// Shared by every instance. ToString locks on it and clears it before each use, so
        /// concurrent calls take turns.
        /// </summary>
        static StringBuilder sb = new StringBuilder(200);

        /// <summary>
        /// Concatenates all of the column headers of a log line.
        /// </summary>
        /// <returns>String of all of the log's headers.</returns>
        public static string Titles()
        {
            // Column order must match the fields written by ToString and read by Parser: twelve
            // columns, with Message last.
            StringBuilder s = new StringBuilder(80);
            s.Append("Time,");
            s.Append("ServerTime,");
            s.Append("ID,");
            s.Append("Logger,");
            s.Append("Level,");
            s.Append("Event,");
            s.Append("Category,");
            s.Append("Subcategory,");
            s.Append("Device,");
            s.Append("Session,");
            s.Append("RunLogFolder,");
            s.Append("Message");
            return s.ToString();
        }

        /// <summary>
        /// Returns string of the log entry.
        /// </summary>
        /// <returns>String representation of the log entry.</returns>
        public override string ToString()
        {
            string ret = string.Empty;
            
            lock (sb)
            {
                sb.Clear();
                sb.Append(this.LogTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + ",");
                
                // ServerTime is written only when it is later than MinValue. Otherwise the column
                // stays empty, and Parser then leaves ServerTime at its default.
                if (this.ServerTime > DateTime.MinValue)
                {
                    sb.Append(this.ServerTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + ",");
                }
                else
                {
                    sb.Append(",");
                }
                
                // An ID of zero or below writes an empty column, which Parser reads back as 0.
                if (this.ID > 0) { sb.Append(this.ID.ToString()); }
                sb.Append(",");

                if (!String.IsNullOrEmpty(this.LoggerName)) sb.Append(this.LoggerName);
                sb.Append(",");

                // Off is written as an empty column, and Parser maps an empty level column back to
                // Off.
                if (this.Level != LogLevel.Off) sb.Append(this.Level.ToString());
                sb.Append(",");
                
                if (!String.IsNullOrEmpty(this.EventID)) sb.Append(this.EventID);
                sb.Append(",");

                if (!String.IsNullOrEmpty(this.Category)) sb.Append(this.Category);
                sb.Append(",");

                if (!String.IsNullOrEmpty(this.SubCategory)) sb.Append(this.SubCategory);
                sb.Append(",");

                if (!String.IsNullOrEmpty(this.DeviceName)) sb.Append(this.DeviceName);
                sb.Append(",");

                if (!String.IsNullOrEmpty(RunLogSessionName)) sb.Append(RunLogSessionName);
                sb.Append(",");

                if (!String.IsNullOrEmpty(RunLogFolder)) sb.Append(RunLogFolder);
                sb.Append(",");

                // The message is the only field wrapped in double quotes, and a null message gives
                // "".
                sb.Append("\"");
                sb.Append(this.Message);
                sb.Append("\"");

                ret = sb.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Constructs a LogItem from a string.
        /// </summary>
        /// <param name="str">String to construct log from.</param>
        /// <returns>A new log item.</returns>
        public static LogItem Parser(string str)
        {
            try
            {
                LogItem ret = new LogItem();
                // Splits on every comma. A comma inside any field before the message therefore
                // shifts all later columns, while commas inside the message are rejoined at index
                // 11.
                string[] data = str.Split(",".ToCharArray());

                if (data.Length != 0)
                {
                    DateTime dt;
                    // If the first column is not a date, such as in the header row from Titles,
                    // the whole line gives null.
                    if (DateTime.TryParse(data[0], out dt)) ret.LogTime = dt; else return null; // Not a valid date time
                }
                if (data.Length > 1 && data[1].Length > 0) ret.ServerTime = DateTime.Parse(data[1]);
                if (data.Length > 2 && data[2].Length > 0) ret.ID = int.Parse(data[2]);
                if (data.Length > 3) ret.LoggerName = data[3];
                // Enum.Parse needs the exact level name written by ToString, and an unknown name
                // throws into the catch below.
                if (data.Length > 4) ret.Level = data[4].Length > 0 ? (LogLevel)Enum.Parse(typeof(LogLevel), data[4]) : LogLevel.Off;
                if (data.Length > 5) ret.EventID = data[5];
                if (data.Length > 6) ret.Category = data[6];
                if (data.Length > 7) ret.SubCategory = data[7];
                if (data.Length > 8) ret.DeviceName = data[8];
                if (data.Length > 9) ret.RunLogSessionName = data[9];
                if (data.Length > 10) ret.RunLogFolder = data[10];
                // Joins columns 11 onward with commas to rebuild a message that contained commas.
                // For example, "\"a,b\"" splits into "\"a" and "b\"", and joining and trimming the
                // quotes gives a,b.
                if (data.Length > 11) ret.Message = string.Join(",", data, 11, data.Length - 11).Trim('"');

                return ret;
            }
            catch (Exception ) { } // catch all string parsing errors
            return null;
        }
    }
}
