/*
 * Describes a configurable list of instrument event triggers as a DataBase settings object stored
 * under a fixed file name. Each EventTriggerDefinition pairs a name with a regular-expression
 * filter, a log level, a format string, a refire flag and an EventScript that holds script source
 * and assembly text. None of these classes matches events, logs anything or runs scripts; they
 * only hold the data. Init restores the list if deserialization left it null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    [ZippedData]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class InstrumentEventTriggerParameters : DataBase
    {
        /// <summary>
        /// Filename returns this constant for every instance, so all instances share one file name.
        /// </summary>
        public const string EVENTPARAMETERS_NAME = "InstrumentEventTriggers.cfg";

        public InstrumentEventTriggerParameters(): base()
        {
            EventTriggers = new List<EventTriggerDefinition>();
        }

        /// <summary>
        /// Because XmlElement is applied to a list, XmlSerializer writes each trigger as a repeated
        /// EventTrigger element with no wrapper element. On reading, XmlSerializer adds items to
        /// the empty list the constructor created, so the result holds only the file's entries.
        /// </summary>
        [ParentNode("EventTriggers", 9)]
        [DataMember]
        [XmlElement("EventTrigger")]
        [Browsable(true)]
        [Description("List of event triggers")]
        public List<EventTriggerDefinition> EventTriggers { get; set; }

        /// <summary>
        /// XmlIgnore and Browsable(false) keep the fixed file name out of the serialized XML and
        /// out of property grids.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override string Filename => EVENTPARAMETERS_NAME;

        /// <summary>
        /// Replaces a null EventTriggers with an empty list, which covers DataContractSerializer
        /// output because that serializer does not run the constructor. An existing list, even an
        /// empty one, is kept as is.
        /// </summary>
        public override void Init()
        {
            if (EventTriggers == null)
            {
                EventTriggers = new List<EventTriggerDefinition>();
            }
        }
    }

    [Serializable]
    [DataContract]
    [ParentNode(10)]
    public class EventTriggerDefinition
    {
        /// <summary>
        /// The defaults leave the filter, script text and format string empty rather than null,
        /// with logging at Error and refire off.
        /// </summary>
        public EventTriggerDefinition()
        {
            Name = "not set";
            Refire = false;
            EventFilter = new EventFilter();
            LogLevel = LogLevel.Error;
            Script = new EventScript();
            LogFormatString = String.Empty;
        }

        [DataMember]
        [XmlElement("Name")]
        [Description("The event name")]
        public string Name { get; set; }

        [DataMember]
        [XmlElement("EventFilter")]
        [Description("The event filter expressed as a regular expression")]
        public EventFilter EventFilter { get; set; }

        [DataMember]
        [XmlElement("Refire")]
        [Description("If true, send the event up the chain")]
        public bool Refire { get; set; }

        [DataMember]
        [XmlElement("LogLevel")]
        [Description("The log level for the event")]
        public LogLevel LogLevel { get; set; }

        [DataMember]
        [XmlElement("LogFormatString")]
        [Description("A format string for logging data")]
        public string LogFormatString { get; set; }

        [DataMember]
        [XmlElement("Script")]
        [Description("The script to run when the event is received")]
        public EventScript Script { get; set; }

        /// <summary>
        /// Returning Name makes lists and property grids show each trigger by its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    [DataContract]
    public class EventScript
    {
        public EventScript()
        {
            ScriptSource = String.Empty;
            ScriptAssembly = String.Empty;
        }

        [DataMember]
        [XmlElement("ScriptSource")]
        [Description("The script source")]
        public string ScriptSource { get; set; }

        [DataMember]
        [XmlElement("ScriptAssembly")]
        [Description("The script assembly")]
        public string ScriptAssembly { get; set; }
    }

    [Serializable]
    [DataContract]
    public class EventFilter
    {
        public EventFilter()
        {
            Filter = String.Empty;
        }

        [DataMember]
        [XmlElement("Filter")]
        [Description("The event filter expressed as a regular expression")]
        public string Filter { get; set; }

        /// <summary>
        /// Returns the raw filter text, so an unset filter shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            return Filter;
        }
    }
}
