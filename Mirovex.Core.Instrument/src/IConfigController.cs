/*
 * Declares two general-purpose delegate types and a configuration controller contract that extends
 * IConfigCoreServer with a CoreLogger and setters, each taking serialized or XML text and
 * returning a bool result.
 */
using System.ServiceModel;

using Mirovex.Core.Interface;

using Mirovex.Core.NLog;
using Mirovex.Core.Interface.Data;

namespace Mirovex.Core.Instrument
{
    public delegate void GenericDelegate();
    public delegate void GenericDelegate<T>(T t);

    public interface IConfigController : IConfigCoreServer
    {
        CoreLogger Logger { get; }

        bool SetSerializedDataTriggers(string serializedParameters);

        /// <summary>
        /// Set FDML channel parameters
        /// </summary>
        bool SetSerializedFdmlParameters(string serializedParameters);

        bool SetAllLogLevels(string levelString);

        bool SetPathFromXml(string xml);

        bool SetSerializedIONodeParameters(string serializedParameters);

        bool SetTeachpointFromXml(string xml);
    }
}
