using System;
using System.Collections.Generic;
using System.ServiceModel;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.IScript;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Interface.Event
{
    /// <summary>
    /// Event controller interface.
    /// Clients which want to receive events from the C#Server need to implement this interface.
    /// </summary>
    [ServiceContract]
    public interface IEventController
    {
        /// <summary>
        /// Called when system alert triggered
        /// </summary>
        /// <param name="alert"></param>
        [OperationContract]
        void OnAlert(Data.Alert alert);

        /// <summary>
        /// Called when log entry was added to event log
        /// </summary>
        /// <param name="logItems"></param>
        [OperationContract]
        void OnLogUpdate(List<LogItem> logItems);

        /// <summary>
        /// Called when main status updated
        /// </summary>
        /// <param name="message"></param>
        [OperationContract]
        void OnStatusUpdate(string message);

        /// <summary>
        /// Called when bulk data have been generated
        /// </summary>
        /// <param name="identifierID"></param>
        /// <param name="type"></param>
        /// <param name="args">can be anything</param>
        /// <param name="BulkData"></param>
        [OperationContract]
        void OnDataReady(string identifierID, BulkDataType type, List<object> args, string BulkData);

        /// <summary>
        ///     Notification on changes in DigitalInput'ss state of the IOController
        /// </summary>
        /// <param name="dioState">
        ///     Dictionary, where Key is the name of DigitalInput
        ///     (the name of DigitalInput is actually the name of corresponding DigitalOutput object, which imprinted on
        ///     the unit front panel).
        /// </param>
        [OperationContract]
        void OnDIOState(Dictionary<string, bool> dioState);

        /// <summary>
        /// Called when client calls SignalTheSoftTrigger method
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="args">can be anything</param>
        [OperationContract]
        void OnSoftTriggerPing(string ID, Object[] args);
        
        /// <summary>
        /// Called when client calls SignalTheSoftTrigger method
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="args">can be anything</param>
        [OperationContract]
        void OnSoftTriggerEject(string ID, Object[] args);

        /// <summary>
        /// On script start
        /// </summary>
        /// <param name="sri"></param>
        [OperationContract]
        void OnScriptStart(ScriptRunInfo sri);

        /// <summary>
        /// On script finish
        /// </summary>
        /// <param name="sri"></param>
        [OperationContract]
        void OnScriptEnd(ScriptRunInfo sri);
    }
}
