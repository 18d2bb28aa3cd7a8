/*
 * Describes, per run-log level, how much to log for each kind of instrument operation and which
 * data-acquisition results to capture. A RunLogLevelConfig holds RunLogOpConfig entries keyed by
 * the string name of an OperationType, and each entry has one RunLogOpSetting for normal runs and
 * one for runs with errors. Lookups by operation type find the entry by name and fall back to a
 * fixed answer when none exists, and UpdateDaqCaptureResults turns the configured result types
 * into the analyzer list of a DaqProgram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Daq.ResultData;
using Mirovex.Core.Daq;

namespace Mirovex.Core.Interface.RunLogConfig
{
    [ParentNode(25)]
    [XmlRoot(ElementName = "LoggingParameters")]
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DataContract]
    [StopDrillDown]
    public class RunLogLevelConfig : IComparable<RunLogLevelConfig>
    {
        [DataMember]
        [XmlAttribute("Name")]
        [Category("RunLogLevel Name")]
        [Description("Name of the RunLog Level")]
        public string Name { get; set; }

        [DataMember]
        [XmlAttribute("Order")]
        [Category("Order Name")]
        [Description("Integer value indicating order of log leves, 0 is lowest")]
        public int Order { get; set; }

        /// <summary>
        /// Entries are matched by Name against OperationType.ToString(), so an entry whose name
        /// matches no member is kept but never found.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public List<RunLogOpConfig> Operations { get; set; }

        // Needed for serialization
        public RunLogLevelConfig()
        {
            this.Order = 0;
            this.Operations = new List<RunLogOpConfig>();
        }

        /// <summary>
        /// Adds an entry only when none with that name exists, so repeated calls create no
        /// duplicates; returns true just when one was added. New entries log nothing on normal runs
        /// and results and events on error runs, and only the Transfer entry captures only MIP
        /// waveforms.
        /// </summary>
        public bool CreateDefault(string name)
        {
            bool added = false;
            if (!this.Operations.Exists(s => s.Name == name))
            {
                RunLogOpConfig item = new RunLogOpConfig();
                item.Name = name;
                item.NormalSettings = new RunLogOpSetting();
                item.ErrorSettings = new RunLogOpSetting();
                item.ErrorSettings.Detail = RunLogOpSetting.RunLogDetail.ResultsAndEvents;
                if (name == RunLogOpConfig.OperationType.Transfer.ToString())
                {
                    item.CaptureOnlyMipWaveforms = true;
                }
                this.Operations.Add(item);
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Walks all eleven OperationType members and fills in whichever are missing; true means at
        /// least one entry was added.
        /// </summary>
        public bool CreateDefaults()
        {
            bool added = false;
            foreach (RunLogOpConfig.OperationType opType in Enum.GetValues(typeof(RunLogOpConfig.OperationType)))
            {
                if (this.CreateDefault(opType.ToString()))
                {
                    added = true;
                }
            }
            return added;
        }

        /// <summary>
        /// Null sorts below any level; otherwise Order alone decides, so two levels with equal
        /// Order compare as 0 whatever their names.
        /// </summary>
        public int CompareTo(RunLogLevelConfig compareLevel)
        {
            // A null value means that this object is greater.
            if (compareLevel == null)
                return 1;

            else
                return this.Order.CompareTo(compareLevel.Order);
        }

        /// <summary>
        /// Returns the first entry whose name matches the member name, or null.
        /// </summary>
        public RunLogOpConfig GetRunLogOpConfig(RunLogOpConfig.OperationType opType)
        {
            return this.Operations.Find(oc => oc.Name == opType.ToString());
        }

        /// <summary>
        /// Never returns null: a missing entry or missing setting yields a new default with Detail
        /// None and LogDaqResults false.
        /// </summary>
        public RunLogOpSetting GetRunLogOpSetting(RunLogOpConfig.OperationType opType, bool normal)
        {
            RunLogOpSetting setting = null;
            RunLogOpConfig opConfig = GetRunLogOpConfig(opType);
            if (opConfig != null)
            {
                setting = opConfig.GetRunLogOpSetting(normal);
            }

            if (setting == null)
            {
                setting = new RunLogOpSetting();
            }

            return setting;
        }

        /// <summary>
        /// A missing entry means disabled. For DAQ results the chosen setting's LogDaqResults flag
        /// decides; otherwise any Detail other than None enables logging.
        /// </summary>
        public bool IsLogEnabled(RunLogOpConfig.OperationType opType, bool isDaqResult, bool normal)
        {
            bool enabled = false;
            RunLogOpConfig opConfig = GetRunLogOpConfig(opType);
            if (opConfig != null)
            {
                enabled = opConfig.IsLogEnabled(isDaqResult, normal);
            }
            return enabled;
        }

        /// <summary>
        /// True when the entry is missing or both settings have Detail None; LogDaqResults is not
        /// considered, so DAQ result logging may still be on.
        /// </summary>
        public bool IsLoggingDisabled(RunLogOpConfig.OperationType opType)
        {
            bool disabled = true;
            RunLogOpConfig opConfig = GetRunLogOpConfig(opType);
            if (opConfig != null)
            {
                disabled = (opConfig.NormalSettings.Detail == RunLogOpSetting.RunLogDetail.None && opConfig.ErrorSettings.Detail == RunLogOpSetting.RunLogDetail.None);
            }
            return disabled;
        }

        public bool GetCaptureOnlyMipWaveforms(RunLogOpConfig.OperationType opType)
        {
            bool captureOnlyMipWaveforms = false;
            RunLogOpConfig opConfig = GetRunLogOpConfig(opType);
            if (opConfig != null)
            {
                captureOnlyMipWaveforms = opConfig.CaptureOnlyMipWaveforms;
            }
            return captureOnlyMipWaveforms;
        }

        /// <summary>
        /// True when either the normal or the error setting logs DAQ results; false when the entry
        /// is missing.
        /// </summary>
        public bool CollectWaveforms(RunLogOpConfig.OperationType opType)
        {
            bool collect = false;
            RunLogOpConfig opConfig = GetRunLogOpConfig(opType);
            if (opConfig != null)
            {
                collect = opConfig.NormalSettings.LogDaqResults || opConfig.ErrorSettings.LogDaqResults;
            }

            return collect;
        }

        /// <summary>
        /// Leaves the program untouched when it is null. Otherwise each CaptureResultType is
        /// requested if it is not prohibited and is either required by the caller or listed in the
        /// entry's DaqResults; with no entry only required results count, and prohibition wins over
        /// both.
        /// </summary>
        public void UpdateDaqCaptureResults(RunLogOpConfig.OperationType opType,
            DaqProgram program,
            List<CaptureResultType> requiredResults,
            List<CaptureResultType> prohibittedResultTypes = null)
        {
            RunLogOpConfig opConfig = GetRunLogOpConfig(opType);
            if (program != null)
            {
                List<AnalyzerType> requestedResultTypes = new List<AnalyzerType>();
                foreach (CaptureResultType result in Enum.GetValues(typeof(CaptureResultType)).Cast<CaptureResultType>())
                {
                    if ((prohibittedResultTypes == null) ||
                        (!prohibittedResultTypes.Contains(result)))
                    {
                        if (requiredResults.Contains(result) ||
                                 (opConfig != null && opConfig.DaqResults.Contains(result)))
                        {
                            // Each result type maps to a single-bit AnalyzerType: a member with
                            // value 3 becomes 1 << 3 = 8.
                            int bitVal = 1 << (int)result;
                            requestedResultTypes.Add((AnalyzerType)bitVal);
                        }
                    }
                }

                // The array replaces any analyzer types already on the program, in the order
                // Enum.GetValues returned the result types.
                AnalyzerType[] resultTypeArray = new AnalyzerType[requestedResultTypes.Count];
                requestedResultTypes.CopyTo(resultTypeArray);
                program.Capture.Results.analyzerTypes = resultTypeArray;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    [Serializable]
    public class RunLogOpConfig
    {
        public enum OperationType
        {
            [System.Runtime.Serialization.EnumMember]
            PlateLoad,
            [System.Runtime.Serialization.EnumMember]
            PlateClassification,
            [System.Runtime.Serialization.EnumMember]
            Bootstrap,
            [System.Runtime.Serialization.EnumMember]
            Survey,
            [System.Runtime.Serialization.EnumMember]
            Transfer,
            [System.Runtime.Serialization.EnumMember]
            MipZSweep,
            [System.Runtime.Serialization.EnumMember]
            FireWaveform,
            [System.Runtime.Serialization.EnumMember]
            TransducerFrequencyResponse,
            [System.Runtime.Serialization.EnumMember]
            FocalSweep,
            [System.Runtime.Serialization.EnumMember]
            FindCenter,
            [System.Runtime.Serialization.EnumMember]
            FrequencyEQ
        }

        [DataMember]
        [XmlAttribute("Name")]
        [Category("Operation Name")]
        [Description("Name of the RunLog Operation")]
        public string Name { get; set; }

        [DataMember]
        public RunLogOpSetting NormalSettings { get; set; }

        [DataMember]
        public RunLogOpSetting ErrorSettings { get; set; }

        [DataMember]
        public bool CaptureOnlyMipWaveforms { get; set; }

        [DataMember]
        public List<CaptureResultType> DaqResults { get; set; }

        /// <summary>
        /// Same defaults CreateDefault sets: normal setting None, error setting ResultsAndEvents,
        /// no DAQ result types and no MIP-only capture.
        /// </summary>
        public RunLogOpConfig()
        {
            DaqResults = new List<CaptureResultType>();
            this.Name = string.Empty;
            this.NormalSettings = new RunLogOpSetting();
            this.ErrorSettings = new RunLogOpSetting();
            this.ErrorSettings.Detail = RunLogOpSetting.RunLogDetail.ResultsAndEvents;
            this.CaptureOnlyMipWaveforms = false;
        }

        /// <summary>
        /// Picks the normal or error setting and substitutes a new default when it is null, so
        /// callers never receive null.
        /// </summary>
        public RunLogOpSetting GetRunLogOpSetting(bool normal)
        {
            RunLogOpSetting setting = normal ? this.NormalSettings : this.ErrorSettings;
            if (setting == null)
            {
                setting = new RunLogOpSetting();
            }
            return setting;
        }

        public bool IsLogEnabled(bool isDaqResult, bool normal)
        {
            bool enabled = false;
            RunLogOpSetting setting = GetRunLogOpSetting(normal);
            if (setting != null)
            {
                if (isDaqResult)
                {
                    enabled = setting.LogDaqResults;
                }
                else
                {
                    enabled = (setting.Detail != RunLogOpSetting.RunLogDetail.None);
                }
            }
            return enabled;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    [Serializable]
    public class RunLogOpSetting
    {
        /// <summary>
        /// Ordered from least to most detail; code here only tests whether a value equals None.
        /// </summary>
        public enum RunLogDetail
        {
            [System.Runtime.Serialization.EnumMember]
            None,
            [System.Runtime.Serialization.EnumMember]
            Results,
            [System.Runtime.Serialization.EnumMember]
            ResultsAndEvents
        }

        [DataMember]
        public RunLogDetail Detail { get; set; }
        [DataMember]
        public bool LogDaqResults { get; set; }

        // Needed for serialization
        public RunLogOpSetting()
        {
            // A new setting logs nothing until configured.
            this.Detail = RunLogDetail.None;
            this.LogDaqResults = false;
        }
    }
}
