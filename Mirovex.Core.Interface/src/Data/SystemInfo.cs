/*
 * Describes a server to its clients as a data contract: model, serial number, software and
 * protocol versions, build date and a list of ServerInfo entries. FindServer searches that list by
 * server type and can also match on connection type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public class SystemInfo
    {
        private string _model;
        private string _serialNumber;
        private string _swVersion;
        private string _commProtocolVersion;

        /// <summary>
        /// BuildDate is left at DateTime's default value. Servers starts as an empty list, but it
        /// can be set to null, and both FindServer overloads check for that.
        /// </summary>
        public SystemInfo()
        {
            _model = "Mirovex CoreServer";
            _serialNumber = "COR-000000";
            _swVersion = "0.0.0.0";
            _commProtocolVersion = string.Empty;

            Servers = new List<ServerInfo>();
        }

        /// <summary>
        /// Returns the first entry of the given type, or null when nothing matches or the list is
        /// null.
        /// </summary>
        public ServerInfo FindServer(ServerType srvType)
        {
            if (Servers == null)
                return null;
            return Servers.Find(x => x.ServerType == srvType);
        }

        /// <summary>
        /// The entry's ConnectionType string is trimmed and lowercased and compared with the
        /// lowercased enum name, so " TCP " matches an enum value named Tcp. As with the other
        /// overload, the first match wins.
        /// </summary>
        public ServerInfo FindServer(ServerType srvType, ConnectionType ctype)
        {
            if (Servers == null)
                return null;
            return Servers.Find(x => x.ServerType == srvType && x.ConnectionType.Trim().ToLower() == ctype.ToString().ToLower());
        }

        [DataMember]
        public string Model
        {
            get { return _model; }
            set { _model = value; }
        }

        [DataMember]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        [DataMember]
        public string SoftwareVersion
        {
            get { return _swVersion; }
            set { _swVersion = value; }
        }

        [DataMember]
        public List<ServerInfo> Servers { get; set; }

        [DataMember]
        public string CommunicationProtocolVersion
        {
            get { return _commProtocolVersion; }
            set { _commProtocolVersion = value; }
        }

        [DataMember]
        public DateTime BuildDate { get; set; }
    }
}
