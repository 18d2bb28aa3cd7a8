using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public enum DataTriggerTypeEnum
    {
        /// <summary>
        /// The first two types test measured values against a threshold; the last two react to a
        /// change of state.
        /// </summary>
        [EnumMember]ExceedsMinMaxThreshold, // Trigger if min max threshold exceeded
        [EnumMember]StandardDeviation,      // Trigger if standard deviation of data exceeds threshold
        [EnumMember]Detected,               // Simple state change... fluid present
        [EnumMember]FeatureMissing          // Simple state change... feature missing
    }
}
