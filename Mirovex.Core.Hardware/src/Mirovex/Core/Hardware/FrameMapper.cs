using System.Collections.Generic;

using Mirovex.Core.Daq;
using Mirovex.Core.Daq.ResultData;

namespace Mirovex.Core.Hardware
{
    /// <summary>
    /// Represents a list of pings
    /// </summary>
    internal class FrameMapper
    {
        // Set in constructor
        protected List<int> PingIndicies;
        private int FirstCycleIndex;
        private int MaxSamples;
        private int SampleRate;

        // Calculated in constructor
        public int NumPingsPerCycle = 0;                // Will be 0 if the program has no pings
        public int NumPingsBeforeDropLoop = 0;
        public bool Enabled = false;                    // If the program has pings at all

        // Values that change as data is processed
        public int CycleIndex;                          // Index of cycle as seen by the firmware
        public int LastPingIndex;
        public int NumSamples;                          // Number of valid results to return

        /// <summary>
        /// Constructor to get the relevant data from the program and store is in member variables for easy access
        /// </summary>
        /// <param name="daq"></param>
        /// <param name="qualifier"></param>
        /// <param name="firstCycleIndex"></param>
        /// <param name="maxSamples"></param>
        /// <param name="sampleRate"></param>
        public FrameMapper(DaqProgram daq, DaqBase.CommandQualifier qualifier, int firstCycleIndex, int maxSamples, int sampleRate)
        {
            List<string> errors;
            // The ping map decides everything below, so an empty map leaves the mapper disabled
            // and every frame is rejected.
            DaqBase.CreatePingMap(daq, qualifier, out NumPingsBeforeDropLoop, out NumPingsPerCycle, out PingIndicies, out errors);
            // Both checks are needed because the modulo in IncludePing would divide by zero when
            // there are no pings per cycle.
            Enabled = NumPingsPerCycle != 0 && PingIndicies.Count != 0;
            FirstCycleIndex = firstCycleIndex;
            MaxSamples = maxSamples;
            SampleRate = sampleRate;
            CycleIndex = 0;
            if (Enabled)
            {
                // Only the last ping of a cycle advances CycleIndex, so a cycle counts as finished
                // when this index is seen.
                LastPingIndex = PingIndicies[PingIndicies.Count - 1];
            }
        }

        /// <summary>
        /// Checks whether the current frame should be included into the output of data
        /// </summary>
        /// <param name="frameNumber"></param>
        /// <param name="isLastPing"></param>
        /// <returns></returns>
        public bool IncludePing(int frameNumber, out bool isLastPing)
        {
            // A frame whose ping index is not in the map neither advances the cycle nor counts as
            // a sample.
            bool shouldInclude = false;
            isLastPing = false;
            if (Enabled)
            {
                // Convert the given frame number from firmware FDC into an index starting at first non-DROP FDC
                int pingIndex = (frameNumber - NumPingsBeforeDropLoop) % NumPingsPerCycle;

                // Skip this result if it is not at a valid ping index
                if (PingIndicies.Contains(pingIndex))
                {
                    // Example: with NumPingsBeforeDropLoop 2 and 4 pings per cycle, frame 9 gives
                    // (9-2)%4 = 3.
                    isLastPing = (pingIndex == LastPingIndex);

                    // Only include data if in the correct bucket, under the max count and at a sample rate which includes it
                    if (CycleIndex >= FirstCycleIndex && NumSamples < MaxSamples && ((CycleIndex - FirstCycleIndex) % SampleRate == 0))
                    {
                        shouldInclude = true;
                    }

                    // If we are at the last ping of this program then we need to wrap around to the next group of data
                    if (isLastPing)
                    {
                        // The cycle advances after the inclusion test, so the last ping is judged
                        // against the cycle it belongs to.
                        CycleIndex++;
                        // If we saved data in this group add it to the counter
                        if (shouldInclude)
                        {
                            // NumSamples counts cycles rather than pings, so MaxSamples limits
                            // whole cycles. Example: first cycle 2 and sample rate 3 keep cycles
                            // 2, 5, 8 and so on.
                            NumSamples++;
                        }
                    }
                }
            }
            return shouldInclude;
        }
    }

    /// <summary>
    /// Specialization of a FrameMapper which only builds data for DMA operations
    /// </summary>
    internal class DmaFrameMapper : FrameMapper
    {
        // This represents the complete data for a single power program, containing multiple frequency readings at different ping delays
        public DaqDmaResult DmaResult;
        private DaqDmaParms DmaParms;
        private int CurrentPowerIndex;   // Index of the power program given to DMA
        private int CurrentPingDelayIndex; // Index of the ping delay used to get the frequency reading

        /// <summary>
        /// The mapper starts at cycle 0 with a sample rate of 1, so each cycle is one power step,
        /// with at most maxPowers of them.
        /// </summary>
        public DmaFrameMapper(DaqProgram daq, DaqDmaParms dmaParms) : base(daq, new DaqBase.CommandQualifier(DaqBase.IsDmaPing), 0, dmaParms.maxPowers, 1)
        {
            DmaResult = null;
            DmaParms = dmaParms;
        }

        public void ProcessFrame(int frameNumber, uint resultType, DaqRTOSResultData daqRTOSResultData)
        {
            bool isLastPing;
            if (resultType == (uint)CaptureResultType.CAP_DMA_RESULT &&
                IncludePing(frameNumber, out isLastPing))
            {
                if (DmaResult == null)
                {
                    // One slot is allocated per ping delay, and the first accepted frame always
                    // takes delay 0.
                    DmaResult = new DaqDmaResult(this.PingIndicies.Count);
                    CurrentPingDelayIndex = 0;
                }
                else
                {
                    // Delays wrap round in ping order, and a wrap moves on to the next power. This
                    // relies on every ping of a cycle arriving in order.
                    CurrentPingDelayIndex = (CurrentPingDelayIndex + 1) % PingIndicies.Count;
                    if (CurrentPingDelayIndex == 0)
                    {
                        CurrentPowerIndex++;
                    }
                }
                ResultDataFrame frame = new ResultDataFrame();
                frame.AddData(null, CaptureResultType.CAP_DMA_RESULT, daqRTOSResultData.DataLength, daqRTOSResultData.Data, daqRTOSResultData.Header);
                if (frame.FrequencyData != null)
                {
                    // Frames that yield no frequency data still use up a delay slot, so the
                    // following frames keep their positions.
                    DmaResult.AddFrequency(CurrentPingDelayIndex, frame.FrequencyData.data);
                }
            }
        }
    }

    /// <summary>
    /// Specialization of a FrameMapper which only builds data for Drop Vision operations
    /// </summary>
    internal class DvaFrameMapper : FrameMapper
    {
        public DaqDvaResult DvaResult;
        private DaqDvaParms DvaParms;

        public DvaFrameMapper(DaqProgram daq, DaqDvaParms dvaParms) : base(daq,
            new DaqBase.CommandQualifier(DaqBase.IsDvaPing),
            dvaParms.firstDropIndex,
            dvaParms.maxImages <= 0 ? int.MaxValue : dvaParms.maxImages, // This is an API for requesting images not DROP events
            dvaParms.dropSampleRate) 
        {
            DvaResult = null;
            DvaParms = dvaParms;
        }

        public void ProcessFrame(int frameNumber, uint resultType, DaqRTOSResultData daqRTOSResultData, 
            BufferedResults resultBuffer, ref AFE.GetDaqResultControl control, bool bufferResultData)
        {
            bool isLastPing;
            if (resultType == (uint)CaptureResultType.CAP_ENVELOPE_RESULT &&
                IncludePing(frameNumber, out isLastPing))
            {
                if (DvaResult == null)
                {
                    DvaResult = new DaqDvaResult();
                    // IncludePing has already counted the cycle when this is its last ping (a cycle
                    // of one ping), so the drop the envelopes belong to is the one before.
                    DvaResult.dropIndex = isLastPing ? this.CycleIndex - 1 : this.CycleIndex;
                }
                ResultDataFrame frame = new ResultDataFrame();
                frame.AddData(null, CaptureResultType.CAP_ENVELOPE_RESULT, daqRTOSResultData.DataLength, daqRTOSResultData.Data, daqRTOSResultData.Header);
                if (frame.EnvelopeData != null)
                {
                    DvaResult.AddEnvelope(frame.EnvelopeData, DvaParms.compressedEnvolopeLength, DvaParms.compressionFactor);
                }

                // Once the ping for this cycle has been processed we can add it to the list of cycle results
                // and prepare to parse the next set
                if (isLastPing)
                {
                    resultBuffer.AddDvaResults(DvaResult);
                    // The buffer keeps the finished result, and clearing it here makes the next
                    // included ping start a new one.
                    DvaResult = null;
                    if (DvaParms.maxImages > 0 && resultBuffer.DvaResults.Count >= DvaParms.maxImages)
                    {
                        // Disabling the mapper stops further images from being collected. Segments
                        // only end early when results are not being buffered.
                        Enabled = false;
                        if (!bufferResultData)
                        {
                            control.moreSegmentsToCome = false;
                        }
                    }
                }
            }
        }
    }
}
