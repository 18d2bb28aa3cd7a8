/*
 * Serializable aggregate of the results gathered for a capture segment: the segment itself, lists
 * of RTOS results, analyzed features, DPA and DVA results, and a single DMA result. All members
 * are settable properties marked for data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq.ResultData
{
    [DataContract()]
    [Serializable]
    public class CollectedSamples
    {

        [DataMember()]
        public List<DaqRTOSResultData> DaqRTOSResultData { get; set; }

        [DataMember()]
        public DaqCaptureSeg Segment { get; set; }

        [DataMember()]
        public List<Mirovex.Core.Daq.ResultData.AnalyzedFeatures> AnalyzedFeatures { get; set; }

        [DataMember()]
        public List<DaqDpaResult> DpaResults { get; set; }

        [DataMember()]
        public DaqDmaResult DmaResult { get; set; }

        [DataMember]
        public List <DaqDvaResult> DvaResults { get; set; }

    }
}
