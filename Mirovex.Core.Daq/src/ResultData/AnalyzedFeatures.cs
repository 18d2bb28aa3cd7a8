/*
 * Serializable container that pairs a frame number with the features found in that frame and its
 * adjusted peak positions, held both as integers and as microsecond values.
 */
using Mirovex.Core.Daq.Feature;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Daq.ResultData
{
    [Serializable]
    [DataContract]
    public class AnalyzedFeatures
    {
        [DataMember()]
        public List<Mirovex.Core.Daq.Feature.Feature> FrameFeatures { get; set; }

        [DataMember()]
        public int FrameNumber { get; set; }

        [DataMember()]
        [XmlElement("AdjustedPeaks")]
        public int[] AdjustedPeaks { get; set; }

        /// <summary>
        /// Left out of XML output; data-contract serialization still writes it.
        /// </summary>
        [DataMember()]
        [XmlIgnore]
        public double[] AdjustedPeaksMicroSeconds { get; set; }
    }
}
