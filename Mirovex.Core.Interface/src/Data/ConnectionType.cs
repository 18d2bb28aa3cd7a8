/*
 * Serializable transport choices; tcp is 0, so it is the value of an unset field.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public enum ConnectionType
    {
        [EnumMember]tcp,
        [EnumMember]http,
        [EnumMember]https,
        [EnumMember]sslTcp
    };
}
