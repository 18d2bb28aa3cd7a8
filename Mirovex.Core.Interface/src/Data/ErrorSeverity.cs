using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Ordered from least to most serious, so comparing values orders severity.
    /// </summary>
    [DataContract]
    // Severity of each Drive Process (DVA) error.
    // used to help end-user understand severity of error
    public enum ErrorSeverity
    {
        [EnumMember]Low,    // Error can typically be fixed by a customer.
        [EnumMember]Medium, // Error can typically be fixed by a Field Service Engineer.
        [EnumMember]High,   // Error will most likely not be possible to fix by a customer.
        [EnumMember]Critical,
        [EnumMember]None = -1,
        [EnumMember]recoverable = Low,
        [EnumMember]Moderate = Medium,
        [EnumMember]Error = Medium,
        [EnumMember]ERROR = Medium,
        [EnumMember]Serious = High
    };
}
