using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Only Stop ends the program for good; the other actions let it carry on.
    /// </summary>
    [DataContract]
    public enum DataTriggerActionEnum
    {
        [EnumMember]LogMessage,      // Log a message and continue to next part of program
        [EnumMember]SaveFeatures,    // Save features and continue to next part of program
        [EnumMember]SaveRawData,     // Save raw captured data to file and continue to next part of prog
        [EnumMember]RunScript,       // Run script
        [EnumMember]DisableTrigger,  // Disable Trigger
        [EnumMember]Stop             // Stops instrument program - cannot resume
    }
}
