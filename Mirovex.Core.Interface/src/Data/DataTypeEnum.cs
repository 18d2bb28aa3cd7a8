/*
 * Codes for the data types a value can carry, numbered from Byte = 0, with a 64-bit underlying
 * type and a trailing Max marker.
 */
namespace Mirovex.Core.Interface.Data
{
    public enum DataTypeEnum : long
    {
        Byte,
        Bool,
        Int16,
        Int32,
        Int64,
        UInt16,
        UInt32,
        UInt64,
        Float,
        Double,
        String,
        ByteArray,
        Int16Array,
        Int32Array,
        Int64Array,
        UInt16Array,
        UInt32Array,
        UInt64Array,
        FloatArray,
        DoubleArray,
        DaqDataStatus,
        DateTime,
        ListString,
        ListShortArray,
        ListIntArray,
        ListDoubleArray,
        CaptureSegment,
        DaqRTOSResultStructs,
        AnalyzedFeatures,
        AxisLocations,
        CollectedSamples,
        NodeAddress,
        /// <summary>
        /// Null is an ordinary member with value 32 rather than zero; default(DataTypeEnum) is
        /// Byte.
        /// </summary>
        Null,
        NodeType,
        Alert,
        DaqDvaResultList,
        DaqDmaResult,
        ListUShortArray,
        DaqDpaResultList,
        FdmlList,
        XMLColorList,
        /// <summary>
        /// AxisSpeedInfo is 41, so Max is 42, one past the last real type; new types go above Max
        /// to keep that true.
        /// </summary>
        AxisSpeedInfo,
        // Must be last!! 
        Max
    };
}
