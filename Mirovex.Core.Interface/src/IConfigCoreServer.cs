/*
 * Contract for reading and replacing a core server's configuration objects: axes, IO, paths,
 * teachpoints, transducers, boards, fluidics, triggers and version data. Most objects come in
 * typed get and set pairs, and many also have a setter that takes a serialized string, so a caller
 * can update the same object either from an instance or from text. Setters, removal calls,
 * initialization and the download and initialization state queries all report their outcome as a
 * bool.
 */
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.Interface.Data;
using System.Collections.Generic;

namespace Mirovex.Core.Interface
{
    public interface IConfigCoreServer
    {

        FdmlParameters GetFdmlParameters();

        DataTriggers GetDataTriggers();

        /// <summary>
        /// Identifies the target object by name and supplies its content as serialized text,
        /// reporting the outcome as a bool rather than returning the object.
        /// </summary>
        bool DownloadConfigDataToObject(string objectName, string serializedDataObject);

        AxisParameters GetAxisParameters();

        string GetSourceTransducerAxisName(string coordintateName);

        IOParameters GetIOParameters();

        TahoeIO GetTahoeIOController();

        IONodeParameters GetIONodeParameters();

        IOPeripheralParameters GetIOPeripheralParameters();

        List<string> GetListOfConfigurationDataObjectNames();

        /// <summary>
        /// Selects a path by start and end teachpoint names plus a qualifier;
        /// GetPathsForStartAndEndTeachpoints lists the candidates for the same pair.
        /// </summary>
        PathDefinition GetPath(string fromTeach, string toTeach, string qualifier);

        PathDefinition GetPathByName(string name);

        PathParameters GetPathParameters();

        List<string> GetPathsForStartAndEndTeachpoints(string fromTeach, string toTeach);

        RFModuleParameters GetRFModuleParameters();

        string GetSerializedDataObject(string longObjectName);

        Teachpoint GetTeachpoint(string tpName);

        List<string> GetTeachpointNames();

        TeachpointParameters GetTeachpointParameters();

        TransducerParameters GetTransducerParameters();

        SystemBoardParameters GetSystemBoardParameters();

        FluidicsController GetFluidicsController();

        List<LeakSensor> GetLeakSensors();

        List<IOPort> GetIOPorts();

        InstrumentEventTriggerParameters GetInstrumentEventTriggerParameters();

        ProductEventTriggerParameters GetProductEventTriggerParameters();

        VersionParameters GetVersionParameters();

        bool InitializeConfigurations(bool forceInit);

        bool IsAllDataDownloaded();

        bool IsCoreServerInitialized();

        /// <summary>
        /// Removes a path by qualifier, whereas GetPathByName looks one up by name.
        /// </summary>
        bool RemovePath(string qualifier);

        bool RemoveTeachpoint(string tpName);

        bool SetAxisParameters(AxisParameters axisParameters);

        bool SetIOParameters(IOParameters ioParameters);

        bool SetIONodeParameters(IONodeParameters ioNodeParameters);

        bool SetIOPeripheralParameters(IOPeripheralParameters ioPeripheralParameters);

        bool SetPath(PathDefinition pd);

        bool SetSerializedAxisParameters(string serializedParameters);

        bool SetSerializedIOParameters(string serializedParameters);

        bool SetSerializedIOPeripheralParameters(string serializedParameters);

        bool SetSerializedPathParameters(string serializedParameters);

        bool SetSerializedTransducerParameters(string serializedParameters);
 
        bool SetSerializedSystemBoardParameters(string serializedParameters);

        bool SetSerializedVersionParameters(string serializedParameters);

        bool SetTeachpoint(Teachpoint tp);

        bool SetWriteLogToConsole(bool writeToConsole);

        /// <summary>
        /// Unlike the other serialized setters, this parameter is named as XML text.
        /// </summary>
        bool SetSerializedTeachpointParameters(string xml);
        DataTrigger GetDataTrigger(string name);
    }

}
