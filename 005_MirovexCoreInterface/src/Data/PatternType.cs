using System.Runtime.Serialization;
using System.ServiceModel;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public enum PatternType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Idle,
        [EnumMember]
        Warning,
        /// <summary>
        /// Error has no EnumMember while the enum is a DataContract, so the data contract
        /// serializer refuses to send this value. Its number is still 3, which shifts RunComplete
        /// and the members after it.
        /// </summary>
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
