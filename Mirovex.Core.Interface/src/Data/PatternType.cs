using System.Runtime.Serialization;
using System.ServiceModel;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Enumerates pattern kinds numbered 0 to 7 in declaration order; Unknown is 0, so an unset
    /// PatternType field reads as Unknown.
    /// </summary>
    [DataContract]
    public enum PatternType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Idle,
        [EnumMember]
        Warning,
        [EnumMember]
        Error,
        [EnumMember]
        RunComplete,
        [EnumMember]
        Running,
        [EnumMember]
        Special1,
        [EnumMember]
        Special2,

    }
}
