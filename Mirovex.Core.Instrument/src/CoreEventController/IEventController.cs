using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ServiceModel;

namespace Mirovex.Core.Instrument.CoreEventController
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CoreEventController.IEventController")]
    public interface IEventController
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnAlert", ReplyAction="http://tempuri.org/IEventController/OnAlertResponse")]
        void OnAlert(Mirovex.Core.Interface.Data.Alert alert);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnAlert", ReplyAction="http://tempuri.org/IEventController/OnAlertResponse")]
        System.Threading.Tasks.Task OnAlertAsync(Mirovex.Core.Interface.Data.Alert alert);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnLogUpdate", ReplyAction="http://tempuri.org/IEventController/OnLogUpdateResponse")]
        void OnLogUpdate(Mirovex.Core.NLog.LogItem logItem, System.Collections.Generic.List<Mirovex.Core.NLog.LogItem> logItems);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnLogUpdate", ReplyAction="http://tempuri.org/IEventController/OnLogUpdateResponse")]
        System.Threading.Tasks.Task OnLogUpdateAsync(Mirovex.Core.NLog.LogItem logItem, System.Collections.Generic.List<Mirovex.Core.NLog.LogItem> logItems);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnStatusUpdate", ReplyAction="http://tempuri.org/IEventController/OnStatusUpdateResponse")]
        void OnStatusUpdate(string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnStatusUpdate", ReplyAction="http://tempuri.org/IEventController/OnStatusUpdateResponse")]
        System.Threading.Tasks.Task OnStatusUpdateAsync(string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnDataReady", ReplyAction="http://tempuri.org/IEventController/OnDataReadyResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.NLog.LogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.NLog.LogLevel))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<Mirovex.Core.NLog.LogItem>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<object>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<string, bool>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<string>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.IScript.ScriptRunInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.Interface.Data.Alert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.Interface.Data.BulkDataType))]
        void OnDataReady(string identifierID, Mirovex.Core.Interface.Data.BulkDataType type, System.Collections.Generic.List<object> args, string BulkData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnDataReady", ReplyAction="http://tempuri.org/IEventController/OnDataReadyResponse")]
        System.Threading.Tasks.Task OnDataReadyAsync(string identifierID, Mirovex.Core.Interface.Data.BulkDataType type, System.Collections.Generic.List<object> args, string BulkData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnDIOState", ReplyAction="http://tempuri.org/IEventController/OnDIOStateResponse")]
        void OnDIOState(System.Collections.Generic.Dictionary<string, bool> dioState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnDIOState", ReplyAction="http://tempuri.org/IEventController/OnDIOStateResponse")]
        System.Threading.Tasks.Task OnDIOStateAsync(System.Collections.Generic.Dictionary<string, bool> dioState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnSoftTriggerPing", ReplyAction="http://tempuri.org/IEventController/OnSoftTriggerPingResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.NLog.LogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.NLog.LogLevel))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<Mirovex.Core.NLog.LogItem>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<object>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<string, bool>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<string>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.IScript.ScriptRunInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.Interface.Data.Alert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.Interface.Data.BulkDataType))]
        void OnSoftTriggerPing(string ID, System.Collections.Generic.List<object> args);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnSoftTriggerPing", ReplyAction="http://tempuri.org/IEventController/OnSoftTriggerPingResponse")]
        System.Threading.Tasks.Task OnSoftTriggerPingAsync(string ID, System.Collections.Generic.List<object> args);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnSoftTriggerEject", ReplyAction="http://tempuri.org/IEventController/OnSoftTriggerEjectResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.NLog.LogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.NLog.LogLevel))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<Mirovex.Core.NLog.LogItem>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<object>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<string, bool>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<string>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.IScript.ScriptRunInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.Interface.Data.Alert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mirovex.Core.Interface.Data.BulkDataType))]
        void OnSoftTriggerEject(string ID, System.Collections.Generic.List<object> args);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnSoftTriggerEject", ReplyAction="http://tempuri.org/IEventController/OnSoftTriggerEjectResponse")]
        System.Threading.Tasks.Task OnSoftTriggerEjectAsync(string ID, System.Collections.Generic.List<object> args);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnScriptStart", ReplyAction="http://tempuri.org/IEventController/OnScriptStartResponse")]
        void OnScriptStart(Mirovex.Core.IScript.ScriptRunInfo sri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnScriptStart", ReplyAction="http://tempuri.org/IEventController/OnScriptStartResponse")]
        System.Threading.Tasks.Task OnScriptStartAsync(Mirovex.Core.IScript.ScriptRunInfo sri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnScriptEnd", ReplyAction="http://tempuri.org/IEventController/OnScriptEndResponse")]
        void OnScriptEnd(Mirovex.Core.IScript.ScriptRunInfo sri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEventController/OnScriptEnd", ReplyAction="http://tempuri.org/IEventController/OnScriptEndResponse")]
        System.Threading.Tasks.Task OnScriptEndAsync(Mirovex.Core.IScript.ScriptRunInfo sri);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]

    public class EventControllerClient : System.ServiceModel.ClientBase<Mirovex.Core.Instrument.CoreEventController.IEventController>, Mirovex.Core.Instrument.CoreEventController.IEventController
    {
        
        public EventControllerClient()
        {
        }
        
        public EventControllerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public EventControllerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public EventControllerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public EventControllerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public void OnAlert(Mirovex.Core.Interface.Data.Alert alert)
        {
            base.Channel.OnAlert(alert);
        }
        
        public System.Threading.Tasks.Task OnAlertAsync(Mirovex.Core.Interface.Data.Alert alert)
        {
            return base.Channel.OnAlertAsync(alert);
        }
        
        public void OnLogUpdate(Mirovex.Core.NLog.LogItem logItem, System.Collections.Generic.List<Mirovex.Core.NLog.LogItem> logItems)
        {
            base.Channel.OnLogUpdate(logItem, logItems);
        }
        
        public System.Threading.Tasks.Task OnLogUpdateAsync(Mirovex.Core.NLog.LogItem logItem, System.Collections.Generic.List<Mirovex.Core.NLog.LogItem> logItems)
        {
            return base.Channel.OnLogUpdateAsync(logItem, logItems);
        }
        
        public void OnStatusUpdate(string message)
        {
            base.Channel.OnStatusUpdate(message);
        }
        
        public System.Threading.Tasks.Task OnStatusUpdateAsync(string message)
        {
            return base.Channel.OnStatusUpdateAsync(message);
        }
        
        public void OnDataReady(string identifierID, Mirovex.Core.Interface.Data.BulkDataType type, System.Collections.Generic.List<object> args, string BulkData)
        {
            base.Channel.OnDataReady(identifierID, type, args, BulkData);
        }
        
        public System.Threading.Tasks.Task OnDataReadyAsync(string identifierID, Mirovex.Core.Interface.Data.BulkDataType type, System.Collections.Generic.List<object> args, string BulkData)
        {
            return base.Channel.OnDataReadyAsync(identifierID, type, args, BulkData);
        }
        
        public void OnDIOState(System.Collections.Generic.Dictionary<string, bool> dioState)
        {
            base.Channel.OnDIOState(dioState);
        }
        
        public System.Threading.Tasks.Task OnDIOStateAsync(System.Collections.Generic.Dictionary<string, bool> dioState)
        {
            return base.Channel.OnDIOStateAsync(dioState);
        }
        
        public void OnSoftTriggerPing(string ID, System.Collections.Generic.List<object> args)
        {
            base.Channel.OnSoftTriggerPing(ID, args);
        }
        
        public System.Threading.Tasks.Task OnSoftTriggerPingAsync(string ID, System.Collections.Generic.List<object> args)
        {
            return base.Channel.OnSoftTriggerPingAsync(ID, args);
        }
        
        public void OnSoftTriggerEject(string ID, System.Collections.Generic.List<object> args)
        {
            base.Channel.OnSoftTriggerEject(ID, args);
        }
        
        public System.Threading.Tasks.Task OnSoftTriggerEjectAsync(string ID, System.Collections.Generic.List<object> args)
        {
            return base.Channel.OnSoftTriggerEjectAsync(ID, args);
        }
        
        public void OnScriptStart(Mirovex.Core.IScript.ScriptRunInfo sri)
        {
            base.Channel.OnScriptStart(sri);
        }
        
        public System.Threading.Tasks.Task OnScriptStartAsync(Mirovex.Core.IScript.ScriptRunInfo sri)
        {
            return base.Channel.OnScriptStartAsync(sri);
        }
        
        public void OnScriptEnd(Mirovex.Core.IScript.ScriptRunInfo sri)
        {
            base.Channel.OnScriptEnd(sri);
        }
        
        public System.Threading.Tasks.Task OnScriptEndAsync(Mirovex.Core.IScript.ScriptRunInfo sri)
        {
            return base.Channel.OnScriptEndAsync(sri);
        }
    }
}
