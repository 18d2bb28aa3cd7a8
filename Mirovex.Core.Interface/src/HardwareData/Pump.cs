/*
 * Describes one pump as a serializable settings record: its name and ID, three speeds in RPM, the
 * rotation that gives forward flow, a startup delay and one event condition per pump state, plus
 * enums for pump state, commanded mode and direction. Both constructors end by calling Init, which
 * writes the fixed defaults. A new pump therefore runs at 1200 RPM normally, 120 idle and 300
 * flushing, turns clockwise, waits 10 seconds at startup and has every event condition set to
 * Never.
 */
using Mirovex.Core.Interface.Attributes;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace Mirovex.Core.Interface.HardwareData
{   
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ParentNode((int)Data.CoreImageIndexEnum.Pump)]
    public class Pump
    {           

        /// <summary>
        /// On and Off are aliases with the same values as Running and Stopped, so code comparing
        /// states cannot tell them apart.
        /// </summary>
        [DataContract]
        public enum State
        {
            [EnumMember]
            Stopped,
            [EnumMember]
            Running,
            [EnumMember]
            Flushing,
            [EnumMember]
            PoweredOff,
            [EnumMember]
            Disconnected,
            [EnumMember]
            RunningDry,
            [EnumMember]
            Starting,
            [EnumMember]
            Decontaminating,
            [EnumMember]
            Disabled,
            [EnumMember]
            On = Running,
            [EnumMember]
            Off = Stopped
        }


        /// <summary>
        /// The lowercase members alias the main ones, so idle equals RunIdle and off equals Stop.
        /// Only decontam has its own value, 5, which follows PowerOff at 4.
        /// </summary>
        public enum Mode
        {
            [EnumMember]
            Stop,
            [EnumMember]
            RunNormal,
            [EnumMember]
            RunIdle,
            [EnumMember]
            Flush,
            [EnumMember]
            PowerOff,
            [EnumMember]
            decontam,
            [EnumMember]
            idle = RunIdle,
            [EnumMember]
            normal = RunNormal,
            [EnumMember]
            flush = Flush,
            [EnumMember]
            off = Stop
        }

        public enum RotationalDirection
        {
            [EnumMember]
            CounterClockwise,
            [EnumMember]
            Clockwise
        }

        /// <summary>
        /// Backward shares the value 0 with Reverse, and Forward is 1.
        /// </summary>
        public enum PumpFlowDirection
        {
            [EnumMember]
            Reverse,
            [EnumMember]
            Forward,
            [EnumMember]
            Backward = Reverse
        }

        /// <summary>
        ///     Name of pump
        /// </summary>
        [DataMember(Order = 1)]
        [XmlElement("Name")]
        [Description("The name of the Pump")]
        public string Name { get; set; }

        /// <summary>
        ///     The unique pump ID
        /// </summary>
        [DataMember(Order = 2)]
        [XmlElement("ID")]
        [Description("The ID of the Pump")]
        public int ID { get; set; }

        [DataMember(Order = 3)]
        [XmlElement("NormalSpeedRPM")]
        [Description("The speed of the pump during normal operations in revolutions per minute.")]
        public int NormalSpeedRPM { get; set; }

        /// <summary>
        /// The XML element name differs from the property name, and saved files use the element
        /// name. Renaming the property is harmless, but changing the string in XmlElement leaves
        /// values in existing files unread.
        /// </summary>
        [DataMember(Order = 4)]
        [XmlElement("IdleSpeedRevRPM")]
        [Description("The speed of the pump when idle in revolutions per minute.")]
        public int IdleSpeedRPM { get; set; }

        /// <summary>
        /// Three members share Order 4, and the data contract serializer breaks such ties by member
        /// name.
        /// </summary>
        [DataMember(Order = 4)]
        [XmlElement("FlushSpeedRevRPM")]
        [Description("The speed of the pump when flushing in revolutions per minute.")]
        public int FlushSpeedRPM { get; set; }


        [DataMember(Order = 4)]
        [XmlElement("ForwardDirection")]
        [Description("The rotational direction of pump for forward flow.")]
        public RotationalDirection ForwardDirection { get; set; }


        /// <summary>
        /// The event conditions have no Order, so the data contract serializer writes them before
        /// the ordered members.
        /// </summary>
        [DataMember]
        [XmlElement("PumpStoppedEventCondition")]
        [Description("Controls how events are generated when pump is stopped.")]
        public EventConditionType PumpStoppedEventCondition { get; set; }

        [DataMember]
        [XmlElement("PumpRunningEventCondition")]
        [Description("Controls how events are generated when pump is running.")]
        public EventConditionType PumpRunningEventCondition { get; set; }

        [DataMember]
        [XmlElement("PumpFlushingEventCondition")]
        [Description("Controls how events are generated when pump is flushing.")]
        public EventConditionType PumpFlushingEventCondition { get; set; }

        [DataMember]
        [XmlElement("PumpPoweredOffEventCondition")]
        [Description("Controls how events are generated when pump is powered off.")]
        public EventConditionType PumpPoweredOffEventCondition { get; set; }

        [DataMember]
        [XmlElement("PumpRunningDryEventCondition")]
        [Description("Controls how events are generated when pump is running dry.")]
        public EventConditionType PumpRunningDryEventCondition { get; set; }

        
        [DataMember]
        [XmlElement("PumpStartupTimeSeconds")]
        [Description("Number of seconds to delay after turning the pump on before using it.")]
        public double PumpStartupTimeSeconds { get; set; }
        

        /// <summary>
        /// ID is left at 0 here.
        /// </summary>
        public Pump()
        {
            Name = "";
            Init();
        }

        public Pump(string name, int id)
        {         
            Name = name;         
            ID = id;
           
            Init();           
        }

        /// <summary>
        /// Init overwrites the speeds, direction, startup time and event conditions but leaves Name
        /// and ID alone, so calling it on a loaded pump resets those settings. The data contract
        /// serializer skips constructors when it deserializes. These defaults therefore apply only
        /// to objects built in code or by XmlSerializer, which calls the parameterless constructor.
        /// </summary>
        public void Init()
        {
            NormalSpeedRPM = 1200;
            IdleSpeedRPM = 120;
            FlushSpeedRPM = 300;
            ForwardDirection = RotationalDirection.Clockwise;
            PumpStartupTimeSeconds = 10.0;
            PumpStoppedEventCondition = EventConditionType.Never;
            PumpRunningEventCondition = EventConditionType.Never;
            PumpFlushingEventCondition = EventConditionType.Never;
            PumpPoweredOffEventCondition = EventConditionType.Never;
            PumpRunningDryEventCondition = EventConditionType.Never;
        }
        
        /// <summary>
        /// Returns Name alone, so two pumps with the same name look identical in lists. The result
        /// is null if the name constructor was given null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
     
    }
}
