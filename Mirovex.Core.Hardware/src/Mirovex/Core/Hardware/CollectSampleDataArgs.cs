/*
 * Holds the settings for one sample-data collection: whether capture stops when MIP completes, two
 * timeouts in seconds, a buffer index and the results buffers to use.
 */
namespace Mirovex.Core.Hardware
{
    public class CollectSampleDataArgs
    {
        public bool StopCaptureWhenMIPCompletes { get; set; }
        public uint SegTimeoutSeconds { get; set; }
        public uint CompletionTimeoutSeconds { get; set; }
        public int BufferIndex { get; set; }
        public AFE.ResultsBuffers RTOSResultBuffers { get; set; }

        /// <summary>
        /// Copies each argument into its property with no checks; the timeouts are unsigned, so
        /// they cannot be negative but may be zero.
        /// </summary>
        public CollectSampleDataArgs(bool stopCaptureWhenMIPCompletes, uint segTimeoutSeconds, uint completionTimeoutSeconds, int bufferIndex, AFE.ResultsBuffers rTOSResultBuffers )
        {
            this.StopCaptureWhenMIPCompletes = stopCaptureWhenMIPCompletes;
            this.SegTimeoutSeconds = segTimeoutSeconds;
            this.CompletionTimeoutSeconds = completionTimeoutSeconds;
            this.BufferIndex = bufferIndex;
            this.RTOSResultBuffers = rTOSResultBuffers;
        }
    }
}
