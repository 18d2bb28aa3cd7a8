/*
 * Tees everything written to the process console into a rotating series of numbered text files
 * while still echoing it to the original console. The constructor opens the first file and then
 * installs the instance as Console.Out, so later Console writes funnel through Write(char) under a
 * lock on the instance. That lock also guards rollover, retention changes, listing, reading and
 * deleting. When a file passes the size limit, a new numbered file is opened and the file a
 * retention count back is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Mirovex.Core.NLog
{
    public class ConsoleLogger : TextWriter
    {
        private FileStream fileStream = null;
        private StreamWriter fileWriter = null;
        private TextWriter console = null;

        private string fileNameBase = null;
        /// <summary>
        /// Characters written to the current file; reset to 0 by OpenFile.
        /// </summary>
        private uint length = 0;
        /// <summary>
        /// Number of the next file to create, so the current file is index-1 once a file has been
        /// opened.
        /// </summary>
        private uint index = 0;
        private string currentFilePath = null;

        private uint maxFileLength = 0;
        private uint maxLogFiles = 0;
       

        public ConsoleLogger(string basePathName, uint maxLogLength, uint maxFiles)
        {
            maxFileLength = maxLogLength;
            maxLogFiles = maxFiles;

            fileNameBase = basePathName;
            length = 0;
            index = 0;
            // Captured before SetOut so output can still reach the real console after redirection.
            console = Console.Out;
            OpenFile();

            Console.SetOut(this);
        }

        /// <summary>
        /// Hides rather than overrides TextWriter.Dispose, so it runs only through a
        /// ConsoleLogger-typed reference. Console.Out is restored first so later Console writes
        /// stop reaching the closing writer.
        /// </summary>
        public new void Dispose()
        {
            Console.SetOut(console);

            if (fileWriter != null)
            {
                fileWriter.Flush();
                fileWriter.Close();
                fileWriter = null;
            }

            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }

            base.Dispose();
        }

        public override Encoding Encoding
        {
            // Falls back to the console encoding when file opening failed and the writer is null.
            get { return fileWriter != null ? fileWriter.Encoding : console.Encoding; }
        }

        public override void Flush()
        {
            lock (this)
            {
                if (fileWriter != null) fileWriter.Flush();
                console.Flush();
            }
        }

        /// <summary>
        /// Every other TextWriter write overload ends in this single-character override, so
        /// rollover is checked per character.
        /// </summary>
        public override void Write(char value)
        {
            lock (this)
            {
                // Post-increment compares the old count, so with a limit of 10 the check passes
                // while the old count is 0 through 10.
                if (length++ > maxFileLength)
                {
                    OpenNextFile();
                }

                if (fileWriter != null) fileWriter.Write(value);
                console.Write(value);
            }
        }

        private string GetFileName(uint index)
        {
            return String.Format("{0}{1}.txt", fileNameBase, index);
        }

        private void OpenFile()
        {
            try
            {
                length = 0;
                // Post-increment names the file with the old value, for example base0.txt, and
                // leaves index at 1.
                currentFilePath = GetFileName(index++);
                fileStream = File.Create(currentFilePath);
                fileWriter = new StreamWriter(fileStream);
                fileWriter.AutoFlush = true;
            }
            catch (Exception ex)
            {
                console.WriteLine("Cannot open file for writing");
                console.WriteLine(ex.Message);
                // On failure, Console.Out goes back to the original console and the null writer
                // makes later writes console-only.
                Console.SetOut(console);
                fileStream = null;
                fileWriter = null;
            }
        }

        private void OpenNextFile()
        {
            if (fileWriter != null)
            {
                fileWriter.Flush();
                fileWriter.Close();
            }
            OpenFile();

            // index-1 is the new file's number. With maxLogFiles 3 and new file 5, file 2 is
            // deleted. Early on, the uint subtraction wraps to a huge number naming a nonexistent
            // file, which File.Delete ignores.
            File.Delete(GetFileName(index-1 - maxLogFiles));
        }

        public void SetConsoleLogParms(uint maxFileLength, uint maxLogFiles)
        {
            lock (this)
            {
                // At least one file is always retained.
                if (maxLogFiles < 1) maxLogFiles = 1;
                if (maxLogFiles < this.maxLogFiles)
                {
                    // When shrinking from 5 to 2 with current file 9, this deletes files 4, 5 and
                    // 6.
                    for (uint i = this.maxLogFiles; i > maxLogFiles; i--)
                    {
                        File.Delete(GetFileName(index - 1 - i));
                    }
                }

                this.maxLogFiles = maxLogFiles;
                this.maxFileLength = maxFileLength;
            }

        }


        public uint GetMaxFileLength()
        {
            return maxFileLength;
        }

        public uint GetMaxLogFiles()
        {
            return maxLogFiles;
        }

        public List<string> GetLogFileNames()
        {
            List<string> fileNames = new List<string>();

            lock (this)
            {
                // Walks from index-1-maxLogFiles up to the current file. Using != instead of <
                // lets the range wrap past uint zero. For example, index 10 and max 3 gives files
                // 6 through 9.
                for (uint i = index-1 - maxLogFiles; i != index; ++i)
                {
                    string fileName = GetFileName(i);
                    if (File.Exists(fileName))
                    {
                        fileNames.Add(Path.GetFileName(fileName));
                    }
                }
            }

            return fileNames;
        }

        public List<string> GetLogContents(List<string> fileNames)
        {
            List<string> contents = new List<string>();

            string fileUploaded = "";
            lock (this)
            {
                foreach (var fileName in fileNames)
                {
                    // Names are bare file names, resolved against the directory of the base path.
                    string path = Path.Combine(Path.GetDirectoryName(fileNameBase), fileName);
                    if (File.Exists(path))
                    {
                        // The live file is rolled over first, so it is closed and no longer
                        // appended to while read.
                        if (path == currentFilePath)
                        {
                            OpenNextFile();
                        }
                        contents.AddRange(File.ReadAllLines(path).ToList());

                        if (!String.IsNullOrEmpty(fileUploaded))
                        {
                            fileUploaded += ", ";
                        }
                        fileUploaded += fileName;
                    }
                }
            }

            if (!String.IsNullOrEmpty(fileUploaded))
            {
                // Logged after the lock is released; this text itself passes through Write into
                // the new file.
                Console.WriteLine(String.Format("Uploaded console file {0}", fileUploaded));
            }
            return contents;
        }

        public void DeleteLogs(List<string> fileNames)
        {
            string fileDeleted = "";
            lock (this)
            {

                foreach (var fileName in fileNames)
                {
                    string path = Path.Combine(Path.GetDirectoryName(fileNameBase), fileName);
                    if (File.Exists(path))
                    {
                        // As in GetLogContents, the live file is closed by rolling over before it
                        // is deleted.
                        if (path == currentFilePath)
                        {
                            OpenNextFile();
                        }
                        File.Delete(path);

                        if (!String.IsNullOrEmpty(fileDeleted))
                        {
                            fileDeleted += ", ";
                        }
                        fileDeleted += fileName;

                    }
                }
            }
            if (!String.IsNullOrEmpty(fileDeleted))
            {
                Console.WriteLine(String.Format("Deleted console file {0}", fileDeleted));
            }
        }

    }
}
