/*
 * Packs files, folders and in-memory strings into zip archives with SharpZipLib, and reads entries
 * back as text, as XML-deserialized objects or as raw entry streams. Most file reads and writes go
 * through the nested SafeFileStream. It holds a named mutex in the Global namespace for each path
 * while the file is open, so cooperating processes take turns on the same archive. Updates work by
 * rebuilding the archive. UpdateMultipleFilesWithinZip lists the current entries and extracts each
 * kept entry as a string. It then rewrites the whole archive through CompressDataIntoFiles and
 * CreateZipStream. OpenZipFile, ExtractZipStreamForSpecificFile(object, ...) and CloseZipFile, all
 * typed as object, form a sequence that keeps one archive open across several reads.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    public class ZipTools
    {
        
        private string _currentUnzipFile;
        private string _currentZipFilename;

        /// <summary>
        /// Supplies the stream that ZipFile.Add reads the entry data from, so that stream has to
        /// stay open until CommitUpdate runs.
        /// </summary>
        private class CustomStaticDataSource : IStaticDataSource
        {
            private Stream _stream;

            public Stream GetSource()
            {
                return _stream;
            }

            public void SetStream(Stream inputStream)
            {
                _stream = inputStream;
                // Rewinds the stream so the whole content is read, even if the caller has just
                // written into it and left the position at the end.
                _stream.Position = 0;
            }
        }

        //End Class Definition ================
        internal class SafeFileStream : IDisposable
        {
            private Mutex fileMutex = null;
            private FileStream file = null;

            public SafeFileStream()
            {
                fileMutex = null;
                file = null;
            }

            public void Dispose()
            {
                this.Close();
            }
            /// <summary>
            /// Waits up to timeoutMsec (1000 ms by default) for the lock and throws a CoreException
            /// if it does not get it. If File.OpenRead then throws, the lock stays held until Close
            /// or Dispose.
            /// </summary>
            public FileStream OpenRead(string path, int timeoutMsec = 1000)
            {
                AccessFile(path, timeoutMsec);
                file = File.OpenRead(path);
                return file;
            }
            /// <summary>
            /// Takes the lock the same way as OpenRead. File.Create then truncates any existing
            /// file at the path.
            /// </summary>
            public FileStream Create(string path, int timeoutMsec = 1000)
            {
                AccessFile(path, timeoutMsec);
                file = File.Create(path);
                return file;
            }
            private void AccessFile(string path, int timeoutMsec = 1000)
            {
                // Drops any file and lock kept from an earlier call, so that reusing an instance
                // never holds two mutexes.
                this.Close();
                // A backslash in a kernel object name is read as a namespace separator, so each
                // one becomes '/'. For example, C:\data\a.zip gives the name Global\C:/data/a.zip.
                // The Global prefix makes the lock visible across user sessions.
                fileMutex = new Mutex(false, string.Format("Global\\{0}", path.Replace('\\', '/')));
                if (!fileMutex.WaitOne(timeoutMsec))
                {
                    fileMutex.Dispose();
                    fileMutex = null;
                    throw new CoreException(ErrorCode.NONE, SubsystemCode.GENERAL, string.Format("Timeput waiting to access file {0}", path), ErrorSeverity.Low);
                }
            }
            /// <summary>
            /// ReleaseMutex has to run on the thread that acquired the mutex, so an instance must
            /// be opened and closed on the same thread.
            /// </summary>
            public void Close()
            {
                if (file != null)
                {
                    file.Close();
                    file = null;
                }
                if (fileMutex != null)
                {
                    fileMutex.ReleaseMutex();
                    fileMutex = null;
                }
            }
        }

        public ZipTools()
        {
            this._currentUnzipFile = string.Empty;
            this._currentZipFilename = string.Empty;
        }
        /// <summary>
        /// Zips a folder, including its subfolders, into a new zip file
        /// </summary>
        public static void ZipFolder(string sourceFolder, string destinationZipPathAndName)
        {
            // File.Create replaces any existing archive. The stream works at compression level 3
            // and writes straight to the file, without the SafeFileStream lock.
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(destinationZipPathAndName));
            zipStream.SetLevel(3);  // 0-9
            RecursivelyZipFolder(sourceFolder, sourceFolder, zipStream);
            // Finish writes the central directory. Close then also closes the file, because a
            // ZipOutputStream owns its base stream by default.
            zipStream.Finish();
            zipStream.Close();
        }
        
        /// <summary>
        /// Walks depth first and recurses into subfolders before it adds the current folder's
        /// files, so files from deeper folders are written to the archive first.
        /// </summary>
        private static void RecursivelyZipFolder(string rootFolder, string currentFolder, ZipOutputStream zStream)
        {
            string[] subFolders = Directory.GetDirectories(currentFolder);
            foreach (string folder in subFolders)
                RecursivelyZipFolder(rootFolder, folder, zStream);

            // Calculate relative path 
            var offset = rootFolder.Length;
            // For the root folder itself this gives "/" (length 1), which marks files that get no
            // folder prefix. For a subfolder it gives the rest of its path after the root,
            // followed by '/'.
            string relativePath = currentFolder.Substring(offset) + "/";

            // Add folder
            if (relativePath.Length > 1) {
                ZipEntry dirEntry = new ZipEntry(relativePath); dirEntry.DateTime = DateTime.Now; }
            // Add files into current folder
            string[] fileNames = Directory.GetFiles(currentFolder);
            foreach (string file in fileNames)
                AddFileToZip(zStream, relativePath, file);
        }

        private static void AddFileToZip(ZipOutputStream zStream, string relativePath, string file)
        {
            byte[] buffer = new byte[4096];
            // Calculate the full relative path
            string fullRelativePath = (relativePath.Length > 1 ? relativePath : string.Empty) + Path.GetFileName(file);
            ZipEntry entry = new ZipEntry(fullRelativePath);
            // The entry is stamped with the time of zipping, not with the file's own write time as
            // CompressFiles does.
            entry.DateTime = DateTime.Now;
            zStream.PutNextEntry(entry);

            using (FileStream fs = File.OpenRead(file))
            {
                int sourceBytes;
                // The loop copies 4096-byte chunks. The last pass reads 0 bytes, writes nothing
                // and ends the loop.
                do
                {
                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                    zStream.Write(buffer, 0, sourceBytes);
                } while (sourceBytes > 0);
            }
        }

        public static void UnzipFolderToTargetFolder(string sourcePath, string targetPath)
        {
            // Extracts the archive at sourcePath into targetPath through FastZip, without taking
            // the SafeFileStream lock.
            FastZip fastZip = new FastZip();
            fastZip.ExtractZip(sourcePath, targetPath, null);
        }

        /// <summary>
        /// Entries are stored flat, under file names only, so inputs that share a name in different
        /// folders give two entries with that same name.
        /// </summary>
        public void ZipFiles(string outPathname, string password, string[] files)
        {
            using (SafeFileStream sfs = new SafeFileStream())
            {
                // The lock on the output path is held for the whole write and released only when
                // the using block ends, which is after the archive has been closed.
                FileStream fsOut = sfs.Create(outPathname);
                ZipOutputStream zipStream = new ZipOutputStream(fsOut);
                zipStream.SetLevel(3);  // 0-9
                zipStream.Password = password;
                CompressFiles(files, zipStream, false, 0);
                // Closing the zip stream also closes fsOut. The second close made by
                // SafeFileStream.Close is harmless, and it then releases the mutex.
                zipStream.IsStreamOwner = true;
                zipStream.Close();
            }
        }

        /// <summary>
        /// Compresses at level 9, unlike the level 3 used elsewhere. The caller owns the returned
        /// MemoryStream and must dispose of it.
        /// </summary>
        public static MemoryStream ZipFilesToStream(string password, string[] files)
        {
            MemoryStream memStream = new MemoryStream();
            ZipOutputStream zipStream = new ZipOutputStream(memStream);
            zipStream.SetLevel(9);  // 0-9
            zipStream.Password = password;
            CompressFiles(files, zipStream, false, 0);
            zipStream.IsStreamOwner = false; // Don't close the memory stream when zip stream closes!
            zipStream.Close();           
            // Rewinds the stream so the caller reads the archive from its first byte.
            memStream.Position = 0;
            return memStream;
        }

        /// <summary>
        /// Files under rootFolder keep their subfolder path in the archive, while externalFiles are
        /// stored under their file names only.
        /// </summary>
        public void ZipFiles(string outPathname, string password, string[] files, string[] externalFiles, string rootFolder)
        {
            using (SafeFileStream sfs = new SafeFileStream())
            {
                FileStream fsOut = sfs.Create(outPathname);
                ZipOutputStream zipStream = new ZipOutputStream(fsOut);
                zipStream.SetLevel(3);  // 0-9
                zipStream.Password = password;
                // Skips the root plus one separator. For example, root "C:\data" (7 characters)
                // gives offset 8, and "C:\data\sub\a.xml" then becomes the entry "sub\a.xml". A
                // root ending in '\' is not given an extra character.
                int subFolderOffset = rootFolder.Length + (rootFolder.EndsWith("\\") ? 0 : 1);
                CompressFiles(files, zipStream, true, subFolderOffset);
                CompressFiles(externalFiles, zipStream, false, subFolderOffset);
                zipStream.IsStreamOwner = true;
                zipStream.Close();
            }
        }

        /// <summary>
        /// Writes each file as one entry. preserveSubFolders chooses between a path cut at
        /// subFolderOffset and the bare file name.
        /// </summary>
        private static void CompressFiles(string[] files, ZipOutputStream zipStream, bool preserveSubFolders, int subFolderOffset)
        {
            foreach (var file in files)
            {
                // Null or empty paths are skipped, so gaps in the array produce no entries.
                if (string.IsNullOrEmpty(file)) continue;
                
                var fi = new FileInfo(file);

                string entryName;
                if (preserveSubFolders)
                {
                    // Every path must be longer than subFolderOffset, otherwise Substring throws
                    // an ArgumentOutOfRangeException.
                    entryName = file.Substring(subFolderOffset);
                }
                else
                {
                    entryName = Path.GetFileName(file);
                }
                    
                ZipEntry newEntry = new ZipEntry(entryName);
                newEntry.DateTime = fi.LastWriteTime;
                // The entry records the file's own time and length, taken before the copy starts.
                newEntry.Size = fi.Length;

                zipStream.PutNextEntry(newEntry);

                byte[] buffer = new byte[4096];

                // Each input file is locked separately with the default 1000 ms timeout. A timeout
                // throws out of the loop, and the caller's using block then releases the output
                // lock.
                using (SafeFileStream sfs = new SafeFileStream())
                {
                    using (FileStream fsInput = sfs.OpenRead(file))
                    {
                        StreamUtils.Copy(fsInput, zipStream, buffer);
                    }
                }
                // Completes this entry's compressed data so that the next PutNextEntry can start a
                // new entry.
                zipStream.CloseEntry();
            }
        }
        /// <summary>
        /// Compresses content into a file
        /// </summary>
        public static void CompressDataIntoFiles(Dictionary<string, string> filenameFileContent, string outPathname, string password)
        {
            // The output path stays locked until the archive is fully written and closed. The
            // return inside the using block still runs Dispose, which releases the mutex.
            using (SafeFileStream sfs = new SafeFileStream())
            {
                // File.Create truncates any existing archive, so the dictionary becomes the
                // complete new content of the file.
                FileStream fsOut = sfs.Create(outPathname);
                ZipOutputStream zipStream = CreateZipStream(filenameFileContent, fsOut, password);
                zipStream.IsStreamOwner = true; // allow closure of 'underlying' stream on zip                
                zipStream.Close();
                return;
            }
        }

        /// <summary>
        /// Prepare a stream with the zipped content of a object  - to be included in another stream (e.g. use UpdateFileInZip / newZipFile.Add )
        /// </summary>
        public static ZipOutputStream CreateZipStream(Dictionary<string, string> filenameFileContent, Stream outputStream, string password)
        {
            // The caller's stream receives the compressed entries. The returned ZipOutputStream is
            // left open, so the caller must set IsStreamOwner and call Close to write the central
            // directory.
            ZipOutputStream zipStream = new ZipOutputStream(outputStream);
            zipStream.SetLevel(3);  // 0-9
            zipStream.Password = password;            
            foreach (var filename in filenameFileContent.Keys)
            {
                var cleanFilename = filename.Substring(0);
                // Backslashes become '/' and any drive or leading slash is dropped. For example,
                // "cfg\a.xml" becomes "cfg/a.xml", which the readers below turn back into
                // "cfg\a.xml" on Windows.
                cleanFilename = ZipEntry.CleanName(cleanFilename);
                ZipEntry newEntry = new ZipEntry(cleanFilename);
                newEntry.DateTime = DateTime.Now;

                var content = filenameFileContent[filename];
                MemoryStream memoryStream = new MemoryStream();
                // StreamWriter encodes the text as UTF-8 without a byte order mark.
                StreamWriter streamWriter = new StreamWriter(memoryStream);
                streamWriter.Write(content);
                // Flush pushes the buffered characters into memoryStream. Without it, Length could
                // be 0 and the entry would be written empty.
                streamWriter.Flush();
                memoryStream.Position = 0;
                

                // The length is read after the flush, so the entry header records the real byte
                // count.
                newEntry.Size = memoryStream.Length;

                zipStream.PutNextEntry(newEntry);

                StreamUtils.Copy(memoryStream, zipStream, new byte[4096]);
                zipStream.CloseEntry();                
            }            
            return zipStream;
        }

        /// <summary>
        /// Prepare a stream with the zipped content of a object  - to be included in another stream (e.g. use UpdateFileInZip / newZipFile.Add )
        /// </summary>
        public static MemoryStream CreateZipStream(Dictionary<string, string> filenameFileContent, string password)
        {            
            // The returned stream is left positioned at the end of the archive, so the caller has
            // to set Position to 0 before reading it.
            MemoryStream outputStream = new MemoryStream();
            ZipOutputStream zipStream = CreateZipStream(filenameFileContent, outputStream, password);
            zipStream.IsStreamOwner = false; // keep the 'underlying' stream open when the zip closes
            zipStream.Close();
            return outputStream;
        }
       
        /// <summary>
        /// Updates a file in an existing zip file. 
        /// </summary>
        /// <param name="zipFileName">The current zip file name</param>   
        /// <param name="filename">The filename to update</param>
        /// <param name="fileContent">The string content to update</param>
        /// <param name="password">Password to update (make sure its the correct password)</param>
        public static void UpdateFileInZip(string zipFileName, string password, string filename, string fileContent)
        {
            // A missing archive is created with this single entry.
            if (!File.Exists(zipFileName))
            {
               
                Dictionary<string, string> filenameFileContent = new Dictionary<string, string>();
                filenameFileContent.Add(filename, fileContent);
                CompressDataIntoFiles(filenameFileContent, zipFileName, password);
            }
            else
            {
                // This method opens the archive directly, without the SafeFileStream lock the
                // other writers use.
                using (ZipFile zipFile = new ZipFile(zipFileName))
                {
                    try
                    {
                        // Changes are only collected between BeginUpdate and CommitUpdate.
                        // CommitUpdate then writes them into the archive.
                        zipFile.BeginUpdate();
                        // The password is set after BeginUpdate, so it applies to the entry added
                        // in this update.
                        zipFile.Password = password;

                        var cleanFilename = filename.Substring(0);
                        // The name is cleaned the same way CreateZipStream cleans it, so an entry
                        // written by either method ends up with the same stored name.
                        cleanFilename = ZipEntry.CleanName(cleanFilename);
                        // The content is stored as UTF-8 bytes without a byte order mark, the same
                        // form CreateZipStream produces.
                        MemoryStream memoryStream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(fileContent));

                        CustomStaticDataSource dataSource = new CustomStaticDataSource();
                        dataSource.SetStream(memoryStream);
                        zipFile.Add(dataSource, cleanFilename);
                        zipFile.CommitUpdate();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        zipFile.Close();
                    }
                }
            }
        } // end UpdateFileInZip

        public static bool TestArchive(string zipFileName, bool testData)
        {
            using (ZipFile zipFile = new ZipFile(zipFileName))
            {
                // Exceptions from opening the archive, such as a missing file or an invalid
                // format, reach the caller. When testData is true, the entry data is checked as
                // well as the headers.
                return zipFile.TestArchive(testData);
            }
        }

        /// <summary>
        /// Any exception, including a missing file, is reported as false, so false does not tell a
        /// damaged archive from one that could not be opened.
        /// </summary>
        public static bool TestArchiveNoThrow(string zipFileName, bool testData)
        {
            try
            {
                return TestArchive(zipFileName, testData);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Updates multiple files in an existing zip file.  Existing files not in the new content are kept (unless ignoreExistingFiles=true)
        /// </summary>
        /// <param name="zipFileName">The current zip file name</param>   
        /// <param name="password">Password to update (make sure its the correct password)</param>
        /// <param name="namesContent">The filenames and string content to update</param>
        /// <param name="ignoreExistingFiles">Drop all existing files of the zip</param>
        /// <param name="clearDirectoriesBeforeUpdate">Directories whose existing files are dropped</param>
        public void UpdateMultipleFilesWithinZip(string zipFileName, string password, Dictionary<string, string> namesContent, bool ignoreExistingFiles = false, List<string> clearDirectoriesBeforeUpdate = null)
        {
            // The new dictionary collects the caller's content first and then any kept entries,
            // and it is finally written as the complete archive.
            Dictionary<string, string> newContent = new Dictionary<string, string>();
            List<string> filenames = null;
            // When existing files are ignored, filenames stays null, so only namesContent is
            // written and every previous entry is lost.
            if (!ignoreExistingFiles)
            {
                // Start with all existing content (not previously defined)
                filenames = GetListOfFilesInZip(zipFileName, password, false);
                // An empty list from an existing archive may come from a failed read; the list is
                // read again here, and an archive that cannot be read throws before it is overwritten.
                if (filenames.Count == 0 && File.Exists(zipFileName))
                {
                    using (SafeFileStream checkSfs = new SafeFileStream())
                    using (ZipFile checkZip = new ZipFile(checkSfs.OpenRead(zipFileName)))
                    {
                        foreach (ZipEntry zipEntry in checkZip)
                        {
                            if (zipEntry.IsFile)
                                filenames.Add(zipEntry.Name.Replace('/', Path.DirectorySeparatorChar));
                        }
                    }
                }

                // Remove any directories that we want to clear before writing new files
                if (clearDirectoriesBeforeUpdate != null && clearDirectoriesBeforeUpdate.Count > 0)
                {
                    foreach (var dir in clearDirectoriesBeforeUpdate)
                    {
                        // This is a plain string prefix match on names that use the platform
                        // separator. For example, "cfg" drops both "cfg\a.xml" and "cfg2\b.xml",
                        // while "cfg\" drops only the first.
                        filenames = filenames.FindAll(x => !x.StartsWith(dir));
                    }                        
                }          
            }

            // Then add in new content
            foreach (var name in namesContent.Keys)
            {
                // Keys from namesContent replace existing entries that have the same name, because
                // those names are skipped in the loop below.
                newContent.Add(name, namesContent[name]);
            }

            // Extract any pre-existing files that we wish to keep (i.e. ignore any conflicting files in the input that we may have already loaded)
            if (filenames != null) {
                foreach (var filename in filenames)
                {
                    // The comparison is exact and case-sensitive, so a key only overrides an
                    // existing entry when it uses the same separators and case.
                    if (!namesContent.ContainsKey(filename))
                    {
                        // Each kept entry reopens and rescans the archive, so the cost grows with
                        // the number of kept entries multiplied by the number of entries in the
                        // archive.
                        string fileContent = ExtractSpecificFile(zipFileName, password, filename);
                        // The following should never fail, unless...there was another process updating the file
                        newContent.Add(filename, fileContent);
                    }
                }
            }          

            // The archive is rewritten in full from the merged dictionary, under the
            // SafeFileStream lock on the same path.
            CompressDataIntoFiles(newContent, zipFileName, password);
            
        } // end UpdateMultipleFilesWithinZip()
       
        /// <summary>
        /// Returns an empty list for a missing file, a lock timeout, a wrong password or an
        /// unreadable archive, because the catch below swallows every error. Directory entries are
        /// left out.
        /// </summary>
        public static List<string> GetListOfFilesInZip(string archiveFilenameIn, string password, bool stripPath)
        {
            List<string> filenames = new List<string>();
            ZipFile zipFile = null;

            using (SafeFileStream sfs = new SafeFileStream())
            {
                FileStream fs = null;
                try
                {
                    if (File.Exists(archiveFilenameIn))
                    {
                        fs = sfs.OpenRead(archiveFilenameIn);
                        zipFile = new ZipFile(fs);
                        if (!String.IsNullOrEmpty(password)) zipFile.Password = password;
                        foreach (ZipEntry zipEntry in zipFile)
                        {
                            if (!zipEntry.IsFile)
                            {
                                continue;           // Ignore directories
                            }

                            string entryFileName = String.Empty;

                            if (stripPath)
                            {
                                // With stripPath, "cfg/a.xml" becomes "a.xml". Without it, it
                                // becomes "cfg\a.xml" on Windows, which is the form that
                                // ExtractSpecificFile compares against.
                                entryFileName = Path.GetFileName(zipEntry.Name);
                            } 
                            else
                            {
                                entryFileName = zipEntry.Name.Replace('/', Path.DirectorySeparatorChar);
                            }
                            
                            filenames.Add(entryFileName);                            
                        }
                        
                    }
                }
                catch 
                {
                    // Do nothing...no need to log that we failed to get the file list
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    if (zipFile != null)
                    {
                        zipFile.Close();
                    }
                }
            }
            return filenames;
        }


        /// <summary>
        /// Fetch the content of a named file from a zip file.
        /// </summary>
        public static string ExtractSpecificFile(string archiveFilenameIn, string password, string specificFile)
        {
            string content = String.Empty;
            using (SafeFileStream sfs = new SafeFileStream())
            {
                FileStream fs = null;
                try
                {
                    fs = sfs.OpenRead(archiveFilenameIn);
                    // The inner overload closes fs by default, and the later fs.Close in the
                    // finally block is harmless.
                    content = ExtractSpecificFile(fs, password, specificFile);
                }
                catch (Exception ex)
                {
                    throw new CoreException(ErrorCode.DATA_BASE_READ_ZIP, SubsystemCode.CONFIG_SYSTEM, "Failed to extract zip file '" + specificFile + "' from '" + archiveFilenameIn + "': " + ex.Message, ErrorSeverity.Low);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            return content;                       
        } // End ExtractSpecificFile()

        /// <summary>
        /// Fetch the content of a named file from a zip file.
        /// </summary>
        public static string ExtractSpecificFile(Stream fs, string password, string specificFile, bool closeStream = true)
        {
            string content = String.Empty;

            ZipFile zipFile = null;
            try
            {
                zipFile = new ZipFile(fs);
                if (!String.IsNullOrEmpty(password)) zipFile.Password = password;
                foreach (ZipEntry zipEntry in zipFile)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    String entryFileName = zipEntry.Name.Replace('/', Path.DirectorySeparatorChar);
                    // Check zip file contents
                    if (entryFileName != specificFile)
                    {
                        continue;
                    }
                    // Found it!
                    Stream zipStream = zipFile.GetInputStream(zipEntry);
                    // StreamReader decodes using a byte order mark if one is present and UTF-8
                    // otherwise, which matches the bytes that CreateZipStream and UpdateFileInZip
                    // write.
                    StreamReader streamReader = new StreamReader(zipStream);
                    content = streamReader.ReadToEnd();
                    break;
                }                
            }
            catch (Exception ex)
            {
                throw new CoreException(ErrorCode.DATA_BASE_READ_ZIP, SubsystemCode.CONFIG_SYSTEM, ex.Message, ErrorSeverity.Low);
            }
            finally
            {
                if (zipFile != null)
                {
                    // When closeStream is false, the caller's stream stays open after the ZipFile
                    // is closed, so the caller can go on using it.
                    zipFile.IsStreamOwner = closeStream;
                    zipFile.Close();
                }
            }
            return content;
        } // End ExtractSpecificFile()

        /// <summary>
        /// Fetch the content of a named file from a zip file - and extract an object contained therein (must work with the XML serializer)
        /// </summary>
        public static object ExtractObject(string archiveFilenameIn, string password, string specificFile, Type objectType)
        {
            object thisObject = null;

            ZipFile zipFile = null;

            using (SafeFileStream sfs = new SafeFileStream())
            {
                FileStream fs = null;
                try
                {
                    fs = sfs.OpenRead(archiveFilenameIn);
                    zipFile = new ZipFile(fs);
                    if (zipFile != null)
                    {
                        if (!String.IsNullOrEmpty(password)) zipFile.Password = password;
                        foreach (ZipEntry zipEntry in zipFile)
                        {
                            if (!zipEntry.IsFile)
                            {
                                continue;           // Ignore directories
                            }
                            String entryFileName = zipEntry.Name.Replace('/', Path.DirectorySeparatorChar);

                            // Check zip file contents
                            if (entryFileName != specificFile)
                            {
                                continue;
                            }
                            // Found it!
                            Stream zipStream = zipFile.GetInputStream(zipEntry);
                            if (zipStream != null)
                            {
                                XmlSerializer xmlSerializer = new XmlSerializer(objectType);
                                using (TextReader tr = new StreamReader(zipStream))
                                {
                                    thisObject = xmlSerializer.Deserialize(tr);
                                    tr.Close();
                                }
                            }                            
                            // All done!
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a CoreException from a lock timeout, is rewrapped as
                    // a plain Exception that carries only the message text.
                    throw new Exception("Error extracting object " + specificFile + ": " + ex.Message);
                }
                finally
                {
                    if (zipFile != null)
                    {
                        // Closing the ZipFile also closes fs. The fs.Close call that follows is
                        // harmless.
                        zipFile.IsStreamOwner = true;
                        zipFile.Close();
                    }
                    if (fs != null)
                    {                        
                        fs.Close();
                    }
                }
            }
            return thisObject;
        } // End ExtractObject

        /// <summary>
        /// Fetch the content of a named file from a zip file - and extract a zip stream
        /// The result would go into an XML document or at least some deserializable thing...
        /// </summary>
        public static Stream ExtractZipStreamForSpecificFile(Stream inputZipStream, bool streamIsZipped, string password, string specificFile)
        {
            Stream zipStream = null;

            object zipFile = OpenZipFile(inputZipStream, streamIsZipped, password);
            try
            {   
                if (!String.IsNullOrEmpty(password)) ((ZipFile)zipFile).Password = password;
                zipStream = ExtractZipStreamForSpecificFile(zipFile, specificFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (zipFile != null)
                {
                    ((ZipFile)zipFile).IsStreamOwner = false;
                    ((ZipFile)zipFile).Close();
                }                
            }
            return zipStream;
        } // End ExtractZipStreamForSpecificFile
                
        public static object OpenZipFile(Stream inputZipStream, bool streamIsZipped, string password)
        {
            // When the flag is set, the whole input is copied into a MemoryStream and the caller's
            // stream is closed, so the caller cannot reuse it.
            if (streamIsZipped)
            {
                byte[] buffer = new byte[4096];
                Stream unzippedInput = new MemoryStream();
                StreamUtils.Copy(inputZipStream, unzippedInput, buffer);
                inputZipStream.Close();
                inputZipStream = unzippedInput;
            }
            // ZipFile needs a seekable stream, so when the flag is false the caller's stream must
            // support seeking.
            var zipFile = new ZipFile(inputZipStream);
            if (!String.IsNullOrEmpty(password)) zipFile.Password = password;
            // The ZipFile is returned as object. It has to go through
            // ExtractZipStreamForSpecificFile(object, ...) and finally CloseZipFile.
            return zipFile;
        } // end OpenZipFile

        public static void CloseZipFile(object zipFile)
        {
            if (zipFile != null)
            {
                var zipF = zipFile as ZipFile;
                // The underlying stream is left open, so the caller still owns it and must close
                // it.
                zipF.IsStreamOwner = false;
                zipF.Close();                
            }
        }

        /// <summary>
        /// Fetch the content of a named file from a zip file - and extract a zip stream, keeping the zip file alive for further extraction.
        /// </summary>
        public static Stream ExtractZipStreamForSpecificFile(object zipFile, string specificFile)
        {
            Stream zipStream = null;            

            try
            {              
                var zFile = zipFile as ZipFile;
                foreach (ZipEntry zipEntry in zFile)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    String entryFileName = zipEntry.Name.Replace('/', Path.DirectorySeparatorChar);

                    // Check zip file contents
                    if (entryFileName != specificFile)
                    {
                        continue;
                    }
                    // Found it!
                    zipStream = zFile.GetInputStream(zipEntry);                                                            
                    break;
                }                
            }
            catch (Exception ex)
            {
                throw new CoreException(ErrorCode.DATA_BASE_READ_ZIP, SubsystemCode.CONFIG_SYSTEM, ex.Message, ErrorSeverity.Low);
            }
            return zipStream;
        } // End ExtractZipStreamForSpecificFile

        /// <summary>
        /// Reads the whole stream as text. Closing the StreamReader also closes the stream that was
        /// passed in, so a stream can only be read through this method once.
        /// </summary>
        public static string ExtractFromZipStream(Stream zipStream)
        {
            string thisContent = string.Empty;
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(zipStream);
                thisContent = streamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new CoreException(ErrorCode.DATA_BASE_READ_ZIP, SubsystemCode.CONFIG_SYSTEM, ex.Message, ErrorSeverity.Low);
            }
            finally
            {
                if (streamReader != null) streamReader.Close();
            }
            return thisContent;
        } // end ExtractFromZipStream
                
        /// <summary>
        /// Fetch the contents (by extension) - of all files in a zip file - and deserialize them back as objects (instances) of the given type
        /// </summary>
        public static List<object> ExtractObjects(string archiveFilenameIn, string password, string extension, Type objectType)
        {
            List<object> objects = new List<object>();

            ZipFile zipFile = null;

            using (SafeFileStream sfs = new SafeFileStream())
            {
                FileStream fs = null;
                try
                {
                    fs = sfs.OpenRead(archiveFilenameIn);
                    zipFile = new ZipFile(fs);
                    if (zipFile != null)
                    {
                        if (!String.IsNullOrEmpty(password)) zipFile.Password = password;
                        foreach (ZipEntry zipEntry in zipFile)
                        {
                            if (!zipEntry.IsFile)
                            {
                                continue;           // Ignore directories
                            }
                            
                            // Path.GetExtension keeps the leading dot and the comparison is
                            // case-sensitive. For example, "cfg/a.xml" gives ".xml", which matches
                            // ".xml" but not "xml" or ".XML".
                            string ext = Path.GetExtension(zipEntry.Name);
                            if (ext != extension)
                            {
                                continue;
                            }

                            Stream zipStream = zipFile.GetInputStream(zipEntry);
                            if (zipStream != null)
                            {
                                // A new serializer is built for each matching entry.
                                XmlSerializer xmlSerializer = new XmlSerializer(objectType);
                                using (TextReader tr = new StreamReader(zipStream))
                                {
                                    try
                                    {
                                        // The first entry that fails to deserialize stops the
                                        // whole call, and no partial list is returned.
                                        var ret = xmlSerializer.Deserialize(tr);
                                        objects.Add(ret);
                                    }
                                    catch (Exception ex)
                                    {
                                        string m = ex.Message;
                                        if (ex.InnerException != null)
                                        {
                                            // The inner exception's full text is appended, because
                                            // XmlSerializer's outer message on its own usually
                                            // does not say where the XML failed.
                                            m += " Details:" + Environment.NewLine + ex.InnerException?.ToString();
                                        }                                        
                                        throw new Exception(m);
                                    }
                                    finally
                                    {
                                        tr.Close();
                                    }                                    
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Error extracting object with ." + extension + ": " + ex.Message);
                }
                finally
                {
                    if (zipFile != null)
                    {
                        // Closing the ZipFile also closes fs. The explicit fs.Close call that
                        // follows is harmless, and the lock is released when the using block ends.
                        zipFile.IsStreamOwner = true;
                        zipFile.Close();
                    }
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            return objects;
        } // End ExtractObjects

    } // End Class

}
