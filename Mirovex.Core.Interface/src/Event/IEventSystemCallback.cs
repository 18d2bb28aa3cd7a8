using System.Collections.Generic;
using System.ServiceModel;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Interface.Event
{
    /// <summary>
    /// Event system callback interface.
    /// </summary>
    [ServiceContract()]
    public interface IEventSystemCallback
    {
        /// <summary>
        /// Called when main status updated
        /// </summary>
        /// <param name="message"></param>
        [OperationContract]
        void OnStatusUpdate(string message);
        
        /// <summary>
        /// Called when new data were generated 
        /// </summary>
        /// <param name="identifierID"></param>
        /// <param name="type"></param>
        /// <param name="args"></param>
        /// <param name="BulkData"></param>
        [OperationContract]
        void OnDataReady(string identifierID, BulkDataType type, object[] args, string BulkData);

        /// <summary>
        /// Called when queried DigitalInput line state changed
        /// </summary>
        /// <param name="dioState"> Dictionary, where Key is the name of DigitalInput </param>
        [OperationContract]
        void OnDIOState(Dictionary<string, bool> dioState);
        
        /// <summary>
        /// Called with certain interval to notify that client is still there
        /// </summary>
        [OperationContract]
        void OnHeartbeat();
    }
}
