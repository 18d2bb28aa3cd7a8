/*
 * Collects the captured results of one acquisition, keyed by frame number, and converts between
 * this form and CollectedSamples. ConstructResultData replays each raw RTOS record through
 * AddData, which creates a ResultDataFrame the first time a frame number appears and stores it in
 * both FrameResults and FrameResultsList. It then attaches analyzed features to frames that
 * already exist. FrameResults is excluded from XML and can be rebuilt from the list with
 * BuildFrameResultsDictionary. ConstructCollectedSamples goes the other way, and the time axis for
 * the segment is computed lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirovex.Core.Daq.Feature;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace Mirovex.Core.Daq.ResultData
{
	[Serializable]
	[DataContract]
	public class ResultData
	{
		/// <summary>
		/// Cache for the time axis. It is filled on first read and then kept, so a Segment assigned
		/// later does not recompute it.
		/// </summary>
		private double[] _segmentXAxis;

		[DataMember]
		public DaqCaptureSeg Segment { get; set; }
        [XmlIgnore]
		public List<DaqRTOSResultData> DaqRTOSResultData { get; set; }
		[DataMember]
		public double[] SegmentXAxis 
		{
			get
			{
				if ((_segmentXAxis == null) && (Segment != null))
				{
					CalculateTimeAxes(Segment);
				}
				return _segmentXAxis;
			}
			set 
			{
				_segmentXAxis = value;
			}
		

		}

		[DataMember]
		public List<ResultDataFrame> FrameResultsList { get; set; }

		/// <summary>
		/// The dictionary is skipped by XML serialization. After such a load,
		/// BuildFrameResultsDictionary recreates it from FrameResultsList.
		/// </summary>
		[DataMember]
		[XmlIgnore]
		public Dictionary<int, ResultDataFrame> FrameResults { get; set; }
		[DataMember]
		public List<DaqDpaResult> DpaResults { get; set; }
		[DataMember]
		public DaqDmaResult DmaResult { get; set; }
		[DataMember]
		public List<DaqDvaResult> DvaResults { get; set; }

		

		public ResultData()
		{
			FrameResults = new Dictionary<int, ResultDataFrame>();
			FrameResultsList = new List<ResultDataFrame>();
			DaqRTOSResultData = new List<DaqRTOSResultData>();
			DvaResults = new List<DaqDvaResult>();
			DpaResults = new List<DaqDpaResult>();
		}


		private void CalculateTimeAxes(DaqCaptureSeg segment)
		{
			double offset = 0;
			// The sample count is truncated toward zero by the int cast, so a segment length of
			// 10.7 sample periods yields 10 points.
			int length = (int)(segment.segmentLength / DaqBase.MICROSECONDS_PER_SAMPLE);
			double[] xAxis = new double[length];
			offset += segment.startSegment;
			for (int i = 0; i < length; i++)
			{
				// Each point is the segment start plus i sample periods. With startSegment 50 and
				// a period p, the points are 50, 50+p, 50+2p and so on.
				xAxis[i] = i * DaqBase.MICROSECONDS_PER_SAMPLE + offset;
			}
			_segmentXAxis = xAxis;
		}

		/// <summary>
		/// Counts one element each for Raw, Peaks, Power, Envelope and SmoothEnvelope when
		/// selected. MIP and Frequency selections are not counted. The whole property chain from
		/// triggeredWaveform must be non-null.
		/// </summary>
		public static int TotalResultElementsToCollectPerFrame(Waveforms triggeredWaveform)
		{
			int total = 0;

			if (triggeredWaveform.WaveformBinary.Capture.Results.Raw != null)
			{
				total++;
			}
			if (triggeredWaveform.WaveformBinary.Capture.Results.Peaks != null)
			{
				total++;
			}
			if (triggeredWaveform.WaveformBinary.Capture.Results.Power != null)
			{
				total++;
			}
			if (triggeredWaveform.WaveformBinary.Capture.Results.Envelope != null)
			{
				total++;
			}
			if (triggeredWaveform.WaveformBinary.Capture.Results.SmoothEnvelope != null)
			{
				total++;
			}

			return total;
		}


		/// <summary>
		/// Add data from a captured RTOS result type to the result frame
		/// for the frame number in the results header.
		/// </summary>
		/// <param name="segment">Capture segment.</param>
		/// <param name="resultType">Captured result type.</param>
		/// <param name="dataLength">Length of returned data.</param>
		/// <param name="dataArray">Data.</param>
		/// <param name="resultsHeader">Captured result results header.</param>
		public void AddData(DaqCaptureSeg segment, CaptureResultType resultType, int dataLength, byte[] dataArray, DaqResultHeader.ResultsHeader resultsHeader)
		{
			// The header's frame number chooses the frame. A new frame is added to the dictionary
			// and the list together, so the list gains each frame once, at its first appearance.
			int curFrame = resultsHeader.frameNumber;
			if (!FrameResults.ContainsKey(curFrame))
			{
				ResultDataFrame resultDataFrame = new ResultDataFrame();
				resultDataFrame.FrameNumber = curFrame;
				FrameResults.Add(curFrame, resultDataFrame);
				FrameResultsList.Add(resultDataFrame); //Ordered By Frame Number
			}
			FrameResults[curFrame].AddData(segment,resultType, dataLength,dataArray, resultsHeader);
			
		}


		/// <summary>
		/// Returns one entry per frame, in ascending frame number. A frame lacking the feature
		/// contributes a placeholder Feature(feature, 0, 0, false). For example, frames {3, 1}
		/// where only frame 3 has the feature give [placeholder, frame 3's feature].
		/// </summary>
		public List<Feature.Feature> GetFeatures(FeatureEnum feature)
		{
			List<Feature.Feature> returnList = new List<Feature.Feature>();
			if (FrameResults != null)
			{
				// Frames are visited in ascending frame number order.
				foreach (var frame in FrameResults.OrderBy(x => x.Key).Select(x => x.Value))
				{
					Feature.Feature f = null;
					if(frame.FrameFeatures != null)
					{
						f = frame.FrameFeatures.Find(x => x.FeatureType == feature);
					}
					if (f != null)
					{
						returnList.Add(f);
					}
					else
					{
						returnList.Add(new Feature.Feature(feature, 0, 0, false));
					}
				}
			}
			return returnList;
		}

		/// <summary>
		/// The lists are the frames' own FrameFeatures references and may be null.
		/// </summary>
		public Dictionary<int, List<Feature.Feature>> GetAllFeatures()
		{
			Dictionary<int, List<Feature.Feature>> returnDict = new Dictionary<int, List<Feature.Feature>>();
			if (FrameResults != null)
			{
				foreach (var kv in FrameResults.OrderBy(x => x.Key))
				{
					returnDict.Add(kv.Key, kv.Value.FrameFeatures);
				}
			}
			return returnDict;
		}

		public static ResultData ConstructResultData(CollectedSamples collectedSamples)
		{
			ResultData resultData = new ResultData();
			
			if (collectedSamples != null)
			{
				resultData.Segment = collectedSamples.Segment;
				resultData.DaqRTOSResultData = collectedSamples.DaqRTOSResultData;
				if (collectedSamples.DaqRTOSResultData != null)
				{
					foreach (var raoResult in collectedSamples.DaqRTOSResultData)
					{
						// Every record is replayed against the same Segment, so frames are created
						// here before the analyzed features below look them up.
						resultData.AddData(collectedSamples.Segment, raoResult.ResultType, raoResult.DataLength, raoResult.Data, raoResult.Header);
					}
				}

				if (collectedSamples.AnalyzedFeatures != null)
				{
					foreach (var af in collectedSamples.AnalyzedFeatures)
					{
						try
						{
							// The indexer throws for a frame number with no captured data. The
							// empty catch then skips that entry, so its features are dropped.
							var f = resultData.FrameResults[af.FrameNumber];
							f.FrameFeatures = af.FrameFeatures;
							f.AdjustedPeaks = af.AdjustedPeaks;
							f.AdjustedPeaksMicroSeconds = af.AdjustedPeaksMicroSeconds;
							
							// Microsecond peaks are derived only when none were supplied,
							// converting each decapeak value in order.
							if((f.AdjustedPeaksMicroSeconds == null) && (f.AdjustedPeaks != null) && (f.AdjustedPeaks.Length > 0))
							{
								f.AdjustedPeaksMicroSeconds = new double[f.AdjustedPeaks.Length];
								for (int i = 0; i < f.AdjustedPeaks.Length; i++)
								{
									f.AdjustedPeaksMicroSeconds[i] = DaqBase.ConvertDecaPeakToMicroseconds(f.AdjustedPeaks[i]);
								}
							}
						}
                        catch 
                        {
						}
					}
				}

				if (collectedSamples.DpaResults != null)
				{
					resultData.DpaResults = collectedSamples.DpaResults;
				}
				if (collectedSamples.DmaResult != null)
				{
					resultData.DmaResult = collectedSamples.DmaResult;
				}

				if (collectedSamples.DvaResults != null)
				{
					resultData.DvaResults = collectedSamples.DvaResults;
				}
			}



			// This replaces the dictionary with one built from the list. If the list is empty, the
			// dictionary from AddData is kept. A duplicate frame number in the list would make Add
			// throw.
			BuildFrameResultsDictionary(resultData);
			return resultData;
		}


		public static void BuildFrameResultsDictionary(ResultData r)
		{
			if (r != null)
			{
				if (r.FrameResultsList != null && r.FrameResultsList.Count > 0)
				{
					r.FrameResults = new System.Collections.Generic.Dictionary<int, ResultDataFrame>();
					foreach (var f in r.FrameResultsList)
					{
						r.FrameResults.Add(f.FrameNumber, f);
					}
				}
			}
		}

		/// <summary>
		/// Lists and the Segment are shared by reference, not copied. Only frames with at least one
		/// raw peak produce an AnalyzedFeatures entry. FrameResultsList must be non-null.
		/// </summary>
		public static CollectedSamples ConstructCollectedSamples(ResultData resultData)
		{
			CollectedSamples collectedSamples = null;
			if (resultData != null)
			{
				collectedSamples = new CollectedSamples();
				collectedSamples.Segment = resultData.Segment;
				collectedSamples.DaqRTOSResultData = resultData.DaqRTOSResultData;
				collectedSamples.AnalyzedFeatures = new List<AnalyzedFeatures>();
				collectedSamples.DpaResults = resultData.DpaResults;
				collectedSamples.DmaResult = resultData.DmaResult;
				collectedSamples.DvaResults = resultData.DvaResults;
				foreach(var f in resultData.FrameResultsList)
				{
					if ((f.Peaks != null) && (f.Peaks.Length > 0))
					{
						AnalyzedFeatures af = new AnalyzedFeatures();
						af.FrameNumber = f.FrameNumber;
						af.AdjustedPeaks = f.AdjustedPeaks;
						af.AdjustedPeaksMicroSeconds = f.AdjustedPeaksMicroSeconds;
						af.FrameFeatures = f.FrameFeatures;
						collectedSamples.AnalyzedFeatures.Add(af);
					}
				}
			}
			return collectedSamples;
		}
	}
}
