/*
 * Holds a serializable set of named data triggers and decides, for one acquisition result, whether
 * a trigger fires. DataTriggers keeps the list and looks triggers up by name. Each DataTrigger
 * pairs a feature type and a trigger type with an ExpectedTriggerData that holds thresholds, a
 * deviation limit and expected values. EvaluateTrigger reads either the features of the chosen
 * type or the first frame's raw peaks from the result. It then runs a standard-deviation test, a
 * min/max test, or a point-by-point comparison against the expected values.
 */
using Mirovex.Core.Daq.Feature;
using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Interface.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [ZippedData]
    [Serializable]
    [XmlRoot("DataTriggers")]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DataTriggers : DataBase
    {
        /// <summary>
        /// File name reported by the Filename override for this configuration.
        /// </summary>
        public const string DATA_TRIGGERS_NAME = "DataTriggers.cfg";
        public DataTriggers()
            : base()
        {
        }

        [ParentNode("DataTriggers", 22)]
        [DataMember]
        [XmlElement("Triggers")]
        public List<DataTrigger> Triggers { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public override string Filename => DATA_TRIGGERS_NAME;

        /// <summary>
        /// Returns the first trigger whose Name equals triggerName exactly (case-sensitive), or
        /// null when none matches; with duplicate names the earlier entry wins.
        /// </summary>
        public DataTrigger GetTrigger(string triggerName)
        {
            DataTrigger trigger = Triggers.Find(x => x.Name == triggerName);
            return trigger;
        }

        // DataBase methods
        public override bool VerifyData(List<Object> allParameterData)
        {

            return true;
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Serializable]
    [XmlRoot("DataTrigger")]
    [DataContract]
    public class DataTrigger
    {
        /// <summary>
        /// Defaults give a trigger named trigger1 with no feature type, no actions, empty strings
        /// and an ExpectedTriggerData with empty lists and zero thresholds, so a fresh trigger
        /// holds no null collections.
        /// </summary>
        public DataTrigger()
        {
            Name = "trigger1";
            EventName = string.Empty;
            FeatureType = FeatureEnum.None;
            SaveFeaturesPath = string.Empty;
            SaveRawDataPath  = string.Empty;
            LogMessage        = string.Empty;
            DataTriggerActions = new List<DataTriggerActionEnum>();
            ExpectedTriggerData = new ExpectedTriggerData();
        }

        [DataMember]
        [XmlAttribute("Name")]
        [Description("Name of the DataTrigger")]
        [Category("DataTrigger Name")]
        public string Name { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlAttribute("FeatureType")]
        [Description("DataTrigger's feature to analyze")]
        [Category("Trigger")]
        public FeatureEnum FeatureType { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlAttribute("DataTriggerType")]
        [Description("DataTrigger's trigger type")]
        [Category("Trigger")]
        public DataTriggerTypeEnum DataTriggerType { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlElement("DataTriggerActions")]
        [Description("DataTrigger's action(s) to take when triggered")]
        [Category("Trigger")]
        public List<DataTriggerActionEnum> DataTriggerActions { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlElement("SaveFeaturesPath")]
        [Description("Save feature data to this path if applicable")]
        [Category("Trigger")]
        [Editor(typeof(FileEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string SaveFeaturesPath { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlElement("SaveRawDataPath")]
        [Description("Save raw data to this path if applicable")]
        [Category("Trigger")]
        [Editor(typeof(FileEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string SaveRawDataPath { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlElement("ExpectedTriggerData")]
        [Description("Specify trigger data")]
        [Category("Trigger")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ExpectedTriggerData ExpectedTriggerData { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlElement("EventName")]
        [Description("DataTrigger's C# script event to execute if applicable")]
        [Category("Trigger")]
        public string EventName { get; set; }

        [DataMember]
        [Browsable(true)]
        [XmlElement("LogMessage")]
        [Description("DataTrigger's LogMessage")]
        [Category("Trigger")]
        public string LogMessage { get; set; }

        /// <summary>
        /// Computes the spread of the features' VPP values in one pass with Welford's running mean
        /// and sum of squared differences (M2), then fires when that spread reaches
        /// MaximumDeviation.
        /// </summary>
        private bool EvaluateStandardDeviation(List<Feature> measuredFeatures)
        {
            bool bTriggered = false;
            double mean = 0;
            double M2 = 0;
            // n starts at 1 so the first update divides by 1; after k features n equals k+1.
            int n = 1;

            foreach(Feature f in measuredFeatures)
            {
                double val = (double)f.VPP;

                // standard deviation
                double delta = val - mean;
                mean += delta / n;
                M2 += delta * (val - mean);
                n++;

            }
            // n-2 equals k-1, which gives the sample standard deviation. Trace for VPP 2, 4, 6:
            // mean goes 2, 3, 4, M2 goes 0, 2, 8, n ends at 4, so sdev = sqrt(8/2) = 2. A single
            // feature gives 0/0, which is NaN, and any comparison with NaN is false, so it does
            // not fire.
            double sdev = Math.Sqrt(M2 / (n-2));
            // Equality counts as triggered: a spread exactly equal to MaximumDeviation fires.
            if(ExpectedTriggerData.MaximumDeviation <= sdev)
            {
                bTriggered = true;
            }
            return bTriggered;
        }

        /// <summary>
        /// Fires on the first feature whose VPP is strictly above MaximumThreshold or strictly
        /// below MinimumThreshold; values equal to a bound pass. With both thresholds at their zero
        /// defaults, any nonzero VPP fires, and an empty list never fires.
        /// </summary>
        private bool EvaluateMinMaxThreshold(List<Feature> measuredFeatures)
        {
            bool bTriggered = false;
            foreach (Feature f in measuredFeatures)
            {
                double val = (double)f.VPP;

                if (f.VPP > ExpectedTriggerData.MaximumThreshold)
                {
                    bTriggered = true;
                    break;
                }

                if (f.VPP < ExpectedTriggerData.MinimumThreshold)
                {
                    bTriggered = true;
                    break;
                }
            }
            return bTriggered;
        }

        /// <summary>
        /// Returns true when this trigger fires for result. Any FeatureType other than Raw is
        /// tested on the feature list of that type; Raw compares the first frame's peak values
        /// against ExpectedRawPeakValues.
        /// </summary>
        public bool EvaluateTrigger(ResultData result)
        {
            bool bTriggered = false;

            if (FeatureType != FeatureEnum.Raw)
            {
                List<Feature> measuredFeatures = result.GetFeatures(FeatureType);
                // No features of that type means no trigger.
                if (measuredFeatures != null)
                {
                    if (DataTriggerType == DataTriggerTypeEnum.StandardDeviation)
                    {
                        bTriggered = EvaluateStandardDeviation(measuredFeatures);
                    }
                    else if (DataTriggerType == DataTriggerTypeEnum.ExceedsMinMaxThreshold)
                    {
                        bTriggered = EvaluateMinMaxThreshold(measuredFeatures);
                    }
                    else 
                    {
                        // Trigger types other than the two above compare each measured VPP with
                        // the expected value at the same index. A null expected list never fires.
                        if (ExpectedTriggerData.ExpectedData != null)
                        {
                            if (ExpectedTriggerData.ExpectedData.Count == measuredFeatures.Count)
                            {
                                for (int i = 0; i < ExpectedTriggerData.ExpectedData.Count; i++)
                                {
                                    // dev is expected minus measured. With MinimumThreshold 2 and
                                    // MaximumThreshold 3: expected 10 and measured 7 give dev 3,
                                    // which fires on the first test. Measured 14 gives dev -4, and
                                    // 4 > 3 fires on the second test. Measured 9 gives dev 1,
                                    // which passes.
                                    double dev = ExpectedTriggerData.ExpectedData[i] - (double)measuredFeatures[i].VPP;

                                    // The test is >=, so a dev equal to MinimumThreshold fires;
                                    // with the zero default, any dev of 0 or more fires.
                                    if (ExpectedTriggerData.MinimumThreshold <= dev )
                                    {
                                        bTriggered = true;
                                        break;
                                    }

                                    // return if the delta less than -max
                                    if ((dev * -1.0) > ExpectedTriggerData.MaximumThreshold)
                                    {
                                        bTriggered = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A count mismatch fires at once, without comparing any values.
                                bTriggered = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // FeatureEnum == Raw
                short[] peaks = result.FrameResults[0].PeakValues;
                // Only FrameResults[0] is read. Null peaks, or a null expected list, mean no
                // trigger, and a count mismatch fires.
                if (peaks != null)
                {
                    if (ExpectedTriggerData.ExpectedRawPeakValues != null)
                    {
                        if (ExpectedTriggerData.ExpectedRawPeakValues.Count == peaks.Length)
                        {
                            for (int i = 0; i < ExpectedTriggerData.ExpectedRawPeakValues.Count; i++)
                            {
                                double dev = 0;
                                // The index is bounded by the AdjustedPeaks length rather than
                                // peaks. Past that length, dev is the expected value alone, as if
                                // the measured peak were zero.
                                if (i < result.FrameResults[0].AdjustedPeaks.Length)
                                {
                                    dev = ExpectedTriggerData.ExpectedRawPeakValues[i] - (double)peaks[i];
                                }
                                else
                                {
                                    dev = ExpectedTriggerData.ExpectedRawPeakValues[i];
                                }

                                // Same two tests as the feature comparison: dev at or above
                                // MinimumThreshold, or measured exceeding expected by more than
                                // MaximumThreshold.
                                if (ExpectedTriggerData.MinimumThreshold <= dev)
                                {
                                    bTriggered = true;
                                    break;
                                }

                                // return if the delta less than -max
                                if ((dev * -1.0) > ExpectedTriggerData.MaximumThreshold)
                                {
                                    bTriggered = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bTriggered = true;
                        }
                    }
                }
            }

            return bTriggered;
        }

        public bool VerifyDataTrigger(List<string> issues)
        {
            bool result = true;

            return result;
        }

        /// <summary>
        /// Shows the trigger by its Name wherever it is converted to text.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Serializable]
    [XmlRoot("ExpectedTriggerData")]
    [DataContract]
    public class ExpectedTriggerData
    {
        /// <summary>
        /// Compared by index with the measured features' VPP in the default branch of
        /// EvaluateTrigger; a length that differs from the feature count makes the trigger fire.
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [XmlElement("Y")]
        [Description("List of values vs sample. The number of pings must match the result data or no trigger will occur.")]
        [Category("ExpectedTriggerData")]
        public List<double> ExpectedData { get; set; }

        /// <summary>
        /// Compared by index with FrameResults[0].PeakValues in the Raw branch; a length that
        /// differs from the peak count makes the trigger fire.
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [XmlElement("R")]
        [Description("List of all peak values vs sampled peaks")]
        [Category("ExpectedTriggerData")]
        public List<short> ExpectedRawPeakValues { get; set; }

        /// <summary>
        /// Upper bound in the min/max test; in the expected-value comparisons it limits how far
        /// measured may exceed expected.
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [XmlElement("MaximumThreshold")]
        [Description("Trigger when data exceeds this value if MaximumThreshold is specificed")]
        [Category("ExpectedTriggerData")]
        public double MaximumThreshold { get; set; }

        /// <summary>
        /// Limit for the standard-deviation test. The constructor does not set it, so it starts at
        /// 0.
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [XmlElement("MaximumDeviation")]
        [Description("Trigger when data exceeds this value")]
        [Category("ExpectedTriggerData")]
        public double MaximumDeviation { get; set; }

        /// <summary>
        /// Lower bound in the min/max test; in the expected-value comparisons, a dev (expected
        /// minus measured) at or above it fires.
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [XmlElement("MinimumThreshold")]
        [Description("Trigger when dat falls below this value if MinimumThreshold is specified")]
        [Category("ExpectedTriggerData")]
        public double MinimumThreshold { get; set; }

        /// <summary>
        /// Starts with empty lists and zero thresholds, so the null checks in EvaluateTrigger pass
        /// and comparisons run against zero bounds until configured.
        /// </summary>
        public ExpectedTriggerData()
        {
            ExpectedData = new List<Double>();
            ExpectedRawPeakValues = new List<short>();
            MaximumThreshold = 0;
            MinimumThreshold = 0;
        }
    }
}
