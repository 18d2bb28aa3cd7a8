/*
 * Serializable tags for kinds of bulk data, numbered FILE = 0 through SINGLE_FRAME_RESULT = 5, and
 * passed to ICoreClient.FireOnDataReady.
 */
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public enum BulkDataType
    {
        [EnumMember]FILE,
        [EnumMember]LOG,
        [EnumMember]STATUS,
        [EnumMember]RESULTS,
        [EnumMember]BUFFERED_RESULTS,
        [EnumMember]SINGLE_FRAME_RESULT
    }

}
