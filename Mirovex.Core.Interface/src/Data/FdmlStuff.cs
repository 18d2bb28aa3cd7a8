/*
 * Defines the saved configuration for feature detection. Named feature sets (Fdml) each hold an
 * ordered list of FdmlFeature timing and amplitude rules. FdmlParameters keeps the persisted sets
 * alongside a separate in-memory list, and name lookups search the persisted list before the
 * in-memory one. The XmlAttribute/XmlElement and DataMember attributes drive both XML and
 * data-contract serialization, and ExpandableObjectConverter lets property grids expand the nested
 * objects. NamedProperty and NamedProperties store arbitrary values as XML text through
 * CoreHelper, keyed by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

//IMPORTANT NOTE, do not change any data member names, adding a variable is fine.  Changing names will break saving and loading of current profiles.
namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// FDML stands for Feature Data Markup Language
    /// </summary>
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))] // used for property grids in the users manager
    [Serializable, XmlRoot("Fdml"), Mirovex.Core.Interface.Attributes.ParentNode(8)]
    public class Fdml
    {
        /// <summary>
        /// Used as the display text by ToString, as the exact lookup key in FdmlParameters.GetFdml,
        /// and as the prefix of every VerifyFdml message.
        /// </summary>
        [Category("FDML Name"),
        Description("Name of the FDML Feature Set"),
        XmlAttribute("Name"),
        DataMember]
        public string Name { get; set; }

        [Category("FDML Set Data"),
        Description("Name of the FDML Feature Set"),
        XmlAttribute("PlateName"),
        DataMember]
        public string PlateName { get; set; }

        [Category("FDML Set Data"),
        Description("Name of the FDML Feature Set"),
        XmlAttribute("FluidName"),
        DataMember]
        public string FluidName { get; set; }


        /// <summary>
        /// List order matters, because VerifyFdml requires BB at index 0. The parameterless
        /// constructor does not create this list, so it is null until it is assigned or
        /// deserialized; AssessBbTbSr and VerifyFdml both accept a null list.
        /// </summary>
        [Daq.StopDrillDown,
        Category("FDML Set Data"),
        Browsable(false),
        XmlElement("DefinedFeatures"),
        DataMember]
        public List<FdmlFeature> DefinedFeatures { get; set; }

        /// <summary>
        /// AssessBbTbSr returns its result without storing it here, so this flag changes only when
        /// it is set directly or loaded from saved data.
        /// </summary>
        [Category("FDML Set Data"),
        Browsable(false),
        XmlElement("ContainsBbTbSr"),
        DataMember]
        public bool ContainsBbTbSr { get; set; } //Indicates that minimum features are in the set. Note that X Y timings are now dependent on current plate loaded.


        // Methods
        public Fdml()
        {
            // XmlSerializer needs this parameterless constructor, and DeepClone relies on it; it
            // leaves Name and DefinedFeatures null.
            ContainsBbTbSr = false;
        }

        /// <summary>
        /// Builds a set named "default" holding BB, TB and SR in that order, so it satisfies both
        /// VerifyFdml's ordering rule and AssessBbTbSr. SR gets a 0 to 100000 ns window.
        /// ContainsBbTbSr stays false.
        /// </summary>
        public Fdml(bool createDefault) : this()
        {
            Name = "default";
            DefinedFeatures = new List<FdmlFeature>();
            DefinedFeatures.Add(new FdmlFeature(Daq.Feature.FeatureEnum.BB, 0, 0));
            DefinedFeatures.Add(new FdmlFeature(Daq.Feature.FeatureEnum.TB, 0, 0));
            DefinedFeatures.Add(new FdmlFeature(Daq.Feature.FeatureEnum.SR, 0, 100000));
        }

        /// <summary>
        /// Returns true only when the list exists, has at least three entries and contains at least
        /// one BB, one TB and one SR. Order and duplicates are not checked here; for example, [SR,
        /// TB, BB, BB] returns true.
        /// </summary>
        public bool AssessBbTbSr()
        {
            bool tmp = false;
            if (DefinedFeatures != null)
            {
                if (DefinedFeatures.Count > 2)
                {
                    if (DefinedFeatures.Find(x => x.Feature == Daq.Feature.FeatureEnum.BB) != null)
                    {
                        if (DefinedFeatures.Find(x => x.Feature == Daq.Feature.FeatureEnum.TB) != null)
                        {
                            if (DefinedFeatures.Find(x => x.Feature == Daq.Feature.FeatureEnum.SR) != null)
                                tmp = true;
                        }
                    }
                }
            }

            return tmp;
        }

        /// <summary>
        /// Appends one message per broken rule and returns false if any rule fails. The rules apply
        /// only when the list has at least two entries and includes a BB: BB must be first, and BB,
        /// TB and SR may each appear at most once. For example, [TB, BB, SR] yields the single
        /// message "&lt;Name&gt; - If BB is a feature in your set, it must be first." and returns
        /// false. A list without a BB passes even if TB repeats.
        /// </summary>
        public bool VerifyFdml(List<string> issues)
        {
            bool success = true;

            // A null argument is replaced by a local list, so in that case the caller sees only
            // the return value.
            if (issues == null)
                issues = new List<string>();

            // we only need to check if we have a defined feature list.
            // since 1.2.927 (26.1.126) the defined features may be empty, which indicates we don't have x/y steps defined
            if (DefinedFeatures != null && DefinedFeatures.Count > 1)
            {
                if (DefinedFeatures.Find(x => x.Feature == Daq.Feature.FeatureEnum.BB) != null)
                {
                    if (DefinedFeatures[0].Feature != Daq.Feature.FeatureEnum.BB)
                    {
                        issues.Add(string.Format("{0} - If BB is a feature in your set, it must be first.", Name));
                        success = false;
                    }

                    if (DefinedFeatures.FindAll(x => x.Feature == Daq.Feature.FeatureEnum.BB).Count > 1)
                    {
                        issues.Add(string.Format("{0} - You may only define one BB feature in your set.", Name));
                        success = false;
                    }

                    if (DefinedFeatures.FindAll(x => x.Feature == Daq.Feature.FeatureEnum.TB).Count > 1)
                    {
                        issues.Add(string.Format("{0} - You may only define one TB feature in your set.", Name));
                        success = false;
                    }

                    if (DefinedFeatures.FindAll(x => x.Feature == Daq.Feature.FeatureEnum.SR).Count > 1)
                    {
                        issues.Add(string.Format("{0} - You may only define one SR feature in your set.", Name));
                        success = false;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Copies the object by writing it to XML and reading it back, using its runtime type. Only
        /// XML-mapped public read/write members survive the round trip, so each cloned
        /// FdmlFeature's XmlIgnore sample caches return to the constructor's -1.
        /// </summary>
        public virtual object DeepClone()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                xmlSerializer.Serialize(memoryStream, this);
                // Rewinds the stream so that deserialization reads from the start of the XML that
                // was just written.
                memoryStream.Position = 0;
                return xmlSerializer.Deserialize(memoryStream);
            }
        }

        public override string ToString()
        {
            return Name;
        }

    }

    [Serializable, XmlRoot("FdmlFeature"), DataContract, TypeConverter(typeof(ExpandableObjectConverter))] // used for property grids in the users manager
    public class FdmlFeature
    {
        // Data Members
        [Category("Feature Detection Parameters"),
        Description("Optionally enter a descriptive name of the feature to detect"),
        XmlAttribute("FeatureName"),
        DataMember]
        public string FeatureName { get; set; }
        [Category("Feature"),
        Description("Set the feature, Like BB, TB, TB1, SR, SR1 etc."),
        XmlAttribute("Feature"),
        DataMember]
        public Daq.Feature.FeatureEnum Feature { get; set; }
        [Category("Feature"),
        Description("Set the feature to which this feature's timing parameter is relative, default is TB"),
        XmlAttribute("RelativeToFeature"),
        DataMember]
        public Daq.Feature.FeatureEnum RelativeToFeature { get; set; }
        /// <summary>
        /// Converted to a sample count, once, by GetMinSpacingSamplesFromLastFeature.
        /// </summary>
        [Category("Feature Detection Parameters"),
        Description("Set the minimum spacing from the last feature required to call this feature. Note this is ignored for BB and TB, TB uses the plate's thickness."),
        XmlElement("MinimumSpacingNs"),
        DataMember]
        public int MinimumSpacingNs { get; set; }
        [Category("Feature Detection Parameters"),
        Description("Set the maximum spacing from the previous feature required to call this feature. Note this is ignored for BB and TB, TB uses the plate's thickness."),
        XmlElement("MaximumSpacingNs"),
        DataMember]
        public int MaximumSpacingNs { get; set; }

        /// <summary>
        /// Caches the sample count, where -1 means not yet computed. The getter is private, so the
        /// value is read only through GetMinSpacingSamplesFromLastFeature. XmlIgnore and the
        /// missing DataMember keep it out of saved data.
        /// </summary>
        [Browsable(false),
        XmlIgnore]
        public int MinSpacingSamplesFromLastFeature { private get; set; }
        [Browsable(false),
        XmlIgnore]
        public int MaxSpacingSamplesFromLastFeature { private get; set; }
        [Category("Feature Detection Parameters"),
        Description("Set the threshold voltage a peak must surpase to be considered for this feature"),
        XmlElement("MinimumVPP"),
        DataMember]
        public int MinimumVPP { get; set; }
        [Category("Feature Detection Parameters"),
        Description("Set the minimum time for this feature in nanoseconds"),
        XmlElement("MinimumTimeNanoSeconds"),
        DataMember]
        public int MinimumTimeNanoSeconds { get; set; }
        [Category("Feature Detection Parameters"),
        Description("Use the peak within the specified ToF window with the maximum amplitude rather than the first qualified peak"),
        XmlElement("UseMaxAmplitude"),
        DataMember]
        public bool UseMaxAmplitude { get; set; }
        /// <summary>
        /// The constructor default of -1 means no amplitude limit.
        /// </summary>
        [Category("Feature Detection Parameters"),
        Description("Disqualify peaks that exceed the given maximum amplitude. -1 or less allows any amplitude."),
        XmlElement("MaximumAmplitude"),
        DataMember]
        public int MaximumAmplitude { get; set; }
        [Category("Feature Detection Parameters"),
        Description("If true, use the current plate's thickness rather than the specified timings for determining TB. False uses given timings."),
        XmlElement("UsePlateThicknessForTBTiming"),
        DataMember]
        public bool UsePlateThicknessForTBTiming { get; set; }
        [Category("Feature Detection Parameters"),
        Description("If true, feature(s) in an overlapping window the saturated peak will take precedence over the prior feature and the prior feature will be removed or ghosted."),
        XmlElement("SetAsFeatureIfSaturatedInOverlappedWindow"),
        DataMember]
        public bool SetAsFeatureIfSaturatedInOverlappedWindow { get; set; }
        [Category("Ghosting"),
        Description("If true and another peak takes precedence within the same window, allow this peak to be ghosted"),
        XmlElement("AllowGhosting"),
        DataMember]
        public bool AllowGhosting { get; set; }
        [Category("Ghosting"),
        Description("If ghosting is enabled and this another peak took precedence, create a ghost parameter with this given amplitude"),
        XmlElement("GhostingAmplitudeCounts"),
        DataMember]
        public int GhostingAmplitudeCounts { get; set; }
        [Category("Ghosting"),
        Description("If true and another peak takes precence within the same window, allow this peak to be ghosted"),
        XmlElement("GhostTimeAfterLastPeakNs"),
        DataMember]
        public int GhostTimeAfterLastPeakNs { get; set; }

        /// <summary>
        /// Sets the defaults: a BB feature relative to TB, a 0 to 100000 ns spacing window,
        /// MinimumVPP of 100 and no amplitude cap. Both sample caches start at -1, so the first
        /// call to each getter computes its value.
        /// </summary>
        public FdmlFeature()
        {
            Feature = Daq.Feature.FeatureEnum.BB;
            RelativeToFeature = Daq.Feature.FeatureEnum.TB;
            FeatureName = string.Empty;
            MinimumSpacingNs = 0;
            MaximumSpacingNs = 100000;
            MinimumVPP = 100;
            MinSpacingSamplesFromLastFeature = -1;
            MaxSpacingSamplesFromLastFeature = -1;
            // max amp feature
            UseMaxAmplitude = false;
            MaximumAmplitude = -1;
            UsePlateThicknessForTBTiming = true;
            SetAsFeatureIfSaturatedInOverlappedWindow = false;
            AllowGhosting = false;
            GhostingAmplitudeCounts = 0;
            GhostTimeAfterLastPeakNs = 0;
        }
        /// <summary>
        /// Computes the count on the first call and returns the cached value afterwards, so later
        /// changes to MinimumSpacingNs take effect only after the cache is reset to a negative
        /// value. The count is MinimumSpacingNs × NumDigitizers × SAMPLE_RATE_MHZ / 1000, truncated
        /// to an int. For example, 500 ns at a rate of 100 gives 500×10×100/1000 = 500 samples.
        /// Zero or negative spacing gives 0.
        /// </summary>
        public double GetMinSpacingSamplesFromLastFeature()
        {
            if (MinSpacingSamplesFromLastFeature < 0)
            {
                int NumDigitizers = 10;
                int SampleRate = Daq.DaqBase.SAMPLE_RATE_MHZ;

                if (MinimumSpacingNs > 0)
                    MinSpacingSamplesFromLastFeature = (int)((MinimumSpacingNs * NumDigitizers * SampleRate) / 1000f);
                else
                    MinSpacingSamplesFromLastFeature = 0;
            }

            return MinSpacingSamplesFromLastFeature;
        }
        /// <summary>
        /// Works the same way as the minimum getter, but uses MaximumSpacingNs. With the default
        /// 100000 ns and a rate of 100, for example, it gives 100000×10×100/1000 = 100000 samples.
        /// </summary>
        public double GetMaxSpacingSamplesFromLastFeature()
        {
            if (MaxSpacingSamplesFromLastFeature < 0)
            {
                int NumDigitizers = 10;
                int SampleRate = Daq.DaqBase.SAMPLE_RATE_MHZ;

                if (MaximumSpacingNs > 0)
                    MaxSpacingSamplesFromLastFeature = (int)((MaximumSpacingNs * NumDigitizers * SampleRate) / 1000f);
                else
                    MaxSpacingSamplesFromLastFeature = 0;
            }

            return MaxSpacingSamplesFromLastFeature;
        }

        public FdmlFeature(Daq.Feature.FeatureEnum feature) : this()
        {
            Feature = feature;
        }

        /// <summary>
        /// Used by the Fdml default set to give each feature its spacing window. All other fields
        /// keep the parameterless defaults.
        /// </summary>
        public FdmlFeature(Daq.Feature.FeatureEnum feature, int minimumSpacingNs, int maximumSpacingNs) : this()
        {
            Feature = feature;
            MinimumSpacingNs = minimumSpacingNs;
            MaximumSpacingNs = maximumSpacingNs;
        }

        /// <summary>
        /// Shows the Feature value's text, a space, then FeatureName, so an unnamed feature ends
        /// with a trailing space.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", Feature.ToString(), FeatureName);
        }
    }

    /// <summary>
    /// The set of Fdml definitions saved under FDML_PARAMETERS_NAME. It also keeps a second list
    /// that lives only in memory.
    /// </summary>
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter)), Serializable, XmlRoot("FdmlParameters"), Mirovex.Core.Interface.Attributes.ZippedData]
    public class FdmlParameters : DataBase
    {
        public const string FDML_PARAMETERS_NAME = "FdmlParameters.cfg";

        [Mirovex.Core.Interface.Attributes.ParentNode("FDML", 7)]
        [XmlElement("Fdml"), DataMember]
        public List<Fdml> FeatureDetectionParameters { get; set; }

        /// <summary>
        /// This private property has no DataMember, so neither XmlSerializer nor the data-contract
        /// serializer writes it. Sets placed here disappear when the object is reloaded.
        /// </summary>
        [Browsable(false)]
        List<Fdml> FeatureDetectionParametersRAMOnly { get; set; }

        [Browsable(false),
        XmlIgnore]
        public override string Filename
        {
            get { return FDML_PARAMETERS_NAME; }
        }


        public FdmlParameters() : base()
        {
        }

        /// <summary>
        /// Creates either list only if it is null, so existing contents are kept. GetFdml
        /// dereferences the persisted list and AddFeatureDetectionParametersRAMOnly dereferences
        /// the in-memory list, so Init or a setter must run first.
        /// </summary>
        public override void Init()
        {
            if (FeatureDetectionParameters == null)
                FeatureDetectionParameters = new List<Fdml>();

            if (FeatureDetectionParametersRAMOnly == null)
                FeatureDetectionParametersRAMOnly = new List<Fdml>();
        }

        public void CreateNewFeatureDetectionParametersRAMOnly()
        {
            // Replaces the in-memory list, dropping any sets it held.
            FeatureDetectionParametersRAMOnly = new List<Fdml>();
        }

        public void AddFeatureDetectionParametersRAMOnly(Fdml fdml)
        {
            FeatureDetectionParametersRAMOnly.Add(fdml);
        }

        public List<Fdml> GetFeatureDetectionParametersRAMOnly()
        {
            return FeatureDetectionParametersRAMOnly;
        }

        public void SetFeatureDetectionParametersRAMOnly(List<Fdml> fdmls)
        {
            // Stores the given list itself, not a copy. A null argument is accepted; GetFdml
            // tolerates it, but AddFeatureDetectionParametersRAMOnly would then fail.
            FeatureDetectionParametersRAMOnly = fdmls;
        }

        /// <summary>
        /// We must always find the right fdml, first check the file version, if not, check the ram only version as the user may still be modifying things and not saved yet.
        /// </summary>
        public Fdml GetFdml(string fdmlName, bool includeRAMFDML = true)
        {
            // Names are matched with a case-sensitive ==, and the first match wins. If a name
            // exists in both lists, the persisted set is returned. When neither list matches, or
            // includeRAMFDML is false and the persisted list has no match, the result is null.
            Fdml fdml = null;
            fdml = FeatureDetectionParameters.Find(x => x.Name == fdmlName);
            if ((fdml == null) && includeRAMFDML && FeatureDetectionParametersRAMOnly != null)
                fdml = FeatureDetectionParametersRAMOnly.Find(x => x.Name == fdmlName);

            return fdml;
        }

        /// <summary>
        /// No checks are made, so every instance verifies as valid.
        /// </summary>
        public override bool VerifyData(List<object> allParameterData)
        {
            return true;
        }
    }

    /// <summary>
    /// Carries a device name, an event type, a message and an id for IO status notifications.
    /// </summary>
    [DataContract]
    public class IOStatusEventArgs : EventArgs
    {
        [DataMember]
        public string DeviceName { get; set; }
        [DataMember]
        public Mirovex.Core.Interface.Data.NodeEventType EventType { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int EventId { get; set; }

        public IOStatusEventArgs()
            : base()
        {
            // The parameterless form starts with NodeEventType.None and leaves the other fields at
            // their defaults.
            this.EventType = Mirovex.Core.Interface.Data.NodeEventType.None;
        }

        public IOStatusEventArgs(string name, Mirovex.Core.Interface.Data.NodeEventType eventType, string message, int eventId)
            : base()
        {
            this.DeviceName = name;
            this.EventType = eventType;
            this.Message = message;
            this.EventId = eventId;
        }
    }

    /// <summary>
    /// Holds one value as XML text together with the text of its type. Type is informational only:
    /// reads use whatever type the caller requests.
    /// </summary>
    [Serializable, DataContract]
    public class NamedProperty
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string Value { get; set; }

        public NamedProperty()
        {
        }

        public NamedProperty(string name, string type, string value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public NamedProperty(string name, System.Type type, string value)
            : this(name, type.ToString(), value)
        {
        }

        /// <summary>
        /// Casts the converted object to T, so a result that is not a T makes the cast throw.
        /// </summary>
        public T GetValue<T>()
        {
            return (T)GetValue(typeof(T));
        }

        public object GetValue(System.Type type)
        {
            return CoreHelper.FromXMLString(Value, type);
        }

        public void SetValue<T>(string name, T value)
        {
            this.Name = name;
            SetValue(value);
        }

        public void SetValue<T>(T value)
        {
            // Records the runtime type rather than T; for example, SetValue<object>(5) stores the
            // Int32 type's name. A null value throws here, before any conversion.
            Type = value.GetType().ToString();
            Value = CoreHelper.ToXMLString(value, false); // generates XML w/o xmldecls
        }

    }

    /// <summary>
    /// A dictionary of NamedProperty entries keyed by name, with typed access and a default when a
    /// name is missing.
    /// </summary>
    [Serializable, DataContract]
    public class NamedProperties
    {
        [DataMember]
        public Dictionary<string, NamedProperty> Properties { get; set; }

        public NamedProperties()
        {
            Properties = new Dictionary<string, NamedProperty>();
        }

        public NamedProperties(List<NamedProperty> properties)
        {
            this.Properties = new Dictionary<string, NamedProperty>();
            // Dictionary.Add throws on a duplicate or null name, so the input list must have
            // unique, non-null names.
            foreach (NamedProperty np in properties)
                Properties.Add(np.Name, np);
        }

        public T GetValue<T>(string name)
        {
            return GetValue<T>(name, default(T));
        }

        /// <summary>
        /// Returns defaultValue when the name is absent. Otherwise the stored XML is converted to
        /// T; the stored Type text is not used.
        /// </summary>
        public T GetValue<T>(string name, T defaultValue)
        {
            T retVal = defaultValue;
            if (Properties.ContainsKey(name))
                retVal = Properties[name].GetValue<T>();
            return retVal;
        }

        public void SetValue<T>(string name, T value)
        {
            // Updates the existing entry in place, keeping its Name. Otherwise it creates a new
            // property whose Name matches the dictionary key.
            if (Properties.ContainsKey(name))
                Properties[name].SetValue(value);
            else
            {
                NamedProperty property = new NamedProperty();
                property.SetValue(name, value);
                Properties.Add(name, property);
            }
        }

        /// <summary>
        /// Produces a header line, then one "name,value" line per entry. Each value is written as
        /// its stored XML text without quoting.
        /// </summary>
        public string Report()
        {
            string report = "Property,value" + Environment.NewLine;
            foreach (NamedProperty v in Properties.Values)
                report += v.Name + "," + v.Value + Environment.NewLine;

            return report;
        }
    }
}
