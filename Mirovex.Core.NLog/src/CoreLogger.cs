/*
 * Routes log items to groups of file loggers that share an integer ID, and can also publish the
 * items as events. Loggers are registered in the static _activeLoggers map, and each main logger
 * usually has an error logger that shares its ID. Static WriteToLog and WriteToLogNonBlocking look
 * up the item's ID and pass the item to each active logger under it, and each logger applies its
 * own level filter. A logger needs both registration and Start before it takes items. Failed
 * writes are cached in Items and flushed later, and oversized files are copied to an Archive
 * folder and restarted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;

namespace Mirovex.Core.NLog
{
  public class CoreLogger : ILogger
  {
    /// <summary>
    /// Appended to the error logger's name. GetErrorLogger and SetAllLogLevels spot error loggers
    /// with a Contains check on the name, so any logger whose name contains this text counts as
    /// one.
    /// </summary>
    public const string ERROR_SUFFIX = "_Errors";
    private const string _archiveFolder = "Archive";
    /// <summary>
    /// Shared by every instance: AddNonBlocking enqueues items and SendLogs, on the single
    /// background thread, dequeues them.
    /// </summary>
    private static ConcurrentQueue<LogItem> _logQueue;
    private static Thread _fireLogsThread;
    /// <summary>
    /// Set by Stop calls to end the event thread; the next queued event write starts it again, and
    /// the first one also creates _logQueue.
    /// </summary>
    private static bool _fireLogsThreadIsStopped;

    /// <summary>
    /// Keyed by logger ID, with a main logger and its error logger in the same list. Most members
    /// lock on this dictionary object, while the CreateLogger overloads use _mutex instead.
    /// </summary>
    protected static Dictionary<int, List<CoreLogger>> _activeLoggers = new Dictionary<int, List<CoreLogger>>();
    /// <summary>
    /// A Mutex can be acquired again by the thread that owns it, so the three-argument CreateLogger
    /// can call the four-argument one, which waits on it again.
    /// </summary>
    private static Mutex _mutex = new Mutex();
    /// <summary>
    /// Keeps Start from rewriting the title row, which would overwrite the file, on every restart.
    /// BackupFile clears it so a rotated file gets a fresh title.
    /// </summary>
    private bool _titleWritten = false;
    /// <summary>
    /// Characters counted since the last Start: the title length plus the ToString length of each
    /// item Add accepts, without newlines. Only Add and Start change it.
    /// </summary>
    private int _logSize = 0;
    /// <summary>
    /// Zero or less turns size-based rotation off.
    /// </summary>
    private int _maxLogSize = 0;
    /// <summary>
    /// Zero keeps every archived file.
    /// </summary>
    private int _maxArchivedLogFiles = 0;

    /// <summary>
    /// Copied into each LogItem built by the string overloads; null or empty becomes an empty
    /// string.
    /// </summary>
    public static string RunLogSessionName { get; set; }
    public static string RunLogFolder { get; set; }

    /// <summary>
    /// When set, Add and AddNonBlocking publish items through OnLogEvent instead of appending them
    /// to Filename, and Start skips writing the title.
    /// </summary>
    public bool FireLogsAsEvents { get; set; }


    /// <summary>
    /// Leaves the logger inactive, with level Off and no file; the LoggerPrefs constructor fills in
    /// the rest.
    /// </summary>
    public CoreLogger()
    {
      MinLogLevel = LogLevel.Off;
      // UserSetLogLevel is static, so every construction resets it to Off for the whole class.
      UserSetLogLevel = LogLevel.Off;
      Filename = string.Empty;
      ErrorFilename = string.Empty;
      Name = string.Empty;
      Items = new List<string>();
      IsActive = false;
      MustFlushCachedItems = false;
      SubLogger = new List<CoreLogger>();
      Prefs = null;
    }

    /// <summary>
    /// Prefs is kept and read on every Add for its filter mode and level set.
    /// </summary>
    public CoreLogger(LoggerPrefs prefs) : this()
    {
      MinLogLevel = prefs.LoggingLevel;
      Filename = prefs.Filename;
      Name = prefs.LoggerName;
      Prefs = prefs;
      _maxLogSize = prefs.MaxLogSize;
      _maxArchivedLogFiles = prefs.MaxArchivedLogFiles;
    }

    /// <summary>
    /// Raised by Stop(id, logger) when it deletes an empty log. It is raised on the instance whose
    /// Stop was called, which is not always the logger that was stopped.
    /// </summary>
    public event EventHandler<DeletedFileArgs> OnDeletedFile;

    private void FireDeletedFile(DeletedFileArgs e)
    {
      if (OnDeletedFile != null)
        OnDeletedFile(this, e);
    }

    /// <summary>
    /// Static and shared by all loggers. The sender is the logger that fired it; for queued items,
    /// that is the logger whose StartFireLogsThread created the running thread.
    /// </summary>
    public static event EventHandler<LogEventArgs> OnLogEvent;

    /// <summary>
    /// Handlers run on the firing thread: the writer's thread in Add, the background thread in
    /// SendLogs.
    /// </summary>
    private void FireLogEvent(LogEventArgs e)
    {
      if (OnLogEvent != null)
      {
        OnLogEvent(this, e);
      }
    }

    public event EventHandler<NotifyEventArgs> OnNotify;

    private void FireNotify(NotifyEventArgs e)
    {
      if (OnNotify != null)
      {
        OnNotify(this, e);
      }
    }

    public static CoreLogger CreateLogger(LoggerPrefs prefs)
    {
      return CreateLogger(prefs, false);
    }

    public static CoreLogger CreateLogger(LoggerPrefs prefs, bool excludeErrorLog, bool writeToConsole = true)
    {
      CoreLogger logger = null;

      // Held while an ID is chosen and registered, so two callers can't pick the same ID.
      _mutex.WaitOne();

      try
      {
        if (_activeLoggers == null)
        {
          _activeLoggers = new Dictionary<int, List<CoreLogger>>();
        }

        // The next ID starts at the current number of IDs and moves past any ID still in the map.
        int id = _activeLoggers.Count;
        while (_activeLoggers.ContainsKey(id)) id++;

        // With IDs {0, 2} registered, Count is 2 and 2 is taken, so the new logger gets 3; with
        // only {-1} registered it gets 1.
        logger = CreateLogger(prefs, excludeErrorLog, writeToConsole, id);
      }
      finally
      {
        _mutex.ReleaseMutex();
      }

      return logger;
    }

    /// <summary>
    /// Uses the given ID as it is. If loggers already sit under it, the new ones join that list,
    /// and later Start(id) and Stop(id) act on all of them together.
    /// </summary>
    public static CoreLogger CreateLogger(LoggerPrefs prefs, bool excludeErrorLog, bool writeToConsole, int id)
    {
      CoreLogger logger = null;

      _mutex.WaitOne();

      try
      {
        if (_activeLoggers == null)
        {
          _activeLoggers = new Dictionary<int, List<CoreLogger>>();
        }

        logger = new CoreLogger(prefs);

        CoreLogger errorLogger = null;

        // Create special logger just for errors
        if (!excludeErrorLog)
        {
          // Copying keeps the main logger's prefs unchanged while the error logger gets its own
          // level and name.
          LoggerPrefs eprefs = prefs.Copy();
          // SetAllLogLevels never changes this level, because it skips names containing
          // ERROR_SUFFIX.
          eprefs.LoggingLevel = LogLevel.Warn;
          eprefs.LoggerName += ERROR_SUFFIX;

          errorLogger = new CoreLogger(eprefs);
          // The error logger's name carries ERROR_SUFFIX, so it writes its own file
          // (name_Errors.csv); WriteToLog hands each item to both loggers, and each takes it only
          // if its own level settings accept it (the error logger's minimum level is Warn).
          logger.ErrorFilename = errorLogger.Filename;

          // subloggers can be stopped or started or flush cached items when parent logger calls these methods
          logger.SubLogger.Add(errorLogger);
        }

        // The error logger gets the main logger's ID, so it is registered under that ID.
        logger.ID = id;
        if (errorLogger != null) errorLogger.ID = id;

        // Registered but not started: IsActive stays false until Start runs, so items written
        // before then are dropped.
        RegisterLogger(logger);
        if (! excludeErrorLog)
        {
          RegisterLogger(errorLogger);
        }
      }
      finally
      {
        _mutex.ReleaseMutex();
      }

      return logger;
    }

    /// <summary>
    /// The ID used by the static convenience overloads. It is a public field, so changing it
    /// redirects them.
    /// </summary>
    public static int DefaultLogger = -1;

    /// <summary>
    /// Does nothing when an entry for DefaultLogger already exists, so repeat calls keep the first
    /// logger and its prefs. Unlike CreateLogger, it does not take _mutex and always creates the
    /// error logger.
    /// </summary>
    public static void CreateAndStartDefaultLogger(LoggerPrefs prefs, bool fireLogsAsEvents = false)
    {
      if (_activeLoggers == null)
      {
        _activeLoggers = new Dictionary<int, List<CoreLogger>>();
      }

      if (!_activeLoggers.ContainsKey(DefaultLogger))
      {
        CoreLogger logger = new CoreLogger(prefs);
        // Set on both loggers, because each decides for itself whether to fire events or write its
        // file.
        logger.FireLogsAsEvents = fireLogsAsEvents;
        CoreLogger errorLogger = null;

        // Create special logger just for errors
        LoggerPrefs eprefs = prefs.Copy();
        eprefs.LoggingLevel = LogLevel.Warn;
        eprefs.LoggerName += ERROR_SUFFIX;

        errorLogger = new CoreLogger(eprefs);
        errorLogger.FireLogsAsEvents = fireLogsAsEvents;
        logger.ErrorFilename = errorLogger.Filename;

        // subloggers can be stopped or started or flush cached items when parent logger calls these methods
        logger.SubLogger.Add(errorLogger);

        // Both loggers get ID -1, and Start(-1) starts the loggers listed under -1.
        logger.ID = DefaultLogger;
        errorLogger.ID = DefaultLogger;
        RegisterLogger(logger);
        RegisterLogger(errorLogger);

        //Only start the logger if the singleton has not been started
        logger.Start(DefaultLogger);
       
      }

    }

    /// <summary>
    /// Locks on the dictionary, like the other members that read or change it.
    /// </summary>
    public static void RegisterLogger(CoreLogger logger)
    {
      lock (_activeLoggers)
      {
      int id = logger.ID;
      // The list is created on first use of an ID, and registering the same logger twice leaves
      // one entry.
      if (!_activeLoggers.ContainsKey(id))
      {
        _activeLoggers.Add(id,new List<CoreLogger>());

      }

      if (!_activeLoggers[id].Contains(logger))
      {
        _activeLoggers[id].Add(logger);
      }
      }

    }

    /// <summary>
    /// Unregisters the sub-loggers first, then this logger. The key stays even if its list becomes
    /// empty, so later ContainsKey checks on that ID still pass.
    /// </summary>
    public void UnregisterLogger()
    {
      foreach (CoreLogger logger in SubLogger)
      {
        logger.UnregisterLogger();
      }
      if (_activeLoggers.ContainsKey(this.ID))
      {
        if (_activeLoggers[this.ID].Contains(this))
        {
          _activeLoggers[this.ID].Remove(this);
        }
      }
    }

    /// <summary>
    /// Returns the first logger under key whose name contains ERROR_SUFFIX, or null when the key is
    /// missing or nothing matches. It doesn't use this instance's state.
    /// </summary>
    public CoreLogger GetErrorLogger(int key)
    {
      CoreLogger logger = null;

      lock (_activeLoggers)
      {
        if (_activeLoggers.ContainsKey(key))
        {
        foreach (CoreLogger log in _activeLoggers[key])
        {
          if (log.Name.Contains(ERROR_SUFFIX))
          {
            logger = log;
            break;
          }
        }
        }
      }

      return logger;
    }

    /// <summary>
    /// Sets the log level for all loggers
    /// </summary>
    /// <param name="level"></param>
    public static void SetAllLogLevels(LogLevel level)
    {
      lock (_activeLoggers)
      {
        UserSetLogLevel = level;
        // For each ID, only the first logger in the list not named as an error logger gets the new
        // level, and then the break moves on to the next ID. The level only matters in
        // DownToMinimumGivenLevel mode; other loggers filter by Prefs.LoggingLevels.
        foreach (List<CoreLogger> loggers in _activeLoggers.Values)
        {
          foreach (CoreLogger logger in loggers)
          {
            if (!logger.Name.Contains(ERROR_SUFFIX))
            {
              logger.MinLogLevel = level;
              break;
            }
          }
        }
      }
    }

    public LogLevel MinLogLevel { get; set; }

    /// <summary>
    /// Static and written only here, by SetAllLogLevels and by each constructor.
    /// </summary>
    public static LogLevel UserSetLogLevel { get; set; }

    /// <summary>
    /// Creates the queue once and keeps it, so queued items are kept. The thread is recreated
    /// when none exists or its loop has ended.
    /// </summary>
    private void StartFireLogsThread()
    {
      Console.WriteLine("Starting log thread");
      if (_logQueue == null)
        _logQueue = new ConcurrentQueue<LogItem>();
      _fireLogsThreadIsStopped = false;
      // A thread whose loop has ended after a Stop is replaced. A thread still running is reused,
      // and its loop carries on because the flag was cleared above.
      if (_fireLogsThread == null || !_fireLogsThread.IsAlive)
      {
        // The delegate is bound to this instance, so events sent from the thread carry this logger
        // as sender. IsBackground is not set, so the thread is a foreground thread until a Stop
        // ends its loop.
        _fireLogsThread = new Thread(new ThreadStart(SendLogs));
        _fireLogsThread.Start();
      }
    }

    /// <summary>
    /// checks the queue and fires a notification if there is an item as a background task
    /// </summary>
    private void SendLogs()
    {
      // Each pass takes at most one item and fires it in its own one-item LogEventArgs. Items
      // still queued when a Stop sets the flag wait for the next start. A handler exception is
      // printed and the loop goes on.
      while (!_fireLogsThreadIsStopped)
      {
        try
        {
          LogItem li;
          if (_logQueue.TryDequeue(out li))
          {
            List<LogItem> items = new List<LogItem>() { li };
            FireLogEvent(new LogEventArgs(items));
          }
        }
        catch (Exception e)
        {
          Console.WriteLine("CoreLogger Exception: " + e.Message);
          if (e.InnerException != null)
          {
            Console.WriteLine("Inner Exception: " + e.InnerException.Message);
          }
        }
      }
    }

    /// <summary>
    /// Starts every logger registered under id, and each also starts its sub-loggers. An error
    /// logger in the same list therefore runs Start twice; the second run only marks it active
    /// again and resets _logSize. An unknown id does nothing, and this instance's own ID is not
    /// used.
    /// </summary>
    public void Start(int id)
    {
      lock (_activeLoggers)
      {
        if (_activeLoggers.ContainsKey(id))
        {
          foreach (CoreLogger logger in _activeLoggers[id])
          {
            logger.Start();
          }
        }
      }
    }

    public void Start()
    {
      lock (_activeLoggers)
      {
        // An unregistered logger stays inactive, yet its sub-loggers are still started below.
        if (_activeLoggers.ContainsKey(this.ID))
        {
          string title = LogItem.Titles();
          try
          {
            IsActive = true;
            _logSize = 0;
            if (!_titleWritten)
            {
              if (!FireLogsAsEvents)
              {
                // WriteAllText replaces any existing content, so the file starts over with only
                // the title row. This happens once per _titleWritten reset.
                File.WriteAllText(Filename, title + Environment.NewLine);
                _logSize = title.Length;
              }
              _titleWritten = true;
            }
          }
          catch (Exception)
          {
            // just cache items that fail on a retry
            try
            {
              // If the file can't be written, _titleWritten stays false so the next Start tries
              // again, and the title is cached so the next flush writes it ahead of later items.
              Items.Add(title);
              MustFlushCachedItems = true;
            }
            catch
            {
            }
          }
        }
      }

      // Runs outside the lock, and each sub-logger makes the same registration check against its
      // own ID.
      foreach (CoreLogger logger in SubLogger)
      {
        logger.Start();
      }
    }

    public void Stop(int id)
    {
      // The flag is static, so stopping any ID ends event delivery for every logger until the next
      // queued write restarts the thread.
      _fireLogsThreadIsStopped = true;
      lock (_activeLoggers)
      {
        if (_activeLoggers.ContainsKey(id))
        {
          try
          {
            foreach (CoreLogger logger in _activeLoggers[id])
            {
              Stop(id, logger);
            }
            // Unregisters this instance and its sub-loggers, then drops the whole id entry. The
            // loggers in the list were only stopped above.
            UnregisterLogger();
            _activeLoggers.Remove(id);
          }
          catch
          {
          }
        }
      }
    }

    public void Stop(int id, CoreLogger logger)
    {
      _fireLogsThreadIsStopped = true;
      lock (_activeLoggers)
      {
        if (_activeLoggers.ContainsKey(id))
        {
          try
          {
            // An inactive logger is left alone here, but its cached items are still flushed below.
            if (logger.IsActive)
            {
              logger.IsActive = false;
              try
              {
                // if empty, remove the file
                string[] lines = File.ReadAllLines(logger.Filename);
                // Zero or one line means nothing was written beyond the title row, so a logger
                // that was started but never written to has its file deleted. A missing file, as
                // with an event-only logger, throws and is reported on the console.
                if (lines.Length <= 1)
                {
                  File.Delete(logger.Filename);
                  DeletedFileArgs args = new DeletedFileArgs(logger.Filename);
                  FireDeletedFile(args);
                }
              }
              catch (Exception e)
              {
                Console.WriteLine("Unhandled exception thrown by Stop: " + e.Message);
              }
            }
            // Flushing after the delete creates the file again through AppendAllText when items
            // were cached.
            if (logger.MustFlushCachedItems)
            {
              logger.FlushCachedItems();
            }
          }
          catch (Exception e)
          {
            Console.WriteLine("Unhandled exception thrown by Stop: " + e.Message);
          }

        }

      }
    }


    /// <summary>
    /// Stops the sub-loggers before itself. It does not unregister, so Start can activate the
    /// logger again.
    /// </summary>
    public void Stop()
    {
      foreach (CoreLogger logger in SubLogger)
      {
        logger.Stop();
      }

      Stop(this.ID, this);
    }

    /// <summary>
    /// Writes cached items to log. This is used when writing items to log fails, as the log might be 
    /// locked for a period of time. This function flushes the cachesd items to log.
    /// </summary>
    private void FlushCachedItems()
    {
      // Each cached string becomes one line. If AppendAllText throws, the flag and Items stay as
      // they were, so the same lines are tried again on the next flush, and the exception reaches
      // the caller.
      StringBuilder sb = new StringBuilder();
      lock (Items)
      {
        foreach (string item in Items)
        {
          sb.AppendLine(item.ToString());
        }
      }

      File.AppendAllText(Filename, sb.ToString());

      MustFlushCachedItems = false;
      Items.Clear();
    }


    /// <summary>
    /// Retrieves the log as a stream
    /// </summary>
    /// <returns></returns>
    public Stream GetLogAsStream()
    {
      // The caller owns the stream and must dispose it. File.OpenRead shares the file for reading
      // only, so appends fail while it is open and those items are cached.
      Stream file = File.OpenRead(Filename);
      return file;
    }

    /// <summary>
    /// Retrieves the log as a string
    /// </summary>
    /// <returns></returns>
    public string GetLog()
    {
      string log = File.ReadAllText(Filename);
      return log;
    }


    public void ArchiveLog()
    {
      // An empty file name does nothing; otherwise the log is copied into an Archive folder next
      // to it.
      if (!String.IsNullOrEmpty(Filename))
      {
        BackupFile(Filename, _archiveFolder);
      }
    }


    private void Add(LogItem item, ref bool notify, ref bool eventFired, ref bool consoleWritten)
    {
      // Called under the lock in WriteToLog. The ref flags are shared by all loggers for one item:
      // console output happens at most once, and only the first logger to reach the event branch
      // fires OnLogEvent. Later loggers with FireLogsAsEvents take the else branch and append to
      // their file instead.
      bool shouldAddToLog = false;

      if (Prefs.LogLevelType == LogLevelTypeEnum.DownToMinimumGivenLevel)
      {
        // The error logger, whose MinLogLevel is Warn, accepts a Warn item because the test is >=.
        if ((item.Level >= MinLogLevel))
        {
          shouldAddToLog = true;
        }
      }
      else
      {
        // The item's level must be in Prefs.LoggingLevels, and Off never passes even when listed.
        if (Prefs.LoggingLevels.Contains(item.Level) && item.Level != LogLevel.Off)
        {
          shouldAddToLog = true;
        }
      }

      if (shouldAddToLog)
      {
        try
        {
          // Cached lines go to the file first, so they stay ahead of the new item.
          if (MustFlushCachedItems)
            FlushCachedItems();

          if (WriteToConsole)
          {
            if (!consoleWritten)
            {
              Console.WriteLine(item.ToString());
              consoleWritten = true;
            }
          }
          
          if (FireLogsAsEvents && !eventFired)
          {
            List<LogItem> items = new List<LogItem>();
            items.Add(item);
            FireLogEvent(new LogEventArgs(items));
            eventFired = true;
          }
          else
          {
            File.AppendAllText(Filename, item + Environment.NewLine);
          }
          // Counted whether the item went to the file or out as an event.
          _logSize += item.ToString().Length;

          // With _maxLogSize 1000 and a 50-character title, five 200-character items bring
          // _logSize to 1050. The fifth item triggers ArchiveLog, which rotates the file, and
          // Start resets the count.
          if ((_maxLogSize > 0) && (_logSize > _maxLogSize))
          {
            ArchiveLog();
          }
        }
        catch (Exception)
        {
          // just cache items that fail on a retry
          try
          {
            // The text waits in Items until the next accepted item or Stop flushes it.
            Items.Add(item.ToString());
            MustFlushCachedItems = true;
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Adds non-blocking methods that does not result in IO wait. 
    /// </summary>
    /// <param name="item"></param>
    /// <param name="notify"></param>
    /// <param name="consoleWritten"></param>
    private void AddNonBlocking(LogItem item, ref bool notify, ref bool eventFired, ref bool consoleWritten)
    {
      // Uses the same filter as Add, but queues events for the background thread instead of firing
      // them here. It never updates _logSize, so items taken here never trigger rotation, and file
      // appends still run on the caller's thread.
      bool shouldAddToLog = false;

      if (Prefs.LogLevelType == LogLevelTypeEnum.DownToMinimumGivenLevel)
      {
        shouldAddToLog = (item.Level >= MinLogLevel);
      }
      else
      {
        shouldAddToLog = Prefs.LoggingLevels.Contains(item.Level) && item.Level != LogLevel.Off;
      }

      if (shouldAddToLog)
      {
        try
        {
          if (MustFlushCachedItems)
          {
            FlushCachedItems();
          }

          if (WriteToConsole)
          {
            if (!consoleWritten)
            {
              Console.WriteLine(item.ToString());
              consoleWritten = true;
            }
          }

          if (FireLogsAsEvents && !eventFired)
          {
            // A Stop sets the flag, so the first queued write after any Stop restarts the thread;
            // the first queued write ever creates the queue.
            if (_fireLogsThreadIsStopped || _logQueue == null)
            {
              StartFireLogsThread();
            }
            // The event thread is started above before the first item is queued.
            _logQueue?.Enqueue(item);
            eventFired = true;
          }
          else
          {
            File.AppendAllText(Filename, item + Environment.NewLine);
          }

        }
        catch
        {
          // just cache items that fail on a retry
          try
          {
            Items.Add(item.ToString());
            MustFlushCachedItems = true;
          }
          catch
          {
          }
        }
      }
    }



    /// <summary>
    /// Should be called if logging is not needed to perform proper cleanup of object.
    /// </summary>
    public static void Cleanup(CoreLogger logger)
    {
      // Removes the whole ID entry holding this logger, taking its main and error loggers out
      // together, without stopping them or touching files. The logger is found by reference, and
      // an unregistered logger is ignored.
      if (logger != null)
      {
        lock (_activeLoggers)
        {
          int key = 0;
          bool found = false;
          foreach (int id in _activeLoggers.Keys)
          {
            foreach (CoreLogger log in _activeLoggers[id])
            {
              if (log == logger)
              {
                key = id;
                found = true;
                break;
              }
            }
            if (found)
              break;
          }
          if (found)
          {
            _activeLoggers.Remove(key);
          }
        }
      }
    }



    protected void BackupFile(string file, string backupFolder)
    {
      try
      {
        if (File.Exists(file))
        {
          // Reads at most two lines, enough to tell a title-only file from one with entries; a
          // title-only file is not archived.
          int lineCount = 0;
          using (StreamReader sr = File.OpenText(file))
          {
            while (sr.ReadLine() != null)
            {
              lineCount++;
              if (lineCount > 1)
                break;
            }
          }
          if (lineCount > 1)
          {
            string backupDir = Path.GetDirectoryName(file) + Path.DirectorySeparatorChar + backupFolder;
            if (!Directory.Exists(backupDir))
            {
              Directory.CreateDirectory(backupDir);
            }
            // A log named run.csv is copied as Archive/run_ plus a 14-digit timestamp plus .csv.
            // Copy overwrites, so two backups within the same second replace each other.
            string backupFileName = string.Format("{0}{1}{2}_{3:yyyyMMddhhmmss}{4}", backupDir, Path.DirectorySeparatorChar, Path.GetFileNameWithoutExtension(file), DateTime.Now, Path.GetExtension(file));

            File.Copy(file, backupFileName, true);

            CleanOldArchivedLogs(backupDir);

            // Only the size path deletes the file and restarts it. A direct ArchiveLog call below
            // the limit leaves a copy and keeps writing to the same file.
            if ((_maxLogSize > 0) && (_logSize > _maxLogSize))
            {
              File.Delete(file);
              _titleWritten = false;
              Start();
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    private void CleanOldArchivedLogs(string backupDirectory)
    {
      // Keeps the newest _maxArchivedLogFiles files by last write time and deletes the rest: with
      // a limit of 3 and 5 files, indices 3 and 4, the two oldest, are removed. Every file in the
      // folder counts, so logs that share one Archive folder share the limit.
      if (_maxArchivedLogFiles == 0)
      {
        return;
      }
      else
      {
        var fileInfo = new DirectoryInfo(backupDirectory).GetFiles();
        FileInfo[] files = fileInfo.OrderByDescending(f => f.LastWriteTime).ToArray();
        for (int i = _maxArchivedLogFiles; i< files.Count(); i++)
        {
          File.Delete(files[i].FullName);
        }
      }

    }


    public static void WriteToLog(LogItem item, bool notify)
    {
      try
      {
        // The lock is held for the whole write, so all writers' file IO runs one at a time. An
        // unregistered ID, or loggers not active, drop the item silently.
        lock (_activeLoggers)
        {
          int id = item.ID;
          if (_activeLoggers.ContainsKey(id))
          {
            bool eventFired = false;
            bool consoleWritten = false;

            // Loggers that share a file name are reduced to the first one, so an item is written
            // at most once to each file. An error logger has its own file (its name carries
            // ERROR_SUFFIX), so it is not merged with its main logger.
            IEnumerable<CoreLogger> distinctLoggers =
              _activeLoggers[id]
                .GroupBy(x => x.Filename)
                .Select(g => g.First());

            foreach (var logger in distinctLoggers)
            {
              if (logger.IsActive)
              {
                logger.Add(item, ref notify, ref eventFired, ref consoleWritten);
              }
            }
          }
        }
      }
      catch
      {
        // we catch any logging failures to avoid a failed log message to cause an exception to the client
      }

    }

    public static void WriteToLogNonBlocking(LogItem item, bool notify)
    {
      try
      {
        lock (_activeLoggers)
        {
            // Shared across loggers so the item goes to the console at most once.
            bool output = false;
            bool eventFired = false;
            // Unlike WriteToLog, this does not merge loggers that share a file name, and failures
            // are printed to the console instead of being swallowed.
            if (!_activeLoggers.TryGetValue(item.ID, out var loggers))
              return;

            foreach (var logger in loggers.Where(x => x.IsActive))
            {
              logger.AddNonBlocking(item, ref notify, ref eventFired, ref output);
            }
        }
      }
      catch (Exception e)
      {
        Console.WriteLine("CoreLogger Exception: " + e.Message);
        if (e.InnerException != null)
        {
          Console.WriteLine("Inner Exception: " + e.InnerException.Message);
        }
      }
    }

    public static void WriteToLog(string name, int ID, LogLevel lvl, string eventID, string category, string subCategory, string deviceName, string message, bool notify)

    {
      try
      {
        // Null or empty text arguments become empty strings, and every item is stamped with the
        // static run session name and folder.
        LogItem item = new LogItem(name, lvl, ID, !string.IsNullOrEmpty(eventID) ? eventID : string.Empty, !string.IsNullOrEmpty(category) ? category : string.Empty,
          !string.IsNullOrEmpty(subCategory) ? subCategory : string.Empty, !string.IsNullOrEmpty(deviceName) ? deviceName : string.Empty,
          !string.IsNullOrEmpty(RunLogSessionName) ? RunLogSessionName : string.Empty, !string.IsNullOrEmpty(RunLogFolder) ? RunLogFolder : string.Empty,
          !string.IsNullOrEmpty(message) ? message : string.Empty);
        WriteToLog(item, notify);
      }
      catch
      {
        // we catch any logging failures to avoid a failed log message to cause an exception to the client
      }
    }

    public static void WriteToLogNonBlocking(string name, int ID, LogLevel lvl, string eventID, string category, string subCategory, string deviceName, string message, bool notify)

    {
      try
      {
        LogItem item = new LogItem(name, lvl, ID, !string.IsNullOrEmpty(eventID) ? eventID : string.Empty, !string.IsNullOrEmpty(category) ? category : string.Empty,
          !string.IsNullOrEmpty(subCategory) ? subCategory : string.Empty, !string.IsNullOrEmpty(deviceName) ? deviceName : string.Empty,
          !string.IsNullOrEmpty(RunLogSessionName) ? RunLogSessionName : string.Empty, !string.IsNullOrEmpty(RunLogFolder) ? RunLogFolder : string.Empty,
          !string.IsNullOrEmpty(message) ? message : string.Empty);
        WriteToLogNonBlocking(item, notify);
      }
      catch
      {
        // we catch any logging failures to avoid a failed log message to cause an exception to the client
      }
    }

    /// <summary>
    /// Tags the item with this logger's name and ID, so it reaches every logger registered under
    /// that ID, not only this one.
    /// </summary>
    protected void WriteToLog(LogLevel lvl, string eventID, string category, string subCategory, string deviceName, string message, bool notify)
    {
      WriteToLog(this.Name, this.ID, lvl, eventID, category, subCategory, deviceName, message, notify);
    }

    public static void WriteToLog(LogLevel level, EventIDs eventID, string message)
    {
      // Uses DefaultLogger as the ID, so nothing is written until CreateAndStartDefaultLogger has
      // registered and started loggers under it. The enum member's name becomes the event ID text.
      WriteToLog(String.Empty, CoreLogger.DefaultLogger, level, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public static void WriteToLog(string name, LogLevel lvl, string eventID, string category, string subCategory, string deviceName, string message, bool notify = false)
    {

      WriteToLog(name, CoreLogger.DefaultLogger, lvl, eventID, category, subCategory, deviceName, message, notify);
    }

    protected void WriteToLogNonBlocking(LogLevel lvl, string eventID, string category, string subCategory, string deviceName, string message, bool notify)
    {
      WriteToLogNonBlocking(this.Name, this.ID, lvl, eventID, category, subCategory, deviceName, message, notify);
    }

    public static void WriteToLogNonBlocking(LogLevel lvl, EventIDs eventID, string message)
    {
      WriteToLogNonBlocking(String.Empty, CoreLogger.DefaultLogger, lvl, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public static void WriteToLogNonBlocking(string name, LogLevel lvl, string eventID, string category, string subCategory, string deviceName, string message, bool notify)
    {

      WriteToLogNonBlocking(name, CoreLogger.DefaultLogger, lvl, eventID, category, subCategory, deviceName, message, notify);
    }

    /// <summary>
    /// These helpers only fix the level and fill unused fields with empty strings. Whether an item
    /// lands anywhere still depends on each logger's filter and IsActive.
    /// </summary>
    public void WriteMessage(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLog(LogLevel.Info, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteMessage(string eventID, string message)
    {

      this.WriteToLog(LogLevel.Info, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteMessageNonBlocking(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Info, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteMessageNonBlocking(string eventID, string message)
    {

      this.WriteToLogNonBlocking(LogLevel.Info, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteWarning(string eventID, string category, string subCategory, string deviceName, string message, bool notify)
    {
      this.WriteToLog(LogLevel.Warn, eventID, category, subCategory, deviceName, message, notify);
    }

    public void WriteWarning(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLog(LogLevel.Warn, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteWarning(string eventID, string message)
    {

      this.WriteToLog(LogLevel.Warn, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteWarningNonBlocking(string eventID, string category, string subCategory, string deviceName, string message, bool notify)
    {
      this.WriteToLogNonBlocking(LogLevel.Warn, eventID, category, subCategory, deviceName, message, notify);
    }

    public void WriteWarningNonBlocking(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Warn, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteWarningNonBlocking(string eventID, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Warn, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteError(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLog(LogLevel.Error, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteError(string eventID, string message)
    {
      this.WriteToLog(LogLevel.Error, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteError(EventIDs eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLog(LogLevel.Error, eventID.ToString(), category, subCategory, deviceName, message, false);
    }

    public void WriteError(EventIDs eventID, string message)
    {
      this.WriteToLog(LogLevel.Error, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteErrorNonBlocking(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Error, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteErrorNonBlocking(string eventID, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Error, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteErrorNonBlocking(EventIDs eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Error, eventID.ToString(), category, subCategory, deviceName, message, false);
    }

    public void WriteErrorNonBlocking(EventIDs eventID, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Error, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteDebug(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLog(LogLevel.Debug, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteDebug(string eventID, string message)
    {
      this.WriteToLog(LogLevel.Debug, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteDebugNonBlocking(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Debug, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteDebugNonBlocking(string eventID, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Debug, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteTrace(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLog(LogLevel.Trace, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteTrace(string eventID, string message)
    {
      this.WriteToLog(LogLevel.Trace, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteTrace(EventIDs eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLog(LogLevel.Trace, eventID.ToString(), category, subCategory, deviceName, message, false);
    }

    public void WriteTrace(EventIDs eventID, string message)
    {
      this.WriteToLog(LogLevel.Trace, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteTraceNonBlocking(string eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Trace, eventID, category, subCategory, deviceName, message, false);
    }

    public void WriteTraceNonBlocking(string eventID, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Trace, eventID, String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteTraceNonBlocking(EventIDs eventID, string category, string subCategory, string deviceName, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Trace, eventID.ToString(), category, subCategory, deviceName, message, false);
    }

    public void WriteTraceNonBlocking(EventIDs eventID, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Trace, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteCom(EventIDs eventID , string message)
    {
      this.WriteToLog(LogLevel.Com, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteCom(EventIDs eventID, string message, Int64 commandID)
    {
      // The command ID travels in the category field.
      this.WriteToLog(LogLevel.Com, eventID.ToString(), commandID.ToString(), String.Empty, String.Empty, message, false);
    }

    public void WriteComNonBlocking(EventIDs eventID, string message)
    {
      this.WriteToLogNonBlocking(LogLevel.Com, eventID.ToString(), String.Empty, String.Empty, String.Empty, message, false);
    }

    public void WriteComNonBlocking(EventIDs eventID, string message, Int64 commandID)
    {
      this.WriteToLogNonBlocking(LogLevel.Com, eventID.ToString(), commandID.ToString(), String.Empty, String.Empty, message, false);
    }

    /// <summary>
    /// A public static field, so it can be set without the property, and it applies to every
    /// logger.
    /// </summary>
    public static bool _writeToConsole = true;

    public static bool WriteToConsole
    { 
      get
      {
        return _writeToConsole;
      }
      set
      {
        _writeToConsole = value;
      }
    }

    /// <summary>
    /// The key in _activeLoggers. Changing it after registration doesn't move the logger, so Start
    /// and Stop would look under the new key.
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    /// Holds lines cached after failed writes. Add appends to it without locking, and
    /// FlushCachedItems locks on it while reading.
    /// </summary>
    public List<string> Items { get; set; }

    public string Name { get; set; }

    public LoggerPrefs Prefs { get; }

    /// <summary>
    /// Also the grouping key in WriteToLog, so two loggers with the same Filename under one ID get
    /// each item once.
    /// </summary>
    public string Filename { get; set; }

    /// <summary>
    /// Set to the error logger's file when one is created, and empty otherwise.
    /// </summary>
    public string ErrorFilename { get; set; }

    public bool IsActive { get; set; }

    public bool HasErrors { get; set; }

    /// <summary>
    /// Set whenever a line is cached, and checked before each accepted write and in Stop.
    /// </summary>
    internal bool MustFlushCachedItems { get; set; }

    /// <summary>
    /// Loggers started, stopped and unregistered along with this one; it holds the error logger
    /// when one is created.
    /// </summary>
    protected List<CoreLogger> SubLogger { get; set; }
  }

}
