/*
 * Exercises the CSV logger and the console tee against a fresh temporary directory per test.
 * Loggers are created with fixed or generated IDs, started, written to and stopped by ID, and
 * their files are read before Stop, since Stop deletes a file that holds only its header. Level
 * filtering, the separate error log, size-based archiving into an Archive folder and line parsing
 * are each checked through the files written. The ConsoleLogger tests confirm that console output
 * is copied to numbered text files, rolled by size, and that Console.Out is restored on dispose.
 */
using System;
using System.IO;
using Mirovex.Core.NLog;
using Xunit;

namespace Mirovex.Tests
{
    public class LoggingTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mvxlog" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Console output from loggers is switched off through a static flag, so the setting holds
        /// for every test in the process.
        /// </summary>
        public LoggingTests() { Directory.CreateDirectory(dir); CoreLogger.WriteToConsole = false; }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Points the prefs at the test directory, creates the logger with the given ID and starts
        /// it. These tests pass true where the error-log test passes false and gets an extra
        /// _Errors file.
        /// </summary>
        CoreLogger Start(int id, LoggerPrefs p)
        {
            p.LogDirectory = dir;
            var log = CoreLogger.CreateLogger(p, true, false, id);
            log.Start();
            return log;
        }

        [Fact]
        public void CoreLogger_WritesAtOrAboveLevel_NotBelow()
        {
            var log = Start(9101, new LoggerPrefs { LoggerName = "main", LoggingLevel = LogLevel.Info });
            log.WriteMessage("ev", "info-msg");
            log.WriteError(EventIDs.RunLogger, "error-msg");
            log.WriteDebug("ev", "debug-msg");
            // Info level keeps the Info and Error entries and drops Debug. Empty fields sit
            // between the event name and the quoted message.
            var text = File.ReadAllText(Path.Combine(dir, "main.csv"));
            log.Stop(9101);
            Assert.StartsWith(LogItem.Titles(), text);
            Assert.Contains("main,Info,ev,,,,,,\"info-msg\"", text);
            Assert.Contains(",Error,RunLogger,", text);
            Assert.DoesNotContain("debug-msg", text);
        }

        [Fact]
        public void CoreLogger_ErrorLoggerGetsItsOwnLoggersErrors_NewIdsSkipIdsInUse()
        {
            var log = CoreLogger.CreateLogger(new LoggerPrefs { LogDirectory = dir, LoggerName = "both", LoggingLevel = LogLevel.Info }, false, false, 9105);
            log.Start();
            log.WriteMessage("ev", "info-msg");
            log.WriteError(EventIDs.RunLogger, "error-msg");
            // With false as the second argument, an error log named after the logger plus _Errors
            // is written beside the main file, and it receives only the error.
            var text = File.ReadAllText(Path.Combine(dir, "both_Errors.csv"));
            log.Stop(9105);
            Assert.Contains("error-msg", text);
            Assert.DoesNotContain("info-msg", text);

            var a = CoreLogger.CreateLogger(new LoggerPrefs { LogDirectory = dir, LoggerName = "a" }, true, false);
            var b = CoreLogger.CreateLogger(new LoggerPrefs { LogDirectory = dir, LoggerName = "b" }, true, false);
            // a's ID is freed before c is created while b still runs, so c may reuse a freed ID
            // but never b's.
            a.Stop(a.ID);
            var c = CoreLogger.CreateLogger(new LoggerPrefs { LogDirectory = dir, LoggerName = "c" }, true, false);
            b.Stop(b.ID);
            c.Stop(c.ID);
            Assert.NotEqual(b.ID, c.ID);

            // The error logger keeps the size limit of its main logger.
            var sized = CoreLogger.CreateLogger(new LoggerPrefs { LogDirectory = dir, LoggerName = "sized", MaxLogSize = 120 }, false, false, 9106);
            sized.Start();
            sized.WriteError(EventIDs.RunLogger, "error-msg");
            bool archived = Directory.Exists(Path.Combine(dir, "Archive")) && Directory.GetFiles(Path.Combine(dir, "Archive"), "sized_Errors_*").Length == 1;
            sized.Stop(9106);
            Assert.True(archived);
        }

        [Fact]
        public void LogItem_ParserReadsTheLineThatToStringWrites()
        {
            // The message "a, b" holds a comma, so it is quoted in the line and must parse back as
            // one field. An empty message is written as "".
            var back = LogItem.Parser(new LogItem("main", LogLevel.Warn, 7, "ev", "cat", "sub", "dev", "sess", "fold", "a, b").ToString());
            Assert.Equal(new object[] { 7, "main", LogLevel.Warn, "dev", "a, b" }, new object[] { back.ID, back.LoggerName, back.Level, back.DeviceName, back.Message });
            Assert.EndsWith(",\"\"", new LogItem("main", LogLevel.Warn, 7, "ev", "cat", "sub", "dev", "sess", "fold", "").ToString());
        }

        [Fact]
        public void CoreLogger_AvailableLevels_WritesOnlyListedLevels()
        {
            // AvailableLevels writes only the levels added to the prefs, so Warn is dropped
            // because only Debug was added.
            var p = new LoggerPrefs { LoggerName = "lvls", LogLevelType = LogLevelTypeEnum.AvailableLevels };
            p.AddLoggingLevel(LogLevel.Debug);
            var log = Start(9102, p);
            log.WriteDebug("ev", "debug-msg");
            log.WriteWarning("ev", "warn-msg");
            var text = File.ReadAllText(Path.Combine(dir, "lvls.csv"));
            log.Stop(9102);
            Assert.Contains("debug-msg", text);
            Assert.DoesNotContain("warn-msg", text);
        }

        [Fact]
        public void StaticWriteToLog_ReachesDefaultLogger()
        {
            CoreLogger.CreateAndStartDefaultLogger(new LoggerPrefs { LogDirectory = dir, LoggerName = "def", LoggingLevel = LogLevel.Trace });
            CoreLogger.WriteToLog(LogLevel.Warn, EventIDs.SystemControl, "default-msg");
            var text = File.ReadAllText(Path.Combine(dir, "def.csv"));
            // Stop takes a logger ID, so a fresh instance can stop the default logger by passing
            // DefaultLogger.
            new CoreLogger().Stop(CoreLogger.DefaultLogger);
            Assert.Contains(",Warn,SystemControl,", text);
            Assert.Contains("\"default-msg\"", text);
        }

        [Fact]
        public void CoreLogger_OverMaxSize_ArchivesAndRestartsFile()
        {
            // At a 120-byte limit, the header plus the first entry trigger archiving. The file
            // moves to Archive and the live file restarts holding only the header.
            var log = Start(9103, new LoggerPrefs { LoggerName = "arch", LoggingLevel = LogLevel.Trace, MaxLogSize = 120 });
            log.WriteMessage("ev", "first");
            var live = File.ReadAllLines(Path.Combine(dir, "arch.csv"));
            var archived = Directory.GetFiles(Path.Combine(dir, "Archive"));
            log.Stop(9103);
            Assert.Equal(new[] { LogItem.Titles() }, live);
            var old = File.ReadAllText(Assert.Single(archived));
            Assert.StartsWith(LogItem.Titles(), old);
            Assert.Contains("\"first\"", old);
        }

        [Fact]
        public void CoreLogger_Stop_DeletesFileHoldingOnlyHeader()
        {
            var log = Start(9104, new LoggerPrefs { LoggerName = "empty", LoggingLevel = LogLevel.Error });
            string deleted = null;
            // Error level drops the Info message and leaves only the header. Stop then deletes the
            // file and raises OnDeletedFile with its full path.
            log.OnDeletedFile += (s, e) => deleted = e.FileName;
            log.WriteMessage("ev", "below level");
            log.Stop(9104);
            Assert.False(File.Exists(Path.Combine(dir, "empty.csv")));
            Assert.Equal(Path.Combine(dir, "empty.csv"), deleted);
        }

        [Fact]
        public void ConsoleLogger_CopiesConsoleToFile_AndRestoresConsole()
        {
            var before = Console.Out;
            // Tees Console.Out into con0.txt under the given base name. Flush pushes the line to
            // disk before Dispose puts the original writer back.
            var cl = new ConsoleLogger(Path.Combine(dir, "con"), 100000, 3);
            try { Console.WriteLine("console-line"); cl.Flush(); }
            finally { cl.Dispose(); }
            Assert.Same(before, Console.Out);
            Assert.Contains("console-line", File.ReadAllText(Path.Combine(dir, "con0.txt")));
        }

        [Fact]
        public void ConsoleLogger_FileCannotBeOpened_ConsoleStillWorks()
        {
            var before = Console.Out;
            // The missing folder means the file cannot be opened, yet console writes must still
            // work and disposal must still restore Console.Out.
            var cl = new ConsoleLogger(Path.Combine(dir, "missing", "con"), 100000, 3);
            try { Console.WriteLine("still-works"); cl.Flush(); }
            finally { cl.Dispose(); }
            Assert.Same(before, Console.Out);
        }

        [Fact]
        public void ConsoleLogger_RollsFiles_KeepingMaxFiles()
        {
            // With a limit of 10 and two files kept, writing 40 characters spreads over four files
            // and the two oldest are deleted. GetLogContents reads a named file back, here as a
            // single line of x characters.
            var cl = new ConsoleLogger(Path.Combine(dir, "roll"), 10, 2);
            try
            {
                cl.Write(new string('x', 40));   // 11 chars per file: roll0..roll3
                var names = cl.GetLogFileNames();
                Assert.False(File.Exists(Path.Combine(dir, "roll0.txt")));
                Assert.False(File.Exists(Path.Combine(dir, "roll1.txt")));
                Assert.Equal(new[] { "roll2.txt", "roll3.txt" }, names);
                var lines = cl.GetLogContents(new System.Collections.Generic.List<string> { "roll2.txt" });
                Assert.Matches("^x+$", Assert.Single(lines));
            }
            finally { cl.Dispose(); }
        }
    }
}
