using System;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// One system event: the trigger name it matched, where it came from and its message text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SystemEventData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string Message { get; set; }

        public SystemEventData()
        {
        }

        public SystemEventData(string name, string source, string message)
        {
            Name = name;
            Source = source;
            Message = message;
        }
    }
}
