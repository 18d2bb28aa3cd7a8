namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Encodes the type of error detected in the quadrature encoder.
    /// </summary>
    public enum EncoderErrorCode
    {
        /// <summary>
        /// There is no error.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// The encoder index s not configured.
        /// </summary>
        NOT_SET = 1,
        /// <summary>
        /// The CRC does not match.
        /// </summary>
        BAD_CRC = 2,
        /// <summary>
        /// The status field indicated an error.
        /// </summary>
        STATUS = 3,
        /// <summary>
        /// COMM has no summary, and its meaning is not described here.
        /// </summary>
        COMM = 4,
        Normal = NONE,
        SystemErrorMessage = STATUS
    }
}
