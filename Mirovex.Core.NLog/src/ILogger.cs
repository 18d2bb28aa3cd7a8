using System;
using System.IO;
using System.Runtime.Serialization;

namespace Mirovex.Core.NLog
{

	#region Enums

	/// <summary>
	/// Log Levels - when get prefs should return all levels and 
	/// when passed in, set should log only at the given log level and above
	/// </summary>
	[DataContract]
	public enum LogLevel
	{
		/// <summary>
		/// Com sits at -1, below Trace, so a MinLogLevel of Trace or higher filters it out; only
		/// Com itself as the minimum lets these entries through.
		/// </summary>
		[EnumMember]
		Com = -1,

		/// <summary>
		/// Trace to Off take 0 to 6 in declaration order, and the minimum-level comparison depends
		/// on that order, so new levels must be inserted by severity rather than appended.
		/// </summary>
		[EnumMember]
		Trace,

		[EnumMember]
		Debug,

		[EnumMember]
		Info,

		[EnumMember]
		Warn,

		[EnumMember]
		Error,

		[EnumMember]
		Fatal,

		/// <summary>
		/// Off is the highest value, so setting it as MinLogLevel leaves no real level at or above
		/// it and nothing is logged.
		/// </summary>
		[EnumMember]
		Off
	};

	/// <summary>
	/// Log Level Type - used in the config file when specifying that we want only one level 
	/// </summary>
	[DataContract]
	public enum LogLevelTypeEnum
	{
		/// <summary>
		/// Selects the MinLogLevel behaviour, where the given level and everything more severe is
		/// logged.
		/// </summary>
		[EnumMember]
		DownToMinimumGivenLevel,

		[EnumMember]
		AvailableLevels
	}

	[DataContract]
	public enum SubCategories
	{
		/// <summary>
		/// These values are fixed explicitly because they travel in data contracts; renumbering one
		/// changes what existing peers read.
		/// </summary>
		[EnumMember]
		LimitExceeded = 0,

		[EnumMember]
		LimitSwitchTripped = 1,

		/// <summary>
		/// Values 0 to 1000 belong to the core subcategories; additions elsewhere should start
		/// above 1000 so serialized values stay distinct.
		/// </summary>
		[EnumMember]
		LastCoreSubCategory = 1000,
	}

	#endregion

	/// <summary>
	/// The interface used by user-loggable classes.  
	/// User-loggable classes should contain a reference to an instance of this interface.
	/// </summary>
	public interface ILogger
	{
		event EventHandler<DeletedFileArgs> OnDeletedFile;

		event EventHandler<NotifyEventArgs> OnNotify;

		bool FireLogsAsEvents { get; set; }

		/// <summary>
		/// The minimum LogLevel that will be logged
		/// </summary>
		LogLevel MinLogLevel { get; set; }

		int ID { get; }

		/// <summary>
		/// Starts the logging interface for the given simulation
		/// </summary>
		void Start(int runID);

		/// <summary>
		/// Stops the logging interface for the given simulation
		/// </summary>
		void Stop(int runID);

		/// <summary>
		/// This method will return the current log file as a Stream.
		/// This is useful for retrieving logs from remote devices which aren't
		/// being viewed via a third-party log viewer.
		/// </summary>
		Stream GetLogAsStream();

		string GetLog();

		void ArchiveLog();

		bool IsActive { get; set; }

		LoggerPrefs Prefs { get; }

		string Filename { get; }

		string ErrorFilename { get; }

		/// <summary>
		/// The blocking writers return after the entry is handled, while the NonBlocking variants
		/// return without waiting for it.
		/// </summary>
		void WriteMessage(string eventID, string category, string subCategory, string deviceName, string message);

		void WriteMessage(string eventID, string message);

		void WriteMessageNonBlocking(string eventID, string category, string subCategory, string deviceName, string message);

		void WriteMessageNonBlocking(string eventID, string message);

		/// <summary>
		/// When notify is set, the warning is also meant for OnNotify subscribers as well as the
		/// log.
		/// </summary>
		void WriteWarning(string eventID, string category, string subCategory, string deviceName, string message, bool notify);

		void WriteWarning(string eventID, string category, string subCategory, string deviceName, string message);

		void WriteWarning(string eventID, string message);

		void WriteWarningNonBlocking(string eventID, string category, string subCategory, string deviceName, string message,
									  bool notify);

		void WriteWarningNonBlocking(string eventID, string category, string subCategory, string deviceName, string message);

		void WriteWarningNonBlocking(string eventID, string message);

		void WriteError(string eventID, string category, string subCategory, string deviceName, string message);

		void WriteError(string eventID, string message);

		/// <summary>
		/// These overloads take the EventIDs enum in place of a free-form string id.
		/// </summary>
		void WriteError(EventIDs eventID, string category, string subCategory, string deviceName,
						 string message);

		void WriteError(EventIDs eventID, string message);

		void WriteErrorNonBlocking(string eventID, string category, string subCategory, string deviceName, string message);

		void WriteErrorNonBlocking(string eventID, string message);

		void WriteErrorNonBlocking(EventIDs eventID, string category, string subCategory, string deviceName,
									string message);

		void WriteErrorNonBlocking(EventIDs eventID, string message);

		void WriteDebug(string eventID, string category, string subCategory, string deviceName,
						 string message);

		void WriteDebug(string eventID, string message);

		void WriteDebugNonBlocking(string eventID, string category, string subcategory, string deviceName,
									string message);

		void WriteDebugNonBlocking(string eventID, string message);

		void WriteTrace(string eventID, string category, string subCategory,
						 string deviceName, string message);

		void WriteTraceNonBlocking(string eventID, string category, string subCategory, string deviceName,
										  string message);

		void WriteTrace(string eventID, string message);

		void WriteTrace(EventIDs eventID, string category, string subCategory,
						 string deviceName, string message);

		void WriteTraceNonBlocking(string eventID, string message);

		void WriteTraceNonBlocking(EventIDs eventID, string category, string subCategory, string deviceName,
									string message);

		void WriteTrace(EventIDs eventID, string message);

		void WriteTraceNonBlocking(EventIDs eventID, string message);
	}
}
