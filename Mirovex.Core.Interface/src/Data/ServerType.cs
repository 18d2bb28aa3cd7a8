using System.Runtime.Serialization;
using System.ServiceModel;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Enumerates server kinds, System (0) through API (3), so System is the default value.
    /// </summary>
    [DataContract]
    public enum ServerType
    {
        [EnumMember]
        System,
        [EnumMember]
        Config,
        [EnumMember]
        Script,
        [EnumMember]
        API,
    }
}
