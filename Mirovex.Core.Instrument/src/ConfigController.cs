/*
 * Loading builds a complete AllHardwareData from the configuration folder and initializes each
 * zip-backed object in it. Only then does it replace _data, so callers see either the old set or
 * the new one. Reads go straight to _data through the properties or the Get methods, and lookups
 * by name are handed to the parameter objects. Changes to configuration objects are written
 * through Store, which initializes the object, puts it in _data, resets _data's cache and rewrites
 * that object's zip entry. Whole objects can also travel as XML, found by their type name through
 * FindObjectProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Instrument
{
    /// <summary>
    /// Holds the instrument's configuration objects (AllHardwareData), loaded from and saved to
    /// the configuration folder's config.zip by DataBase (entries Hardware/&lt;Type&gt;.cfg).
    /// Every setter stores the object it changed.
    /// </summary>
    public class ConfigController : IConfigController
    {
        /// <summary>
        /// Replaced as a whole by InitializeConfigurations; setters change it in place.
        /// </summary>
        private AllHardwareData _data = new AllHardwareData();
        /// <summary>
        /// Set only after a complete load, so a first load that throws leaves it false.
        /// </summary>
        private bool _initialized;

        public ConfigController(CoreLogger logger, string configDirectory, bool simulation)
        {
            Logger = logger;
            ConfigDirectory = configDirectory;
            Simulation = simulation;
        }

        public CoreLogger Logger { get; }
        public string ConfigDirectory { get; }
        public bool Simulation { get; set; }

        public AxisParameters AxisParameters => _data.AxisParameters;
        public IOParameters IOParameters => _data.IOParameters;
        public IONodeParameters IONodeParameters => _data.IONodeParameters;
        public FluidicsPneumaticsIO FluidicsPneumaticsIO => _data.FluidicsPneumaticsIO;
        public TahoeIOParameters TahoeIOParameters => _data.TahoeIOParameters;
        public SystemBoardParameters SystemBoardParameters => _data.SystemBoardParameters;
        public TeachpointParameters TeachpointParameters => _data.TeachpointParameters;
        public PathParameters PathParameters => _data.PathParameters;

        /// <summary>
        /// Shortcut used by the serialized setters and the XML forms.
        /// </summary>
        public static T FromXMLString<T>(string xml) => CoreHelper.FromXMLString<T>(xml);

        #region Loading and saving

        public bool InitializeConfigurations(bool forceInit)
        {
            // Loads once, unless forceInit asks for a reload.
            if (!_initialized || forceInit)
            {
                // Loaded into a new object and swapped in only after each object is initialized,
                // so a load that throws leaves the previous data in place.
                var data = new AllHardwareData();
                data.LoadAllHardwareData(ConfigDirectory);
                foreach (DataBase obj in DataBase.GetObjectsWithZipAttributeNonStatic(data))
                {
                    obj.Init();
                }
                _data = data;
                _initialized = true;
            }
            // True whenever nothing throws, whether or not a reload took place.
            return true;
        }

        /// <summary>
        /// Reports whether a load has completed, not whether the data file exists.
        /// </summary>
        public bool IsCoreServerInitialized() => _initialized;

        /// <summary>
        /// Checks only that the database file exists, not what it holds.
        /// </summary>
        public bool IsAllDataDownloaded() => System.IO.File.Exists(DataBase.GetDatabaseFilePath(ConfigDirectory));

        public List<string> GetListOfConfigurationDataObjectNames() => _data.GetListOfConfigurationDataObjectNames();

        private System.Reflection.PropertyInfo FindObjectProperty(string objectName)
        {
            // Drops any namespace part: "A.B.AxisParameters" becomes "AxisParameters". A name
            // without a dot is used whole, since LastIndexOf then gives -1.
            string name = objectName.Substring(objectName.LastIndexOf('.') + 1);
            // Matches the property's type name, not the property's own name, and only among
            // DataBase types.
            var prop = typeof(AllHardwareData).GetProperties().FirstOrDefault(p => p.PropertyType.Name == name && typeof(DataBase).IsAssignableFrom(p.PropertyType));
            if (prop == null)
            {
                throw new CoreException(ErrorCode.DATA_BASE_OBJ_INVALID, SubsystemCode.CONFIG_SYSTEM, "Unknown configuration object: " + objectName);
            }
            return prop;
        }

        /// <summary>
        /// Serializes the object currently held, found by its type name.
        /// </summary>
        public string GetSerializedDataObject(string longObjectName) => DataBase.Serialize(FindObjectProperty(longObjectName).GetValue(_data));

        public bool DownloadConfigDataToObject(string objectName, string serializedDataObject)
        {
            var prop = FindObjectProperty(objectName);
            // The XML is read as the property's own type and assigned through reflection; XML that
            // yields null makes Store return false and change nothing.
            return Store((DataBase)CoreHelper.FromXMLString(serializedDataObject, prop.PropertyType), obj => prop.SetValue(_data, obj));
        }

        /// <summary>
        /// Puts the object in place and writes it into config.zip, keeping the other entries.
        /// </summary>
        private bool Store<T>(T obj, Action<T> assign) where T : DataBase
        {
            if (obj == null)
            {
                // Nothing is stored and _data is left as it was.
                return false;
            }
            // Init runs before the object becomes visible in _data.
            obj.Init();
            // A null assign is for objects already changed in place inside _data.
            assign?.Invoke(obj);
            // Reset after every change, so nothing cached from the previous object remains.
            _data.ResetCache();
            // Written after the change in memory, so if the write throws, _data already holds the
            // new object.
            DataBase.UpdateZipWithGivenObjects(new List<object> { obj }, ConfigDirectory);
            return true;
        }

        #endregion

        #region Getters

        public FdmlParameters GetFdmlParameters() => _data.FdmlParameters;
        public DataTriggers GetDataTriggers() => _data.DataTriggers;
        /// <summary>
        /// Looked up by name inside DataTriggers.
        /// </summary>
        public DataTrigger GetDataTrigger(string name) => _data.DataTriggers.GetTrigger(name);
        public AxisParameters GetAxisParameters() => _data.AxisParameters;
        public IOParameters GetIOParameters() => _data.IOParameters;
        public TahoeIO GetTahoeIOController() => _data.TahoeIOParameters.TahoeIOController;
        public IONodeParameters GetIONodeParameters() => _data.IONodeParameters;
        public IOPeripheralParameters GetIOPeripheralParameters() => _data.IOPeripheralParameters;
        public PathParameters GetPathParameters() => _data.PathParameters;
        public RFModuleParameters GetRFModuleParameters() => _data.RFModuleParameters;
        public TeachpointParameters GetTeachpointParameters() => _data.TeachpointParameters;
        public TransducerParameters GetTransducerParameters() => _data.TransducerParameters;
        public SystemBoardParameters GetSystemBoardParameters() => _data.SystemBoardParameters;
        public FluidicsController GetFluidicsController() => _data.FluidicsPneumaticsIO.FluidicsController;
        public List<LeakSensor> GetLeakSensors() => _data.GetLeakSensors();
        public List<IOPort> GetIOPorts() => _data.GetIOPorts();
        public InstrumentEventTriggerParameters GetInstrumentEventTriggerParameters() => _data.InstrumentEventTriggerParameters;
        public ProductEventTriggerParameters GetProductEventTriggerParameters() => _data.ProductEventTriggerParameters;
        public VersionParameters GetVersionParameters() => _data.VersionParameters;

        public Axis GetAxis(string name) => _data.AxisParameters.GetAxis(name);
        public Axis GetAxisByAddress(NodeAddress address) => _data.AxisParameters.GetAxisByAddress(address);
        public Dictionary<string, Axis> GetAxisNameMap() => _data.AxisParameters.GetAxisNameMap();

        /// <summary>
        /// The axis that carries the given coordinate: the configured axis of that name.
        /// </summary>
        public string GetSourceTransducerAxisName(string coordintateName)
        {
            // Returns the configured axis's own name for the coordinate, and throws rather than
            // return null when no axis has that name.
            return GetAxis(coordintateName)?.Name ?? throw new CoreException(ErrorCode.ConfigAxisNameNotFoundForCard, SubsystemCode.CONFIG_SYSTEM, "Axis not found: " + coordintateName);
        }

        /// <summary>
        /// Goes through _data.DataCache, built from the IO, IO node and fluidics parameters.
        /// </summary>
        public IOPort GetIOPort(string name) => _data.DataCache.GetIOPorts(_data.IOParameters, _data.IONodeParameters, _data.FluidicsPneumaticsIO).GetPeripheral(name);

        public PeripheralCache<LeakSensor> GetLeakSensorPeripheralCache() => _data.GetLeakSensorPeripherals();

        public LeakSensor GetLeakSensor(string sensorName, out NodeAddress nodeAddress, out bool stubbed) => _data.GetLeakSensor(sensorName, out nodeAddress, out stubbed);

        public IOPeripheral GetIOPeripheralOfTypeByName(IOPeripheralType type, string name)
        {
            // Null when the peripheral list is missing or no peripheral has both that type and
            // that name.
            return _data.IOPeripheralParameters.IOPeripherals?.Find(x => x.IOPeripheralType == type && x.Name == name);
        }

        /// <summary>
        /// Searches only LED_ARRAY peripherals.
        /// </summary>
        public IOPeripheral GetStatusLight(string name) => GetIOPeripheralOfTypeByName(IOPeripheralType.LED_ARRAY, name);

        /// <summary>
        /// The address configured for the status light of that peripheral's name.
        /// </summary>
        public NodeAddress GetStatusLightNodeAddress(IOPeripheral statusLight) => GetStatusLight(statusLight.Name)?.Address;

        public Teachpoint GetTeachpoint(string tpName) => _data.TeachpointParameters.GetTeachpoint(tpName);

        public List<string> GetTeachpointNames() => _data.TeachpointParameters.Points.Select(x => x.Name).ToList();

        /// <summary>
        /// ToDictionary throws ArgumentException when two teachpoints share a name.
        /// </summary>
        public Dictionary<string, Teachpoint> GetTeachpointNameMap() => _data.TeachpointParameters.Points.ToDictionary(x => x.Name);

        public PathDefinition GetPathByName(string name) => _data.PathParameters.GetPathDefinition(name);

        public PathDefinition GetPath(string fromTeach, string toTeach, string qualifier)
        {
            // The first path that matches all three; null when none does.
            return _data.PathParameters.PathDefinitions.Find(x => x.FromTeachpointName == fromTeach && x.ToTeachpointName == toTeach && x.Qualifier == qualifier);
        }

        public List<string> GetPathsForStartAndEndTeachpoints(string fromTeach, string toTeach)
        {
            // Qualifiers of every path between the two teachpoints; empty when there are none.
            return _data.PathParameters.PathDefinitions.Where(x => x.FromTeachpointName == fromTeach && x.ToTeachpointName == toTeach).Select(x => x.Qualifier).ToList();
        }

        #endregion

        #region Setters

        public bool SetAxisParameters(AxisParameters axisParameters) => Store(axisParameters, x => _data.AxisParameters = x);
        public bool SetIOParameters(IOParameters ioParameters) => Store(ioParameters, x => _data.IOParameters = x);
        public bool SetIONodeParameters(IONodeParameters ioNodeParameters) => Store(ioNodeParameters, x => _data.IONodeParameters = x);
        public bool SetIOPeripheralParameters(IOPeripheralParameters ioPeripheralParameters) => Store(ioPeripheralParameters, x => _data.IOPeripheralParameters = x);

        /// <summary>
        /// Deserializes, then stores through the same setter as the object form.
        /// </summary>
        public bool SetSerializedAxisParameters(string serializedParameters) => SetAxisParameters(FromXMLString<AxisParameters>(serializedParameters));
        public bool SetSerializedIOParameters(string serializedParameters) => SetIOParameters(FromXMLString<IOParameters>(serializedParameters));
        public bool SetSerializedIONodeParameters(string serializedParameters) => SetIONodeParameters(FromXMLString<IONodeParameters>(serializedParameters));
        public bool SetSerializedIOPeripheralParameters(string serializedParameters) => SetIOPeripheralParameters(FromXMLString<IOPeripheralParameters>(serializedParameters));
        /// <summary>
        /// These go straight to Store; when deserializing yields null, _data stays unchanged and
        /// the result is false.
        /// </summary>
        public bool SetSerializedPathParameters(string serializedParameters) => Store(FromXMLString<PathParameters>(serializedParameters), x => _data.PathParameters = x);
        public bool SetSerializedTransducerParameters(string serializedParameters) => Store(FromXMLString<TransducerParameters>(serializedParameters), x => _data.TransducerParameters = x);
        public bool SetSerializedSystemBoardParameters(string serializedParameters) => Store(FromXMLString<SystemBoardParameters>(serializedParameters), x => _data.SystemBoardParameters = x);
        public bool SetSerializedVersionParameters(string serializedParameters) => Store(FromXMLString<VersionParameters>(serializedParameters), x => _data.VersionParameters = x);
        public bool SetSerializedTeachpointParameters(string xml) => Store(FromXMLString<TeachpointParameters>(xml), x => _data.TeachpointParameters = x);
        public bool SetSerializedDataTriggers(string serializedParameters) => Store(FromXMLString<DataTriggers>(serializedParameters), x => _data.DataTriggers = x);
        public bool SetSerializedFdmlParameters(string serializedParameters) => Store(FromXMLString<FdmlParameters>(serializedParameters), x => _data.FdmlParameters = x);

        public bool SetTeachpoint(Teachpoint tp)
        {
            // Changed in place, then the whole TeachpointParameters is stored; assign is null
            // because the object is already the one in _data.
            _data.TeachpointParameters.SetTeachpoint(tp);
            return Store(_data.TeachpointParameters, null);
        }

        public bool SetTeachpointFromXml(string xml) => SetTeachpoint(FromXMLString<Teachpoint>(xml));

        public bool RemoveTeachpoint(string tpName)
        {
            // Every teachpoint of that name is removed; when there is none, this throws and
            // nothing is written.
            if (_data.TeachpointParameters.Points.RemoveAll(x => x.Name == tpName) == 0)
            {
                throw new CoreException(ErrorCode.Teachpoint_not_found, SubsystemCode.CONFIG_SYSTEM, "Teachpoint not found: " + tpName);
            }
            return Store(_data.TeachpointParameters, null);
        }

        /// <summary>
        /// Replaces the path of the same qualifier, or adds it.
        /// </summary>
        public bool SetPath(PathDefinition pd)
        {
            // Matched on Qualifier alone, so a stored path with the same qualifier is replaced
            // even when it joins other teachpoints; the new one goes at the end of the list.
            _data.PathParameters.PathDefinitions.RemoveAll(x => x.Qualifier == pd.Qualifier);
            _data.PathParameters.PathDefinitions.Add(pd);
            return Store(_data.PathParameters, null);
        }

        public bool SetPathFromXml(string xml) => SetPath(FromXMLString<PathDefinition>(xml));

        public bool RemovePath(string qualifier)
        {
            // Removes every path with that qualifier; when none is found, this throws before
            // anything is written.
            if (_data.PathParameters.PathDefinitions.RemoveAll(x => x.Qualifier == qualifier) == 0)
            {
                throw new CoreException(ErrorCode.Invalid_path, SubsystemCode.CONFIG_SYSTEM, "Path not found: " + qualifier);
            }
            return Store(_data.PathParameters, null);
        }

        public bool SetWriteLogToConsole(bool writeToConsole)
        {
            // A process-wide logger setting; nothing is written to the configuration.
            CoreLogger.WriteToConsole = writeToConsole;
            return true;
        }

        public bool SetAllLogLevels(string levelString)
        {
            // Case-insensitive, so "info" gives LogLevel.Info, and Enum.TryParse also accepts a
            // numeric string. An unknown name returns false and leaves the levels unchanged.
            if (!Enum.TryParse(levelString, true, out LogLevel level))
            {
                return false;
            }
            CoreLogger.SetAllLogLevels(level);
            return true;
        }

        #endregion
    }
}
