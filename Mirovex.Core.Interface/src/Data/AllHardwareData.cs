/*
 * Holds every hardware configuration section as a property and loads or saves them as a set.
 * LoadAllHardwareData and BuildZipDataToSave both walk the public properties by reflection. They
 * act only on properties whose declared type carries ZippedDataAttribute and whose value is a
 * DataBase. Loading replaces each such section with the object read from the zip, and saving maps
 * a derived file name to the serialized text. Each failure is collected, and all of them are
 * thrown together as one exception at the end. Leak sensor, analog output and IO port lookups go
 * through a lazily built HardwareDataCache, which loading resets before it starts and again after
 * it succeeds, so cached results never point at replaced sections.
 */
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AllHardwareData : DataBase
    {
        /// <summary>
        /// Backing field for DataCache. It is created on first read if nothing has been assigned
        /// yet.
        /// </summary>
        private HardwareDataCache _dataCache;
        [DataMember]
        public AxisParameters AxisParameters { get; set; }
        [DataMember]
        public IOParameters IOParameters { get; set; }
        [DataMember]
        public IONodeParameters IONodeParameters { get; set; }
        [DataMember]
        public FluidicsPneumaticsIO FluidicsPneumaticsIO { get; set; }

        [ParentNode("Tahoe IO", 37)]
        [DataMember]
        public TahoeIOParameters TahoeIOParameters { get; set; }

        [DataMember]
        public TeachpointParameters TeachpointParameters { get; set; }
        [DataMember]
        [DrillDown]
        public RFModuleParameters RFModuleParameters { get; set; }
        [DataMember]
        public TransducerParameters TransducerParameters { get; set; }
        [DataMember]
        public SystemBoardParameters SystemBoardParameters { get; set; }
        [DataMember]
        public InstrumentEventTriggerParameters InstrumentEventTriggerParameters { get; set; }
        [DataMember]
        public ProductEventTriggerParameters ProductEventTriggerParameters { get; set; }

        [ParentNode("Version", 21)]
        [DataMember]
        public VersionParameters VersionParameters { get; set; }
        [DataMember]
        public PathParameters PathParameters { get; set; }
        [DataMember]
        [ParentNode("Bubbler", 24)]
        public Bubbler Bubbler { get; set; }

        /// <summary>
        /// Unlike the other sections, the constructor does not create this one, so it stays null
        /// until it is assigned or deserialized.
        /// </summary>
        [DataMember]
        public HardwareData.Parameters HALTCounter { get; set; }
        [DataMember]
        public FdmlParameters FdmlParameters { get; set; }
        [DataMember]
        public DataTriggers DataTriggers { get; set; }

        /// <summary>
        /// The constructor sets this to 1.0.
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Amount of time to delay after enabline the MS charging cone")]
        public double EnableChargingConeVoltageDelaySec { get; set; }

        [DataMember]
        public IOPeripheralParameters IOPeripheralParameters { get; set; }
        /// <summary>
        /// Kept out of XML because it only holds lookups derived from the other sections. The
        /// private setter is used by the constructor and by ResetCache.
        /// </summary>
        [XmlIgnore]
        public HardwareDataCache DataCache
        {
            get
            {
                if (_dataCache == null)
                {
                    _dataCache = new HardwareDataCache();
                }
                return _dataCache;
            }
            private set
            {
                _dataCache = value;
            }
        }
        /// <summary>
        /// Creates a default instance of every section except HALTCounter, so lookups work before
        /// anything is loaded. LoadAllHardwareData later replaces the zipped sections with loaded
        /// objects.
        /// </summary>
        public AllHardwareData()
        {
            AxisParameters = new AxisParameters();
            IOParameters = new IOParameters();
            IONodeParameters = new IONodeParameters();
            TahoeIOParameters = new TahoeIOParameters();
            RFModuleParameters = new RFModuleParameters();
            TransducerParameters = new TransducerParameters();
            SystemBoardParameters = new SystemBoardParameters();
            Bubbler = new Bubbler();
            FluidicsPneumaticsIO = new FluidicsPneumaticsIO();
            InstrumentEventTriggerParameters = new InstrumentEventTriggerParameters();
            ProductEventTriggerParameters = new ProductEventTriggerParameters();
            VersionParameters = new VersionParameters();
            TeachpointParameters = new TeachpointParameters();
            PathParameters = new PathParameters();
            FdmlParameters = new FdmlParameters();
            DataTriggers = new DataTriggers();
            IOPeripheralParameters = new IOPeripheralParameters();
            DataCache = new HardwareDataCache();
            EnableChargingConeVoltageDelaySec = 1.0;
        }
        /// <summary>
        /// Loads each zipped section from baseDirectory and passes overrideFileName through to
        /// DeserializeMeFromZip. A failure in one section is recorded and the loop moves on, so the
        /// other sections still load.
        /// </summary>
        public void LoadAllHardwareData(string baseDirectory, string overrideFileName = "")
        {
            ResetCache();

            var zippedObjects = GetObjectsWithZipAttributeNonStatic(this);
            // Appends the platform separator, so "cfg" becomes "cfg\" on Windows, ready for a file
            // name to be joined on.
            var localPath = baseDirectory + Path.DirectorySeparatorChar.ToString();
            List<string> errorMsgs = new List<string>();

            var hardwareType = GetType();
            var hardwareDataProperties = hardwareType.GetProperties();

            foreach (var obj in hardwareDataProperties)
            {
                try
                {
                    // The attribute is looked up on the property's type, with inheritance, not on
                    // the property itself. IOPeripheralParameters qualifies this way because its
                    // class is marked [ZippedData].
                    var att = obj.PropertyType.GetCustomAttributes(typeof(ZippedDataAttribute), true);
                    if (att.Length > 0)
                    {
                        var getVal = obj.GetValue(this);
                        
                        // A section that is null, or is not a DataBase, is skipped and keeps its
                        // current value.
                        if (getVal is DataBase)
                        {
                            
                            var data = getVal as DataBase;
                            var zipContent = data.ToString();
                            // Only the text after the last '.' of ToString goes to CreateFileName.
                            // For example, "A.B.Bubbler" gives "Bubbler". With no '.', LastIndexOf
                            // returns -1, so nothing is removed and the whole string is used.
                            string fileName = CreateFileName(zipContent.Remove(0, zipContent.ToString().LastIndexOf(".") + 1));
                            getVal = (DataBase) (data.DeserializeMeFromZip(localPath, fileName, overrideFileName));
                            obj.SetValue(this, getVal);
                        }
                    }
                }
                catch (CoreException cex)
                {
                    // CoreException messages carry their code, for example "Error code 5, msg", so
                    // the combined error still shows which code failed.
                    errorMsgs.Add(string.Format("Error code {0}, {1}", cex.Code, cex.Message));
                }
                catch (Exception ex)
                {
                    errorMsgs.Add(ex.Message);                    
                }
            }
                     
            /// its possible these may be null if the configuration did not have a node for this.
            /// because we will try to write the config back out we don't want to burn time in 
            /// the aggregation loop for nodes not supported.  
            if( Bubbler == null)
            {
                // A section that is still null gets a default instance with Init called on it, so
                // the configuration written back out contains that node.
                Bubbler = new Bubbler();
                Bubbler.Init();
            }
            if( FluidicsPneumaticsIO == null)
            {
                FluidicsPneumaticsIO = new FluidicsPneumaticsIO();
                FluidicsPneumaticsIO.Init();
            }
            if( IONodeParameters == null)
            {
                IONodeParameters = new IONodeParameters();
                IONodeParameters.Init();
            }
            if (TahoeIOParameters == null)
            {
                TahoeIOParameters = new TahoeIOParameters();
                TahoeIOParameters.Init();
            }
            if( IOPeripheralParameters == null)
            {
                IOPeripheralParameters = new IOPeripheralParameters();
                IOPeripheralParameters.Init();
            }

            // The errors are joined as "Error loading a, b, c". The defaults above are filled in
            // before this throw, so sections are non-null even when loading fails. The final
            // ResetCache runs only on success.
            if (errorMsgs.Count > 0)
            {
                var error = "Error loading " + errorMsgs[0];
                for (int i = 1; i < errorMsgs.Count; i++)
                {
                    error += ", " + errorMsgs[i];
                }
                throw new Exception(error);
            }
            /// We want to make sure we didn't cache an object that has changed underneath the cache object
            ResetCache();
        }
        /// <summary>
        /// Build the a dictionary of file names/data for serialization into zip file.  This function
        /// also provides a disaster recovery path for serialization issues, try/catching each individual
        /// serialization operation, building a complete message to return adds accurate messaging
        /// at the end of the function if any thing failed.
        /// </summary>
        public Dictionary<string, string> BuildZipDataToSave(string localPath, string overrideFileName)
        {
            var zippedObjects = GetObjectsWithZipAttributeNonStatic(this);

            List<string> errorMsgs = new List<string>();

            var hardwareType = GetType();
            var hardwareDataProperties = hardwareType.GetProperties();



            var fileMap = new Dictionary<string, string>();

            foreach (var obj in hardwareDataProperties)
            {
                try
                {
                    // Uses the same filter as loading: only properties whose type is marked
                    // ZippedData and whose value is a DataBase.
                    var att = obj.PropertyType.GetCustomAttributes(typeof(ZippedDataAttribute),true);
                    if (att.Length > 0)
                    {
                        var getVal = obj.GetValue(this);
                        if (getVal is DataBase)
                        {
                            var data = getVal as DataBase;
                            // Here the full ToString text goes to CreateFileName, while loading
                            // first strips everything up to the last '.'.
                            var fileName = CreateFileName(data.ToString());
                            // Dictionary.Add throws on a duplicate file name. That exception is
                            // caught below like any other serialization error.
                            fileMap.Add(fileName, Serialize(data));
                        }
                    }
                }
                catch (CoreException cex)
                {
                    errorMsgs.Add(string.Format("Error code {0}, {1}", cex.Code, cex.Message));
                }
                catch (Exception ex)
                {
                    errorMsgs.Add(ex.Message);
                }
            }

            // A failure in any section means no map is returned at all, only the combined "Error
            // serializing ..." exception.
            if (errorMsgs.Count > 0)
            {
                var error = "Error serializing " + errorMsgs[0];
                for (int i = 1; i < errorMsgs.Count; i++)
                {
                    error += ", " + errorMsgs[i];
                }
                throw new Exception(error);
            }

            return fileMap;
        }

        /// <summary>
        /// Create a list of LIS file names that will be saved in a configuration zip file.
        /// </summary>
        public List<string> GetListOfConfigurationDataObjectNames()
        {
            List<string> LIS = new List<string>();
            var zippedObjects = GetObjectsWithZipAttributeNonStatic(this);
            foreach ( var obj in zippedObjects)
            {
                // Each entry is the ToString text of an object returned by
                // GetObjectsWithZipAttributeNonStatic.
                LIS.Add( obj.ToString());
            }
            return LIS;
        }

        public override string ToString()
        {
            // The aggregate reports HardwareDirectory rather than a type name.
            return HardwareDirectory;
        }

        public void ResetCache()
        {
            // Discards every cached peripheral list, so the next DataCache lookup rebuilds from
            // the current sections.
            DataCache = new HardwareDataCache();
        }

        public PeripheralCache<LeakSensor> GetLeakSensorPeripherals()
        {
            // The fluidics controller is passed only when it exists and reports leak sensors.
            // Otherwise null goes in its place, alongside IONodeParameters.
            if( FluidicsPneumaticsIO.FluidicsController != null && FluidicsPneumaticsIO.FluidicsController.FluidicsHasLeakSensors )
            {
                return DataCache.GetLeaksSensors(FluidicsPneumaticsIO.FluidicsController, IONodeParameters);
            }
            else
            {
                return DataCache.GetLeaksSensors(null, IONodeParameters);
            }
        }

        public List<LeakSensor> GetLeakSensors()
        {
            var cache = GetLeakSensorPeripherals();
            // If the cache lookup yields null, this method returns null instead of a list.
            if (cache != null)
            {
                return GetLeakSensorPeripherals().GetPeripherals();
            }
            else
            {
                return null;
            }
        }

        public LeakSensor GetLeakSensor(string sensorName, out NodeAddress nodeAddress, out bool stubbed)
        {
            // nodeAddress and stubbed are filled by the peripheral cache's lookup of sensorName.
            return GetLeakSensorPeripherals().GetPeripheral(sensorName, out nodeAddress, out stubbed);
        }

        public AnalogOutput GetAnalogOutput(string analogOutputName)
        {
            // Analog outputs are resolved from IONodeParameters alone.
            return DataCache.GetAnalogOutputs( IONodeParameters).GetPeripheral(analogOutputName);
        }

        public List<IOPort> GetIOPorts()
        {
            // Returns null rather than an empty list when IOParameters is missing.
            if (IOParameters != null)
            {
                return DataCache.GetIOPorts(IOParameters, IONodeParameters, FluidicsPneumaticsIO).GetPeripherals();
            }
            else
            {
                return null;
            }
        }
    }
}
