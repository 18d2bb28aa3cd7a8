/*-----------------------------------------------------------------*/
/*                                                                 */
/* This class is the base class which defines common methods and   */
/* functionality used for persistent data objects, and these       */
/* methods are inherited by all the derived data classes, reducing */
/* the amount of code which needs to be maintained.                */
/* The 'ZippedData' attribute identifies data objects that contain */
/* embedded objects that need to be serialized and persistently    */
/* stored as well.                                                 */
/* This class is intended to be extended by data classes, or other */
/* classes that require the serialization/deserialization methods. */
/*-----------------------------------------------------------------*/

using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Runtime.Serialization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections;
using System.IO.Compression;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.Attributes; 
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface
{
    /// <summary>
    /// Base class for persisted data objects. The static members define the zip layout: the default
    /// archive name, and one ".cfg" entry per object under "Hardware". They also handle XML
    /// serialization, checking of keys against the shared ParentObject, and the SyncID/DateModified
    /// comparisons that decide which copy is newer. ExpandableObjectConverter lets a property grid
    /// expand instances, while the Browsable(false) properties below stay hidden there.
    /// </summary>
    [Serializable, TypeConverter(typeof(ExpandableObjectConverter)), HardwareData, DataContract]
    public class DataBase
    {        
        /// <summary>
        /// Maps the text of a KeyAttribute to the values that key may take. Because the field is
        /// static, every DataBase instance and every caller share one table. CreateMasterKeyList
        /// builds it lazily and RecursivelyVerifyKeys reads it, so it must exist before any
        /// verification walk.
        /// </summary>
        private static Dictionary<string, List<string>> _masterKeyList;
        /// <summary>
        /// Passed to the zip helper calls in this class that take a password. ZipFolder,
        /// UnzipFolder and ZipFilesToStream do not use it.
        /// </summary>
        private const string _password = "<zip-password>";

        /// <summary>
        /// Default archive name. GetDatabaseFilePath, DeserializeFromZip, DeserializeMeFromZip and
        /// CreateNewZipWithBulkContent fall back to it when no override name is given.
        /// </summary>
        public const string ZipFileName = "config.zip";
        /// <summary>
        /// Together with HardwareDirectory this forms entry names such as "Hardware" + separator +
        /// "Motor.cfg" in the one-argument CreateFileName.
        /// </summary>
        public const string HardwareDataExtension = ".cfg";
        public const string HardwareDirectory = "Hardware";

        /// <summary>
        /// Per-instance key list used by GetKeys and SetKeys. It stays null until SetKeys is
        /// called.
        /// </summary>
        private List<string> _keys;

        public DataBase()
        {            
            // These defaults mirror the constants that the one-argument CreateFileName uses. Both
            // properties are virtual, so derived classes can return or assign other values.
            Extension = HardwareDataExtension;
            ImmediateDirectory = HardwareDirectory;
            ClientInitializedData = false;
        }

        /// <summary>
        /// Initialize the sub objects
        /// </summary>
        public virtual void Init() 
        {
        }

        /// <summary>
        /// Deserializes the entry `name` from the archive under baseDirectory as `type`; the
        /// archive is config.zip unless overrideFileName is set. When DeserializeFromZip yields
        /// null, for example because the archive file does not exist, a new instance from the
        /// type's parameterless constructor is returned, so callers get a default object instead of
        /// null. A null type skips all of this and returns null.
        /// </summary>
        public virtual object LoadData(string baseDirectory, string name = "", Type type = null, string overrideFileName = "")
        {
            object obj = null;
            if (type != null)
            {
                try{                    
                    obj = DeserializeFromZip(type, baseDirectory, name, overrideFileName);
                    if(obj == null)
                    {
                        obj = Activator.CreateInstance(type);                        
                    }                    
                }
                catch (Exception e)
                { 
                    throw e;
                }
            }
            return obj;
        }

        #region Serialization and Deserialization
        /// <summary>
        /// Serializes with an XmlSerializer for the runtime type of obj, so public properties added
        /// by a derived class are included. The output goes into a StringBuilder through
        /// Utf8StringWriter, so the XML declaration says utf-8 rather than utf-16. A null obj
        /// returns an empty string instead of throwing.
        /// </summary>
        public static string Serialize(Object obj)
        {
            var content = string.Empty;
            if (obj != null)
            {
                var serializer = new XmlSerializer(obj.GetType());
                    var sb = new StringBuilder();
                using (TextWriter writer = new Utf8StringWriter(sb))
                {
                    serializer.Serialize(writer, obj);
                    content = sb.ToString();
                }
            }
            return content;            
        }

        /// <summary>
        /// Keeps only the text after the last '.', so a full type name "A.B.Motor" becomes
        /// "Hardware" + separator + "Motor.cfg". When there is no dot, LastIndexOf returns -1 and
        /// Remove(0, 0) keeps the whole name.
        /// </summary>
        public static string CreateFileName(string longObjectName)
        {
            return HardwareDirectory + Path.DirectorySeparatorChar + longObjectName.Remove(0, longObjectName.LastIndexOf(".") + 1) + HardwareDataExtension;
        }

        /// <summary>
        /// Trims the name the same way as the overload above, but uses the caller's directory and
        /// extension. For example ("A.Motor", "Cal", ".xml") gives "Cal" + separator + "Motor.xml".
        /// </summary>
        public static string CreateFileName(string longObjectName, string immediateDirectoryName, string extension)
        {
            return immediateDirectoryName + Path.DirectorySeparatorChar + longObjectName.Remove(0, longObjectName.LastIndexOf(".") + 1) + extension;
        }

        /// <summary>
        /// Joins directory, platform separator and archive name. For example "cfgdir" with no
        /// override gives "cfgdir" + separator + "config.zip". A directory that already ends with a
        /// separator keeps it, so the separator appears twice.
        /// </summary>
        public static string GetDatabaseFilePath(string configDataDirectory, string overrideFileName = "")
        {
            string filename = string.IsNullOrEmpty(overrideFileName) ? ZipFileName : overrideFileName;                        
            return string.Format("{0}{1}{2}", configDataDirectory, Path.DirectorySeparatorChar, filename);
        }

        /// <summary>
        /// Thin pass-through to Data.ZipTools; the class password is not supplied here.
        /// </summary>
        public static void ZipFolder(string sourceFolder, string destinationZipPathAndName)
        {
            Data.ZipTools.ZipFolder(sourceFolder, destinationZipPathAndName);
        }

        /// <summary>
        /// Thin pass-through to Data.ZipTools; no password from this class is supplied.
        /// </summary>
        public static void UnzipFolder(string sourcePath, string targetPath)
        {
            Data.ZipTools.UnzipFolderToTargetFolder(sourcePath, targetPath);
        }

        public static void ZipUpFile(string zipFileName, string fileName)
        {
            // Only the archive name is checked: an empty or null zipFileName throws
            // ArgumentNullException before any zip work. fileName is passed on unchecked as the
            // single entry of the array.
            if (string.IsNullOrEmpty(zipFileName))
            {
                throw new ArgumentNullException("zipFileName");
            }
            var zip = new Data.ZipTools();
            zip.ZipFiles(zipFileName, _password, new string[] { fileName });
        }

        /// <summary>
        /// Unlike the neighbouring wrappers, the password comes from the caller, not from the class
        /// constant.
        /// </summary>
        public static MemoryStream ZipFilesToStream(string password, string[] files)
        {
            return Data.ZipTools.ZipFilesToStream(password, files);
        }

        public static List<string> GetListOfFilesInZip(string zipFileName, bool stripPath)
        {

            List<string> files = null;
            // A null or empty zipFileName returns null, not an empty list, so callers must check
            // for null.
            if (!string.IsNullOrEmpty(zipFileName))
            {
                files = Data.ZipTools.GetListOfFilesInZip(zipFileName, _password, stripPath);
            }
            return files;
        }
                   
        public static void UpdateFileInZip(string zipFileName, string filename, string content)
        {
            // An empty or null filename makes this a silent no-op; zipFileName is not checked
            // here.
            if (!string.IsNullOrEmpty(filename))
            {
                Data.ZipTools.UpdateFileInZip(zipFileName, _password, filename, content);
            }
        }

        public static MemoryStream CreateZipStream(Dictionary<string, string> filenameFileContent)
        {
            // Keys of the dictionary are entry names inside the archive and values are their text
            // content.
            return Data.ZipTools.CreateZipStream(filenameFileContent, _password);
        }
        #endregion

        #region Zip and Unzip
        /// <summary>        
        /// Updates *existing* zip, adding or replacing the given object, but keeping the ones that do not exist in the list.         
        /// </summary>
        /// <param name="dataObjects"></param>
        /// <param name="configDataDirectory"></param>
        public static void UpdateZipWithGivenObjects(List<object> dataObjects, string configDataDirectory)
        {
            // Only a non-empty list does anything. A null or empty list is only reported on the
            // console and throws nothing, unlike UpdateZipWithBulkContent.
            if (dataObjects != null && dataObjects.Count > 0)
            {
                string fileFullPath = GetDatabaseFilePath(configDataDirectory);
                // The backup is taken before the loop, so a failure later, such as an object of
                // the wrong type, still leaves a timestamped copy of the previous archive.
                BackupFile(fileFullPath);

                Data.ZipTools tool = new Data.ZipTools();

                Dictionary<string, string> filenameFileContent = new Dictionary<string, string>();
                foreach (object obj in dataObjects)
                {
                    if (obj is DataBase)
                    {
                        // The entry name comes from ToString(). For a type that does not override
                        // it, that is the full type name, which CreateFileName trims to "Hardware"
                        // + separator + short name + ".cfg". If two objects give the same name,
                        // Dictionary.Add throws ArgumentException.
                        string fn = CreateFileName(obj.ToString());
                        filenameFileContent.Add(fn, Serialize(obj));
                    }
                    else
                    {
                        // One non-DataBase element aborts the whole update before the zip helper
                        // is called, so none of the list is written.
                        throw new Exception("Unexpected file type: " + obj.GetType().ToString());
                    }
                }

                // The false and null arguments match those of UpdateZipWithGivenFilenamesObjects
                // when no clearing is requested; CreateNewZipWithGivenFilenamesObjects passes true
                // instead.
                tool.UpdateMultipleFilesWithinZip(fileFullPath, _password, filenameFileContent, false, null);
            }
            else
            {
                Console.WriteLine("object list of data null");
            }
        }
        
        /// <summary>        
        /// Updates the zip with the given file names and objects, optionally clearing the directories of the given files first.
        /// </summary>
        /// <param name="filenamesObjects"></param>
        /// <param name="configDataDirectory"></param>
        /// <param name="overrideFileName"></param>
        /// <param name="clearFileDirectoryPriorToUpdate"></param>
        public static void UpdateZipWithGivenFilenamesObjects(Dictionary<string, object> filenamesObjects, string configDataDirectory, string overrideFileName, bool clearFileDirectoryPriorToUpdate)
        {
            // Null or empty input only prints a console message, as in UpdateZipWithGivenObjects.
            if (filenamesObjects != null && filenamesObjects.Count > 0)
            {
                // Stays null unless clearing is requested, so the zip helper then receives null
                // rather than an empty list.
                List<string> dirs = null;

                string fileFullPath = GetDatabaseFilePath(configDataDirectory, overrideFileName);
                BackupFile(fileFullPath);

                if (clearFileDirectoryPriorToUpdate)
                {
                    dirs = new List<string>();
                }

                var tool = new Data.ZipTools();

                var filenameFileContent = new Dictionary<string, string>();
                foreach (string key in filenamesObjects.Keys)
                {
                    // The caller's keys become entry names unchanged. Values go through Serialize,
                    // so a null value is stored as an empty string.
                    filenameFileContent.Add(key, Serialize(filenamesObjects[key]));

                    if (clearFileDirectoryPriorToUpdate)
                    {
                        // Each distinct directory of the entry names is collected once, ending
                        // with a separator. "Hardware/Motor.cfg" and "Hardware/Axis.cfg" together
                        // add only "Hardware" + separator, and a key with no directory adds the
                        // separator alone.
                        string dir = Path.GetDirectoryName(key) + Path.DirectorySeparatorChar;
                        if (!dirs.Contains(dir))
                        {
                            dirs.Add(dir);
                        }
                    }
                }

                // dirs is passed as collected: null when clearFileDirectoryPriorToUpdate is false,
                // otherwise the list of distinct directories.
                tool.UpdateMultipleFilesWithinZip(fileFullPath, _password, filenameFileContent, false, dirs);
            }
            else
            {
                Console.WriteLine("object list of data null");
            }
        }

        /// <summary>
        /// Note: this method transfers the bulk content given to it without worrying about what it contains. By the time we get it here, 
        /// all the necessary validation and checking etc. must be done before it gets here
        /// We will not do any validation here
        /// </summary>
        /// <param name="dataObjectNameSerializedDataObject"></param>
        /// <param name="configDataDirectory"></param>
        public static void UpdateZipWithBulkContent(Dictionary<string, string> dataObjectNameSerializedDataObject, string configDataDirectory)
        {
            // Unlike the object-based update methods, a null or empty dictionary here throws a
            // CoreException instead of only logging.
            if ((dataObjectNameSerializedDataObject != null) && (dataObjectNameSerializedDataObject.Count > 0))
            {
                var zippedFile = GetDatabaseFilePath(configDataDirectory);
                // The backup happens before any key is checked, so even an input rejected for an
                // empty key leaves a fresh backup copy.
                BackupFile(zippedFile);

                var tool = new Data.ZipTools();
                var filenameFileContent = new Dictionary<string, string>();

                try
                {
                    foreach (string key in dataObjectNameSerializedDataObject.Keys)
                    {
                        // The strings are copied as given, without any deserialization check; only
                        // null or empty keys are rejected.
                        if(!string.IsNullOrEmpty(key))
                        {
                            filenameFileContent.Add(key, dataObjectNameSerializedDataObject[key]);
                        }
                        else
                        {
                            // This is thrown inside the try, so the catch below wraps it again.
                            // The caller therefore sees DATA_BASE_UPDATE_ZIP with the prefixed
                            // message, not DATA_BASE_OBJ_INVALID.
                            throw new CoreException(ErrorCode.DATA_BASE_OBJ_INVALID, SubsystemCode.RPC_SYSTEM, "dataObjectNameSerializedDataObject cannot contain empty objects", ErrorSeverity.Low);
                        }
                    }

                    tool.UpdateMultipleFilesWithinZip(zippedFile, _password, filenameFileContent, false, null);
                }
                catch (Exception ex)
                {
                    // Every failure, whether from validation or from the zip helper, reaches the
                    // caller as one CoreException carrying only the original message text.
                    var msg = "UpdateZipWithBulkContent failed: " + ex.Message;
                    Console.WriteLine(msg);
                    throw new CoreException(ErrorCode.DATA_BASE_UPDATE_ZIP, SubsystemCode.RPC_SYSTEM, msg, ErrorSeverity.Low);
                }
            }
            else
            {
                var msg = "UpdateZipWithBulkContent failed: data object list cannot be null or empty";
                Console.WriteLine(msg);
                throw new CoreException(ErrorCode.DATA_BASE_UPDATE_ZIP, SubsystemCode.RPC_SYSTEM, msg, ErrorSeverity.Low);
            }
        }

        /// <summary>        
        /// Creates a new zip holding the given file names and serialized objects.
        /// </summary>
        /// <param name="filenamesObjects"></param>
        /// <param name="configDataDirectory"></param>
        public static void CreateNewZipWithGivenFilenamesObjects(Dictionary<string, object> filenamesObjects, string configDataDirectory)
        {
            // Null or empty input only prints a console message and throws nothing.
            if (filenamesObjects != null && filenamesObjects.Count > 0)
            {
                string fileFullPath = GetDatabaseFilePath(configDataDirectory);
                // The existing archive, if any, is copied to the backup folder before the helper
                // is called with true below.
                BackupFile(fileFullPath);

                var tool = new Data.ZipTools();

                var filenameFileContent = new Dictionary<string, string>();
                foreach (string key in filenamesObjects.Keys)
                {
                    filenameFileContent.Add(key, Serialize(filenamesObjects[key]));
                }

                // Entries are built exactly as in UpdateZipWithGivenFilenamesObjects. The
                // differences are true as the fourth argument and no list of directories.
                tool.UpdateMultipleFilesWithinZip(fileFullPath, _password, filenameFileContent, true, null);
            }
            else
            {
                Console.WriteLine("object list of data null");
            }
        }

        /// <summary>
        /// Note: this method transfers the bulk content given to it without worrying about what it contains. By the time we get it here, 
        /// all the necessary validation and checking etc. must be done before it gets here
        /// We will not do any validation here
        /// </summary>
        /// <param name="dataObjectNameSerializedDataObject"></param>
        /// <param name="instrumentPath"></param>
        public static void CreateNewZipWithBulkContent(Dictionary<string, string> dataObjectNameSerializedDataObject, string instrumentPath, bool appendToFiles, string zipFileName, bool keepABackup = true)
        {
            // A null or empty zipFileName falls back to config.zip. The path is then built the
            // same way as in GetDatabaseFilePath, but under instrumentPath.
            if(string.IsNullOrEmpty(zipFileName))
            {
                zipFileName = ZipFileName;
            }

            if((dataObjectNameSerializedDataObject != null) && (dataObjectNameSerializedDataObject.Count > 0))
            { 
                var zippedFile = string.Format("{0}{1}{2}", instrumentPath, Path.DirectorySeparatorChar, zipFileName);
                // Callers can skip the backup copy by passing keepABackup false.
                if(keepABackup)
                {
                    BackupFile(zippedFile);
                }
                
                var tool = new Data.ZipTools();
                var filenameFileContent = new Dictionary<string, string>();

                try
                {
                    foreach (string key in dataObjectNameSerializedDataObject.Keys)
                    {
                        if(!string.IsNullOrEmpty(key))
                        {
                            filenameFileContent.Add(key, dataObjectNameSerializedDataObject[key]);
                        }
                        else
                        {
                            // The catch below keeps DATA_BASE_OBJ_INVALID, so the code survives
                            // the rewrap; only the message gains the "CreateNewZipWithBulkContent
                            // failed:" prefix.
                            throw new CoreException(ErrorCode.DATA_BASE_OBJ_INVALID, SubsystemCode.RPC_SYSTEM, "dataObjectNameSerializedDataObject cannot contain any empty objects", ErrorSeverity.Low);
                        }
                    }

                    // With appendToFiles false the helper receives true, as in
                    // CreateNewZipWithGivenFilenamesObjects. With appendToFiles true it receives
                    // false, as in the update methods.
                    tool.UpdateMultipleFilesWithinZip(zippedFile, _password, filenameFileContent, !appendToFiles, null);
                }
                catch (Exception ex)
                {
                    var msg = string.Format("{0} failed: {1}", "CreateNewZipWithBulkContent", ex.Message);
                    Console.WriteLine(msg);
                    throw new CoreException(ErrorCode.DATA_BASE_OBJ_INVALID, SubsystemCode.RPC_SYSTEM, msg, ErrorSeverity.Low);
                }
            }
            else
            {
                // Null or empty input is both logged and thrown here, so callers always get an
                // exception for it.
                Console.WriteLine("object list of data null");
                throw new CoreException(ErrorCode.DATA_BASE_OBJ_INVALID, SubsystemCode.RPC_SYSTEM, "data object list is null", ErrorSeverity.Low);
            }
        }


        /// <summary>
        /// Copies an existing file into a "backup" folder beside it, named base name + "_" +
        /// 14-digit timestamp + original extension. For example "config.zip" becomes "backup" +
        /// separator + "config_" + digits + ".zip". A missing file is skipped silently. Because
        /// File.Copy overwrites, two backups taken within the same second keep only the later one.
        /// </summary>
        protected static void BackupFile(string file)
        {
            if (File.Exists(file))
            {
                string dir = string.Format("{0}{1}backup",Path.GetDirectoryName(file), Path.DirectorySeparatorChar);
                if (!Directory.Exists(dir))
                {
                    // Creates the same folder path that dir holds.
                    Directory.CreateDirectory(Path.GetDirectoryName(file) + Path.DirectorySeparatorChar + "backup");
                }

                string timeStampedFile = string.Format("{0}{1}{2}_{3:yyyyMMddhhmmss}{4}", dir, Path.DirectorySeparatorChar, Path.GetFileNameWithoutExtension(file), DateTime.Now, Path.GetExtension(file));
                File.Copy(file, timeStampedFile, true);
            }
        }

        public static string GetSerializedObjectFromZip(string configDataDirectory, string name, string overrideFileName = "")
        {
            string content = " ";
            // The zip file must exist. A missing file throws DATA_BASE_DESERIALIZE naming the
            // path, and extraction errors are rethrown with the same code and only the original
            // message.
            string path = GetDatabaseFilePath(configDataDirectory, overrideFileName);
                                  
            if (File.Exists(path))
            {
                try
                {
                    content = Data.ZipTools.ExtractSpecificFile(path, _password, name);
                }
                catch (Exception e)
                {
                    throw new CoreException(ErrorCode.DATA_BASE_DESERIALIZE, SubsystemCode.RPC_SYSTEM, string.Format(e.Message), ErrorSeverity.Low);
                }
            }
            else
            {
                throw new CoreException(ErrorCode.DATA_BASE_DESERIALIZE, SubsystemCode.RPC_SYSTEM, string.Format("File does not exist: {0}", path), ErrorSeverity.Low);
            }
            return content;
        }

        /// <summary>
        /// Returns the serialized string of the specified file given a zipFileStream.
        /// </summary>
        /// <param name="zipStream"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetSerializedContentFromZip(Stream zipStream, string fileName)
        {
            var content = " ";
            try
            {
                // Works on a stream the caller already opened, so there is no file existence
                // check; false is passed through to the helper unchanged.
                content = Data.ZipTools.ExtractSpecificFile(zipStream, _password, fileName, false);
            }
            catch (Exception e)
            {
                // The entry name is added to the message so the caller can tell which file failed.
                throw new CoreException(ErrorCode.DATA_BASE_DESERIALIZE, SubsystemCode.RPC_SYSTEM, "Failed to get serialized content of file '" + fileName + "' : " + e.Message, ErrorSeverity.Low);
            }
            return content;
        }

        /// <summary>
        /// This method deserializes a given file name from a given directory. 
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="instrumentPath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static object Deserialize(Type objectType, string instrumentPath, string name)
        {
            object obj = null;
            // Reads a plain XML file at instrumentPath + separator + name on disk, not an entry
            // inside the zip. A missing file returns null without an error.
            string xmlName = string.Format("{0}{1}{2}", instrumentPath, Path.DirectorySeparatorChar, name);
         
            if(File.Exists(xmlName))
            { 
                try
                {
                    XmlSerializer serializer = new XmlSerializer(objectType);
                    using (TextReader textReader = new StreamReader(xmlName))
                    {
                        obj = serializer.Deserialize(textReader);
                        textReader.Close();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return obj;
        }

        /// <summary>
        /// This method deserializes a given file name from a zip file, and returns the deserialized data object
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="instrumentPath"></param>
        /// <param name="name"></param>
        /// <param name="overrideFileName"></param>
        /// <returns></returns>
        public static object DeserializeFromZip(Type objectType, string instrumentPath, string name, string overrideFileName = "")
        {
            object obj = null;

            // Chooses the archive name the same way as GetDatabaseFilePath. `name` is the entry
            // path inside the archive, such as "Hardware" + separator + "Motor.cfg" from
            // CreateFileName.
            string realFileName = ZipFileName;
            if (!string.IsNullOrEmpty(overrideFileName))
            {
                realFileName = overrideFileName;
            }

            string zipName = string.Format("{0}{1}{2}", instrumentPath, Path.DirectorySeparatorChar, realFileName);

            obj = DeserializeObjectInZip(objectType, zipName, name);

            return obj;
        }

        /// <summary>
        /// Get an object name deserialized from a zip file. Objects are identified through their path names in the given zip file
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="zipPath"></param>
        /// <param name="objectPath"></param>
        /// <returns></returns>
        public static object DeserializeObjectInZip(Type objectType, string zipPath, string objectPath)
        {
            object obj = null;
            // A missing archive returns null instead of throwing, and LoadData relies on this to
            // fall back to a new instance. Extraction errors on an existing archive propagate to
            // the caller.
            if (File.Exists(zipPath))
            {
                try
                {
                    obj = Data.ZipTools.ExtractObject(zipPath, _password, objectPath, objectType);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return obj;
        }

        /// <summary>
        /// Same as above, using the type of this object.
        /// </summary>
        /// <param name="instrumentPath"></param>
        /// <param name="name"></param>
        /// <param name="overrideFileName"></param>
        /// <returns></returns>
        public object DeserializeMeFromZip(string instrumentPath, string name, string overrideFileName = "")
        {
            object obj = null;
            var objType = "";

            // Same lookup as DeserializeFromZip, but the type is this object's runtime type. The
            // result is a new object; this instance's own properties are not filled in.
            string realFileName = ZipFileName;
            if (!string.IsNullOrEmpty(overrideFileName))
            {
                realFileName = overrideFileName;
            }

            string zipName = string.Format("{0}{1}{2}", instrumentPath, Path.DirectorySeparatorChar, realFileName);
            if (File.Exists(zipName))
            {
                try
                {
                    obj = Data.ZipTools.ExtractObject(zipName, _password, name, this.GetType());
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return obj;
        }
        #endregion

        #region Keys
        public virtual bool VerifyData(List<Object> allParameterData)
        {
            // The base accepts any input; derived classes override this to add real checks.
            return true;
        }

        /// <summary>
        /// Go through data objects and verify that keys are as indicated in the Key attribute specified for each corresponding variable.
        /// </summary>
        /// <param name="issues"></param>
        /// <returns></returns>
        public virtual bool VerifyKeys(List<string> issues)
        {
            var ret = true;

            // The walk starts from the static ParentObject, not from this instance. When
            // ParentObject is null nothing is checked, and the result depends only on issues
            // already in the list.
            if (ParentObject != null)
            {
                // The master list is built once, from ParentObject's type, and later calls reuse
                // it even if ParentObject has changed. VerifyKeysOfGivenObject can force a
                // rebuild.
                if( _masterKeyList == null)
                {
                    CreateMasterKeyList(ParentObject.GetType(), true);
                }

                if (_masterKeyList != null)
                {
                    RecursivelyVerifyKeys(ParentObject, issues);
                }
            }

            // Returns false when issues holds anything, including entries the caller added
            // beforehand; a null list yields true.
            if ((issues != null) && (issues.Count > 0))
            {
                ret = false;
            }
            return ret;
        }
               
        /// <summary>
        /// Verify that any key found in given object 'ScriptObject' obect is set to exist in this object.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="refreshKeyList"></param>
        /// <param name="issues"></param>
        public static void VerifyKeysOfGivenObject(object o, bool refreshKeyList, List<string> issues)
        {
            // Rebuilds the master list when it is missing or refreshKeyList is true, always from
            // ParentObject's type. `o` is the object walked, so its keys are checked against
            // values read from ParentObject.
            if(_masterKeyList == null | refreshKeyList)
            {
                CreateMasterKeyList(ParentObject.GetType(), true);
            }
            
            RecursivelyVerifyKeys(o, issues);
        }
        #endregion

        #region Private Methods

        private static void CreateMasterKeyList(Type parentObjectType, bool clearExistingKeys)
        {           
            // Nested calls pass false, so only the top-level call can clear the table; recursion
            // adds to it.
            if(_masterKeyList == null)
            {
                _masterKeyList = new Dictionary<string, List<string>>();
            }
            else if(clearExistingKeys)
            {
                _masterKeyList.Clear();
            }
            
            Type objectType = parentObjectType;

            PropertyInfo[] properties = objectType.GetProperties();
            // Each public property is inspected for a KeyAttribute to record allowed values, then
            // possibly followed into its type to find nested keyed properties.
            foreach (PropertyInfo prop in properties)
            {
                object[] attrs = prop.GetCustomAttributes(typeof(KeyAttribute), true);

                if (attrs.Length > 0)
                {
                    var keyAttribute = (KeyAttribute)attrs.First();
                    if (keyAttribute != null)
                    {
                        var className = keyAttribute.ToString();

                        //if current key already exists, move on
                        if (!_masterKeyList.ContainsKey(keyAttribute.ToString()))
                        {
                            // Values always come from the static ParentObject, whatever type is
                            // being walked, because GetKeyValues resolves the key's paths from
                            // that root.
                            var keys = GetKeyValues(ParentObject, keyAttribute);
                            _masterKeyList.Add(className, keys);
                        }
                    }
                }
                
                // Primitives and strings hold no nested properties. Skipping string here also
                // keeps it out of the IEnumerable branch, since string implements IEnumerable.
                if (prop.PropertyType.IsPrimitive || prop.PropertyType == typeof(string))
                {
                    continue;
                }
                
                Type type = prop.PropertyType;
                // Only types whose immediate base is DataBase are followed; a class two levels
                // below DataBase is not descended here.
                if (type != null && type.BaseType == typeof(DataBase))
                {
                    CreateMasterKeyList(type, false);
                }
                else if (type.GetInterfaces().Contains(typeof(IEnumerable)))
                {
                    // The first generic argument is taken as the element type, so List<Axis> gives
                    // Axis. A collection of the parent's own type is skipped so that a type
                    // holding a list of itself does not recurse into itself.
                    Type instanceType = type.GetGenericArguments()[0];
                    if (instanceType != null && parentObjectType != instanceType)
                    {
                        CreateMasterKeyList(instanceType, false);
                    }
                }
            }
        }

        private static void RecursivelyVerifyKeys(object parentObject, List<string> issues)
        {
            // Walks live values the way CreateMasterKeyList walks types. Each keyed property with
            // a non-null value must have its ToString() among the values recorded for its key,
            // otherwise one message is added. It then recurses into the items of collections and
            // into DataBase values.
            if (parentObject != null)
            {
                Type objectType = parentObject.GetType();

                PropertyInfo[] properties = objectType.GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    object[] attrs = prop.GetCustomAttributes(typeof(KeyAttribute), true);

                    if (attrs.Length > 0)
                    {
                        var keyAttribute = (KeyAttribute)attrs.First();
                        if (keyAttribute != null)
                        {
                            string className = keyAttribute.ToString();

                            // Properties whose key has no entry in the master list are not checked
                            // at all.
                            if (_masterKeyList.ContainsKey(keyAttribute.ToString()))
                            {
                                if (prop.GetValue(parentObject) != null)
                                {
                                    string value = prop.GetValue(parentObject).ToString();
                                    // The comparison is on text and case-sensitive, so a value 3
                                    // matches only a recorded "3", and "axis" does not match
                                    // "Axis".
                                    if (!_masterKeyList[className].Contains(value))
                                    {
                                        // For example, property AxisName holding "Z", where "Z" is
                                        // missing from the list for key K, yields "Key not found:
                                        // 'AxisName' in '<owner's ToString()>' value 'Z' must
                                        // exist in K".
                                        var msg = string.Format("Key not found: '{0}' in '{1}' value '{2}' must exist in {3}", prop.Name, parentObject, value, className);                                        
                                        issues.Add(msg);
                                    }
                                }
                            }
                        }
                    }

                    if (prop.PropertyType.IsPrimitive || prop.PropertyType == typeof(string))
                    {
                        continue;
                    }
                                        
                    object obj = null;
                    if (parentObject != null)
                    {
                        obj = prop.GetValue(parentObject);
                    }

                    if (obj != null)
                    {
                        // Every non-null item of a collection is walked, whatever its type. The
                        // DataBase branch applies only to values that are not collections.
                        if (prop.PropertyType.GetInterfaces().Contains(typeof(IEnumerable)))
                        {
                            foreach (var item in (obj as IEnumerable))
                            {
                                if (item != null)
                                {
                                    RecursivelyVerifyKeys(item, issues);
                                }
                            }
                        }
                        else if (obj is DataBase)
                        {
                            RecursivelyVerifyKeys(obj, issues);
                        }
                    }
                }
            }
            else
            {
                // A null root is reported as an issue rather than as an exception.
                if (issues == null)
                {
                    issues = new List<string>();
                }
                issues.Add("Parent object is null");
            }
        }

        /// <summary>
        /// Fetch a list of values strings for the given key attribute
        /// </summary>
        /// <param name="scriptObject"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        public static List<string> GetKeyValues(object scriptObject, KeyAttribute k)
        {
            // Returns a list rather than throwing. It gathers values only when scriptObject is a
            // DataBase and ParentObject is set, and any exception is logged or swallowed, leaving
            // whatever values were collected so far.
            List<string> values = new List<string>();

            try
            {
                DataBase data = scriptObject as DataBase;
                if (data != null)
                {
                    if(ParentObject != null)
                    {
                        try
                        {
                            // Two-step lookup from the static root: the ParentClassName path on
                            // ParentObject, then the ClassName path on that result, then
                            // PropertyName on each element. For example "Config.Motion", "Axes"
                            // and "Name" read ParentObject.Config.Motion.Axes[i].Name.
                            var o = GetPropValue(k.ParentClassName, ParentObject, ParentObject.GetType());
                            if (o != null)
                            {
                                var t = GetPropValue(k.ClassName, o, o.GetType());
                                if (t != null && t is System.Collections.IEnumerable)
                                {                                    
                                    foreach (var obj in ((System.Collections.IList)t))
                                    {
                                        Type type = obj.GetType();
                                        PropertyInfo propInfo = type.GetProperty(k.PropertyName);
                                        // Elements that lack the named property are skipped.
                                        if (propInfo != null)
                                        {
                                            // The value is cast to string, so the property must be
                                            // string-typed or null.
                                            var value = (string)propInfo.GetValue(obj);
                                            values.Add(value);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A missing first-level object is only reported on the console,
                                // and an empty list is returned.
                                Console.WriteLine("Did not find " + k.ParentClassName);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }                    
                }
            }
            catch
            {
            }

            return values;
        }

        private static object GetPropValue(string name, object obj, Type type)
        {
            // Resolves a dotted path one segment at a time, using each segment's declared property
            // type. "A.B.C" finds A on type, then resolves "B.C" on A's value with A's declared
            // type, and so on. A segment that does not exist on its type returns null.
            List<string> namesLeftToFindObject = name.Split('.').ToList();
            string propertyName = namesLeftToFindObject[0];
            PropertyInfo propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo == null)
            {
                return null;
            }
            if (name.IndexOf(".") > -1)
            {
                // Remove deletes the first matching element, which is the segment just used
                // because it sits at index 0.
                namesLeftToFindObject.Remove(propertyName);
                return GetPropValue(string.Join(".", namesLeftToFindObject), propertyInfo.GetValue(obj, null), propertyInfo.PropertyType);
            }
            else
            {
                return propertyInfo.GetValue(obj, null);
            }
        }

        #endregion

        /// <summary>
        /// ShallowCompareData returns Unknown, Syncronized, Data1Newest or Data2Newest, while
        /// DeepCompareData returns only DataIdentical or DataDifferent.
        /// </summary>
        public enum SyncStatus
        {
            Unknown = 0,
            Syncronized,
            Data1Newest,
            Data2Newest,
            DataIdentical,
            DataDifferent,
        }

        /// <summary>
        /// Compare 2 predefined properties of given data objects to get a sense of which data object holds more recent or identical data.
        /// Assume date,syncid are defined as properties of given data objects
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <returns></returns>
        public static SyncStatus ShallowCompareData(object data1, object data2)
        {
            // Stays Unknown unless both arguments are DataBase objects.
            SyncStatus ret = SyncStatus.Unknown;
            DataBase d1 = null, d2 = null;
            if (data1 is DataBase && data2 is DataBase)
            {
                d1 = (DataBase)data1;
                d2 = (DataBase)data2;
                // SyncID decides first: SyncID 5 against 4 gives Data1Newest even if data1's
                // DateModified is older. DateModified decides only when the IDs match, and exact
                // equality down to ticks gives Syncronized.
                if (d1.SyncID == d2.SyncID)
                {
                    if (d1.DateModified == d2.DateModified)
                    {
                        ret = SyncStatus.Syncronized;
                    }
                    else if (d1.DateModified > d2.DateModified)
                    {
                        ret = SyncStatus.Data1Newest;
                    }
                    else if (d1.DateModified < d2.DateModified)
                    {
                        ret = SyncStatus.Data2Newest;
                    }
                }
                else if (d1.SyncID > d2.SyncID)
                {
                    ret = SyncStatus.Data1Newest;
                }
                else if (d1.SyncID < d2.SyncID)
                {
                    ret = SyncStatus.Data2Newest;
                }
            }

            return ret;
        }
        
        public static SyncStatus DeepCompareData(object data1, object data2)
        {
            // Compares the public instance properties of data1's runtime type one at a time and
            // returns DataDifferent at the first mismatch. Only primitives, strings, enums,
            // DateTime and the five listed list types are compared; values of any other type count
            // as equal. Two nulls give DataIdentical.
            SyncStatus ret = SyncStatus.Unknown;
            if (data1 == null && data2 == null)
            {
                ret = SyncStatus.DataIdentical;
            }
            else
            {
                ret = SyncStatus.DataIdentical;
                Type entityType = data1.GetType();

                foreach (PropertyInfo propertyInfo in entityType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    // data2 is read through data1's property, so it must have that property,
                    // normally by being the same type.
                    var val1 = entityType.GetProperty(propertyInfo.Name).GetValue(data1, null);
                    var val2 = entityType.GetProperty(propertyInfo.Name).GetValue(data2, null);

                    // A null property value on data1 matches only a null value on data2.
                    if (val1 == null)
                    {
                        if (val2 != null)
                            return SyncStatus.DataDifferent;
                        continue;
                    }

                    if (val1.GetType().IsPrimitive)
                    {
                        // The values are boxed, so != compares references and the deciding test is
                        // Equals. Int 5 against int 5 is equal, but int 5 against long 5 differs
                        // because Equals also checks the type.
                        if (val1 != val2 && (val1 == null || !val1.Equals(val2)))
                            return SyncStatus.DataDifferent;
                    }
                    else
                    {
                        var tp = val1.GetType();

                        if (val1.GetType().IsEquivalentTo(typeof(string)))
                        {
                            // Strings compare by value and are case-sensitive; two nulls here
                            // cannot occur because a null val1 was handled above.
                            if ((val1 as string) != (val2 as string))
                                return SyncStatus.DataDifferent;
                        }
                        else if (val1.GetType().IsEnum)
                        {
                            if (!Equals(val1, val2))
                                return SyncStatus.DataDifferent;
                        }
                        else if (val1.GetType().IsEquivalentTo(typeof(DateTime)))
                        {
                            DateTime time1 = (DateTime)val1;
                            // Both times are rebuilt down to whole seconds, dropping milliseconds.
                            // So 10:00:00.100 and 10:00:00.900 match, but 10:00:00.900 and
                            // 10:00:01.000 do not.
                            DateTime time1x = new DateTime(time1.Year, time1.Month, time1.Day, time1.Hour, time1.Minute, time1.Second);
                            DateTime time2 = (DateTime)val2;
                            DateTime time2x = new DateTime(time2.Year, time2.Month, time2.Day, time2.Hour, time2.Minute, time2.Second);
                            if (DateTime.Compare(time1x, time2x) != 0)
                                return SyncStatus.DataDifferent;
                        }
                        else if (val1.GetType().IsEquivalentTo(typeof(List<Axis>)))
                        {
                            // List properties go to helpers that ignore element order by sorting
                            // on a key before pairing.
                            if (CompareAxisList(val1, val2) != SyncStatus.DataIdentical)
                                return SyncStatus.DataDifferent;
                        }
                        else if (val1.GetType().IsEquivalentTo(typeof(List<Teachpoint>)))
                        {
                            if (CompareCoordinateList(val1, val2) != SyncStatus.DataIdentical)
                                return SyncStatus.DataDifferent;
                        }
                        else if (val1.GetType().IsEquivalentTo(typeof(List<AxisLocation>)))
                        {
                            if (CompareAxisLocation(val1, val2) != SyncStatus.DataIdentical)
                                return SyncStatus.DataDifferent;
                        }
                        else if (val1.GetType().IsEquivalentTo(typeof(List<Transducer>)))
                        {
                            if (CompareTransducerList(val1, val2) != SyncStatus.DataIdentical)
                                return SyncStatus.DataDifferent;

                        }
                        else if (val1.GetType().IsEquivalentTo(typeof(List<IOPort>)))
                        {
                            if (CompareIOPortList(val1, val2) != SyncStatus.DataIdentical)
                                return SyncStatus.DataDifferent;
                        }
                    }
                }
            }

            return ret;
        }
        
        private static SyncStatus CompareIOPortList(object data1, object data2)
        {
            // Requires equal counts, sorts both lists by ID and pairs them by position, checking
            // each pair with DeepCompareData. IDs [2,1] against [1,2] pair 1 with 1 and 2 with 2,
            // so they can be identical. OrderBy is stable, so duplicate IDs pair in their original
            // order.
            var firstList = data1 as List<IOPort>;
            var secondList = data2 as List<IOPort>;            

            if (firstList.Count == secondList.Count)
            {
                var sorted = firstList.OrderBy(x => x.ID).Zip(secondList.OrderBy(x => x.ID), (x, y) => Tuple.Create(x, y));
                foreach (var s in sorted)
                {
                    if (DeepCompareData(s.Item1, s.Item2) != SyncStatus.DataIdentical)
                    {
                        return SyncStatus.DataDifferent;
                    }
                }
                return SyncStatus.DataIdentical;
            }
            else
            {
                return SyncStatus.DataDifferent;
            }
        }

        private static SyncStatus CompareTransducerList(object data1, object data2)
        {
            // Same procedure as CompareIOPortList, but elements are paired by Name.
            var firstList = data1 as List<Transducer>;
            var secondList = data2 as List<Transducer>;

            if (firstList.Count == secondList.Count)
            {
                var sorted = firstList.OrderBy(x => x.Name).Zip(secondList.OrderBy(x => x.Name), (x, y) => Tuple.Create(x, y));
                foreach (var s in sorted)
                {
                    if (DeepCompareData(s.Item1, s.Item2) != SyncStatus.DataIdentical)
                    {
                        return SyncStatus.DataDifferent;
                    }
                }
                return SyncStatus.DataIdentical;
            }
            else
            {
                return SyncStatus.DataDifferent;
            }
        }

        private static SyncStatus CompareAxisLocation(object data1, object data2)
        {
            // Same procedure as CompareIOPortList, but elements are paired by AxisName.
            var firstList = data1 as List<AxisLocation>;
            var secondList = data2 as List<AxisLocation>;

            if (firstList.Count == secondList.Count)
            {
                var sorted = firstList.OrderBy(x => x.AxisName).Zip(secondList.OrderBy(x => x.AxisName), (x, y) => Tuple.Create(x, y));
                foreach (var s in sorted)
                {
                    if (DeepCompareData(s.Item1, s.Item2) != SyncStatus.DataIdentical)
                    {
                        return SyncStatus.DataDifferent;
                    }
                }
                return SyncStatus.DataIdentical;
            }
            else
            {
                return SyncStatus.DataDifferent;
            }
        }

        private static SyncStatus CompareCoordinateList(object data1, object data2)
        {
            // Same procedure as CompareIOPortList, but Teachpoint elements are paired by Name.
            var firstList = data1 as List<Teachpoint>;
            var secondList = data2 as List<Teachpoint>;

            if (firstList.Count == secondList.Count)
            {
                var sorted = firstList.OrderBy(x => x.Name).Zip(secondList.OrderBy(x => x.Name), (f, s) => new Tuple<Teachpoint, Teachpoint>(f,s));
                foreach (var s in sorted)
                {
                    if (DeepCompareData(s.Item1, s.Item2) != SyncStatus.DataIdentical)
                    {
                        return SyncStatus.DataDifferent;
                    }
                }
                return SyncStatus.DataIdentical;
            }
            else
            {
                return SyncStatus.DataDifferent;
            }
        }

        private static SyncStatus CompareAxisList(object data1, object data2)
        {
            // Same procedure as CompareIOPortList, pairing Axis elements by ID.
            var firstList = data1 as List<Axis>;
            var secondList = data2 as List<Axis>;

            if (firstList.Count == secondList.Count)
            {
                var sorted = firstList.OrderBy(x => x.ID).Zip(secondList.OrderBy(x => x.ID), (f, s) => new Tuple<Axis, Axis>(f, s));
                foreach (var s in sorted)
                {
                    if (DeepCompareData(s.Item1, s.Item2) != SyncStatus.DataIdentical)
                    {
                        return SyncStatus.DataDifferent;
                    }
                }
                return SyncStatus.DataIdentical;
            }
            else
            {
                return SyncStatus.DataDifferent;
            }
        }

        /// <summary>
        /// Meant to be called on InstrumentState object in order to find the internal objects that need to be serialized and
        /// zipped - hints at the 'ZippedDataAttribute in the object
        /// </summary>
        public static List<object> GetObjectsWithZipAttribute(object obj)
        {
            var objects = new List<object>();

            Type objectType = obj.GetType();
            PropertyInfo[] properties = objectType.GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                // The ZippedDataAttribute is looked for on the property's type, not on the
                // property itself, and inherited attributes count.
                object[] attrs = prop.PropertyType.GetCustomAttributes(typeof(ZippedDataAttribute), true);
                if (attrs.Length > 0)
                {
                    // Reads the property with a null target, that is, as a static property.
                    // GetObjectsWithZipAttributeNonStatic reads it from obj instead. Only DataBase
                    // values are kept.
                    object val = prop.GetValue(null, null);
                    if(val is DataBase)
                    {
                        objects.Add(val);
                    }
                }
            }
            return objects;
        }

        /// <summary>
        /// Meant to be called on InstrumentState object in order to find the internal objects/ DataBase objects that need to be serialized and
        /// zipped - hints at the 'ZippedDataAttribute in the object. 
        /// Returns an empty list if no internal objects are found with the given attribute.
        /// </summary>
        public static List<object> GetObjectsWithZipAttributeNonStatic(object obj)
        {
            var objects = new List<object>();

            Type objectType = obj.GetType();
            PropertyInfo[] properties = objectType.GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                // Same attribute test as GetObjectsWithZipAttribute, but values are read from the
                // instance obj.
                object[] attrs = prop.PropertyType.GetCustomAttributes(typeof(ZippedDataAttribute), true);
                if (attrs.Length > 0)
                {
                    var val = prop.GetValue(obj);
                    // Null values fail the `is` test, so unset properties are left out rather than
                    // added as null.
                    if (val is DataBase)
                    {
                        objects.Add(val);
                    }
                }
            }
            return objects;
        }

        public static List<object> GetObjectsWithGivenExtension(string configDataDirectory, Type objectType, string extension, string overrideFileName = "")
        {
            var result = new List<object>();
            // The archive defaults to config.zip. The extension and type go unchanged to
            // ExtractObjects, whose list replaces the empty one created above.
            string zipFile = GetDatabaseFilePath(configDataDirectory, overrideFileName);

            result = Data.ZipTools.ExtractObjects(zipFile, _password, extension, objectType);
            return result;
        }

        #region Seek, Set and get Keys.. 
        public List<string> GetKeys()
        {
                // Returns the stored list instance itself, so changes the caller makes to it
                // change this object's keys. It is null before SetKeys.
                return _keys;
        }

        public void SetKeys(List<string> keys)
        {
            // Stores the caller's list reference; no copy is made.
            _keys = keys;
        }
        #endregion

        /// <summary>
        /// Static root for key verification, read by VerifyKeys, VerifyKeysOfGivenObject,
        /// CreateMasterKeyList and GetKeyValues. It must be assigned before those run and is shared
        /// by all instances.
        /// </summary>
        public static object ParentObject { get; set; }

        /// <summary>
        /// XmlIgnore keeps it out of the stored XML; the constructor sets it to false.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public bool ClientInitializedData { get; set; }

        /// <summary>
        /// Stored as an XML attribute. ShallowCompareData compares it exactly when SyncIDs are
        /// equal, and DeepCompareData compares it to the second.
        /// </summary>
        [Browsable(false), DataMember, XmlAttribute("DateModified"), Description("Date table modified")]
        public virtual DateTime DateModified { get; set; }

        /// <summary>
        /// In ShallowCompareData the higher SyncID wins regardless of DateModified.
        /// </summary>
        [Browsable(false), DataMember, XmlAttribute("SyncID"), Description("Synchronization ID for insuring records are at the correct revision")]
        public int SyncID { get; set; }

        /// <summary>
        /// Getter-only with no initializer, so the base value is null unless a derived class
        /// overrides it.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public virtual string Filename { get; }

        //Note this is the extension given to the file when it is stored in the zip file.
        [Browsable(false), XmlIgnore]
        public virtual string Extension { get; set; }

        /// <summary>
        /// The constructor sets this to "Hardware"; XmlIgnore keeps it out of the stored XML.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public virtual string ImmediateDirectory { get; set; }

        [Browsable(false), XmlIgnore]
        public Type ObjectType { get; set; }       

        
        /// <summary>
        /// A plain StringWriter reports UTF-16 as its Encoding, and XmlSerializer writes that into
        /// the XML declaration. This override makes the declaration say utf-8, while the text
        /// itself still builds up in the StringBuilder.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public Utf8StringWriter(StringBuilder sb) : base(sb) { }
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
