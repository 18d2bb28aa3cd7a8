using Mirovex.Core.Interface.Event;
using Mirovex.Core.NLog;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Enumerates run states numbered 0 to 9 in declaration order; Ok is 0, so a default RunState
    /// reads Ok, not Initializing or Pending.
    /// </summary>
    [DataContract]
    public enum RunState
    {
        [EnumMember]
        Ok,
        [EnumMember]
        Initializing,
        [EnumMember]
        Pending,
        [EnumMember]
        Running,
        [EnumMember]
        Aborted,
        [EnumMember]
        Stopped,
        [EnumMember]
        Pausing,
        [EnumMember]
        Paused,
        [EnumMember]
        Error,
        [EnumMember]
        Finished,
    }
}
