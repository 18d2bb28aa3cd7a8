using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// One server the system offers, listed in SystemInfo.Servers.
    /// </summary>
    [DataContract]
    public class ServerInfo
    {
        [DataMember]
        public ServerType ServerType { get; set; }

        /// <summary>
        /// The ConnectionType name as text, such as "tcp".
        /// </summary>
        [DataMember]
        public string ConnectionType { get; set; }
    }
}
