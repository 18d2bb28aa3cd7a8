using System.Collections.Generic;

using Mirovex.Core.Daq;
using Mirovex.Core.Daq.ResultData;

/// <summary>
/// Class which buffers request data frames of different types while processing the rest.
///  The data for DMAs is aggregated weighted myltiple samples for each power step.
///  The data for Drop Vision images is kept as individual datapoints.
/// </summary>
public class BufferedResults
{
    // The fully populated segment without DAQ data
    public DaqCaptureSeg Segment { get; set; }

    // RTOS Data that is requested by the caller
    public List<DaqRTOSResultData> DaqRTOSResultData { get; set; }

    // DMA Results for a single power plus all the frequency readings at each ping delay
    public DaqDmaResult DmaResult { get; set; }

    // Drop Vision data that is collected at every n'th ping
    public List<DaqDvaResult> DvaResults { get; set; }

    /// <summary>
    /// The lists and segment start empty rather than null so callers can add to them and count them
    /// before any frame has arrived.
    /// </summary>
    public BufferedResults()
    {
        DaqRTOSResultData = new List<DaqRTOSResultData>();
        DvaResults = new List<DaqDvaResult>();
        Segment = new DaqCaptureSeg();
    }

    /// <summary>
    /// Frames are kept in arrival order with no duplicate check.
    /// </summary>
    public void AddSerializedData(DaqRTOSResultData daqRTOSResultData)
    {
        this.DaqRTOSResultData.Add(daqRTOSResultData);
    }

    public void AddDvaResults(DaqDvaResult dvaResults)
    {
        this.DvaResults.Add(dvaResults);
    }
}
