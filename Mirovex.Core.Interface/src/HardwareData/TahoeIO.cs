/*
 * Holds the configuration of one IO node on a CAN bus: admin and address settings, event intervals
 * and conditions, power behaviour, sensor lists and high-voltage defaults. The class is marked for
 * data-contract and XML serialization and for display in a property grid. The constructor gives a
 * stubbed node with empty lists and the fixed ID, while Init replaces the sensor lists with a
 * default layout whose names and IDs come from the nested enums. The lookup methods gather digital
 * sensors (loose inputs plus each switch group's sensors) and analog inputs (humidity, plate
 * height, temperature) into new lists. They return the first entry matching a name or ID, or null.
 */
using Mirovex.Core.Interface.Attributes;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface;
using System.Linq;

namespace Mirovex.Core.Interface.HardwareData
{
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DrillDown]
    public class TahoeIO : Parameters
    {
        #region General Node Configuration
        [DataMember(Order = 1)]
        [Category("Admin")]
        [XmlElement("Name")]
        [Description("Name")]
        public override string Name { get; set; }
        [DataMember(Order = 2)]
        [Category("Admin")]
        [XmlElement("Stubbed")]
        [Description("If true, node is stubbed")]
        public override bool Stubbed { get; set; }
        [DataMember(Order = 1)]
        [Category("Admin")]
        [XmlAttribute("AutoLoad")]
        [Description("True to automatically load the node, false to leave it")]
        public bool AutoLoad { get; set; }

        [DataMember(Order = 1)]
        [Category("Node Address")]
        [XmlElement("CanBus")]
        [Description("The CAN bus the node is on")]
        public override CanBusID CanBus { get; set; }
        [DataMember(Order = 2)]
        [Category("Node Address")]
        [XmlElement("ID")]
        [Description("ID used to reference device over the CAN network. Note for this node it is fixed.")]
        public override int ID { get; set; }
        /// <summary>
        /// The address has no setter and is rebuilt on every get from CanBus and ID, so it always
        /// follows those two; it carries no DataMember.
        /// </summary>
        [Category("Node Address")]
        public override NodeAddress Address
        {
            get { return new NodeAddress(CanBus, NodeType.IO, ID); }
        }

        /// <summary>
        /// Static, so neither serializer writes it. The constructor copies it into ID, but ID keeps
        /// its setter, so a loaded value replaces it.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public static readonly int FIXED_NODE_ID = 15;
        #endregion

        #region Events
        [DataMember]
        [Category("Events")]
        [XmlElement("WarningEventIntervalSeconds")]
        [Description("If you're reading this, go yell at Sam to write a real description already.")]
        public int WarningEventIntervalSeconds { get; set; }

        [DataMember]
        [Category("Events")]
        [XmlElement("ErrorEventIntervalSeconds")]
        [Description("If you're reading this, go yell at Sam to write a real description already.")]
        public int ErrorEventIntervalSeconds { get; set; }

        [DataMember]
        [Category("Events")]
        [XmlElement("SystemErrorEventCondition")]
        [Description("If you're reading this, go yell at Sam to write a real description already.")]
        public EventConditionType SystemErrorEventCondition { get; set; }

        [DataMember]
        [Category("Events")]
        [XmlElement("SystemWarningEventCondition")]
        [Description("If you're reading this, go yell at Sam to write a real description already.")]
        public EventConditionType SystemWarningEventCondition { get; set; }
        #endregion

        #region System Settings
        [DataMember(Order = 1)]
        [Category("System Settings")]
        [XmlElement("PowerSwitchId")]
        [Description("ID of the system controllers' power switch that controls power to this IO Node")]
        public override int PowerSwitchId { get; set; }
        [DataMember(Order = 2)]
        [Category("System Settings")]
        [XmlElement("TurnOffOnPowerFail")]
        [Description("If true, turn node off during power failure")]
        public override bool TurnOffOnPowerFail { get; set; }
        [DataMember(Order = 3)]
        [Category("System Settings")]
        [XmlElement("TurnOffOnEMO")]
        [Description("If true, turn node off when Emergency Off is hit")]
        public override bool TurnOffOnEMO { get; set; }
        #endregion

        #region Sensor Configuration
        /// <summary>
        /// Holds only sensors outside any group; GetAllDigitalSensors joins these with every
        /// group's sensors.
        /// </summary>
        [DataMember]
        [Category("Sensors")]
        [XmlElement("DigitalInputs")]
        [Description("List of digital inputs NOT part of a switch group")]
        [ParentNode("Digital Inputs", 4)]
        public List<DigitalSensor> DigitalInputs { get; set; }

        [DataMember]
        [Category("Sensors")]
        [XmlElement("SwitchGroups")]
        [Description("List of available switch groups")]
        [ParentNode("DIO Groups", 39)]
        public List<SwitchGroup> SwitchGroups { get; set; }

        [DataMember]
        [Category("Sensors")]
        [XmlElement("HumiditySensors")]
        [Description("Humidity sensor configuration")]
        [ParentNode("Humidity Sensor", 41)]
        public List<HumiditySensor> HumiditySensors { get; set; }

        [DataMember]
        [Category("Sensors")]
        [XmlElement("TemperatureSensors")]
        [Description("List of available temperature sensors")]
        [ParentNode("Temperature Sensors", 43)]
        public List<TemperatureSensor> TemperatureSensors { get; set; }

        [DataMember]
        [Category("Sensors")]
        [XmlElement("LeakSensors")]
        [Description("List of leak sensors used - Currently not in use and are TBD")]
        [ParentNode("Leak Sensors", 34)]
        public List<LeakSensor> LeakSensors { get; set; }

        [DataMember]
        [Category("UltraVolt")]
        [XmlElement("DefaultCurrentLimitmA")]
        [Description("Default current limit setting in milliamperes")]
        public double DefaultCurrentLimitmA { get; set; }

        [DataMember]
        [Category("UltraVolt")]
        [XmlElement("DefaultOutputVoltagekV")]
        [Description("Default output voltage setting in kV")]
        public double DefaultOutputVoltagekV { get; set; }

        [DataMember]
        [Category("UltraVolt")]
        [XmlElement("UltraVoltDisconnectedPriority")]
        [Description("Optionally configure an event to be fired if the high voltage amplifier is unexpectedly disconnected while in use")]
        public EventConditionType UltraVoltDisconnectedPriority { get; set; }

        [DataMember]
        [Category("Electronics Cage")]
        [XmlElement("FanSpeedMinThresholdRPM")]
        [Description("The minimum RPM each fan must be turning before an error is thrown. Set below 0 to disable.")]
        public int FanSpeedMinThresholdRPM { get; set; }

        /// <summary>
        /// These are static fixed bounds rather than per-node settings, so no configuration file
        /// carries them.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public static readonly double MAX_VOLTAGE_kV = 5.0; // represents 10.0 kV range from -5 to 5

        [XmlIgnore]
        [Browsable(false)]
        public static readonly double MIN_VOLTAGE_kV = -5.0; // represents 10.0 kV range from -5 to 5

        [XmlIgnore]
        [Browsable(false)]
        public static readonly double MAX_CURRENT_mA = 100.0;  // represents 100 mA range from 0 to 100

        [XmlIgnore]
        [Browsable(false)]
        public static readonly double MIN_CURRENT_mA = 0.0;

        [DataMember]
        [Category("Plate Crash Detection")]
        [XmlElement("PlateCrashConfig")]
        [Description("")]
        [ParentNode("Plate Height Sensor", 44)]
        public PlateHeightSensor PlateCrashConfig { get; set; }
        #endregion

        /// <summary>
        /// DataContractSerializer does not run this constructor, so a node loaded that way can have
        /// null lists; the lookup methods below check for that. Event and UltraVolt settings are
        /// not set here and keep their type defaults.
        /// </summary>
        public TahoeIO() : base()
        {
            this.Name = "TahoeIO";
            this.AutoLoad = false;
            this.Stubbed = true;
            this.ID = FIXED_NODE_ID;
            // Below zero, which by the property's own description turns the fan speed check off.
            this.FanSpeedMinThresholdRPM = -1;
            this.DigitalInputs = new List<DigitalSensor>();
            this.TemperatureSensors = new List<TemperatureSensor>();
            this.HumiditySensors = new List<HumiditySensor>();
            this.PlateCrashConfig = new PlateHeightSensor();
            this.SwitchGroups = new List<SwitchGroup>();
            this.LeakSensors = new List<LeakSensor>();
        }

        /// <summary>
        /// Discards whatever the sensor lists held and builds the default layout. DigitalInputs is
        /// left empty because every default digital sensor sits inside a switch group.
        /// </summary>
        public void Init()
        {
            // Input switch groups
            this.DigitalInputs = new List<DigitalSensor>();
            this.SwitchGroups = new List<SwitchGroup>();
            // Each group takes its name and ID from SwitchGroupName (Dryer is 3), and each
            // sensor's ID is its DigitalSensorID value, so lookups by enum value find them.
            this.SwitchGroups.Add(new SwitchGroup(SwitchGroupName.Dryer.ToString(), 3, 
                new() { new DigitalSensor(DigitalSensorID.DryerUp.ToString(), (int)DigitalSensorID.DryerUp),
                new DigitalSensor(DigitalSensorID.DryerDown.ToString(), (int)DigitalSensorID.DryerDown) }));
            this.SwitchGroups.Add(new SwitchGroup(SwitchGroupName.MSInterlock.ToString(), 2,
                new() { new DigitalSensor(DigitalSensorID.InterlockClosed.ToString(), (int)DigitalSensorID.InterlockClosed) }));
            this.SwitchGroups.Add(new SwitchGroup(SwitchGroupName.RobotDoor.ToString(), 0,
                new() { new DigitalSensor(DigitalSensorID.RobotDoorClosed.ToString(), (int)DigitalSensorID.RobotDoorClosed),
                new DigitalSensor(DigitalSensorID.RobotDoorClosed2.ToString(), (int)DigitalSensorID.RobotDoorClosed2),
                new DigitalSensor(DigitalSensorID.RobotDoorOpen.ToString(), (int)DigitalSensorID.RobotDoorOpen) }));
            this.SwitchGroups.Add(new SwitchGroup(SwitchGroupName.UserDoor.ToString(), 1,
                new() { new DigitalSensor(DigitalSensorID.UserDoorClosed.ToString(), (int)DigitalSensorID.UserDoorClosed),
                new DigitalSensor(DigitalSensorID.UserDoorClosed2.ToString(), (int)DigitalSensorID.UserDoorClosed2) }));

            // ID 3 matches AIONames.HumiditySensor, so the name and ID lookups agree.
            this.HumiditySensors = new()   {
                new HumiditySensor
                {
                    Name = AIONames.HumiditySensor.ToString(),
                    ID = 3,
                }
            };
            // IDs 2, 6 and 4 match their AIONames values, and the sensor types differ per input.
            this.TemperatureSensors = new List<TemperatureSensor>
            {
                new TemperatureSensor(AIONames.ChargeNozzleTemp.ToString(), 2)
                {
                    SensorType = TemperatureSensor.TempSensorType.RTD,
                    Unit = "Celsius"
                },
                new TemperatureSensor(AIONames.CardCageTemp.ToString(), 6)
                {
                    SensorType = TemperatureSensor.TempSensorType.Thermistor,
                    Unit = "Celsius"
                },
                new TemperatureSensor(AIONames.UserTempSensor.ToString(), 4)
                {
                    SensorType = TemperatureSensor.TempSensorType.Thermistor,
                    Unit = "Celsius"
                }
            };

            // Gets ID 7 from its enum name, and its event priority is set to Never.
            this.PlateCrashConfig = new PlateHeightSensor(AIONames.PlateHeightSensor.ToString(), 7);
            this.PlateCrashConfig.EventPriority = EventConditionType.Never;

            this.LeakSensors = new List<LeakSensor>();
            // Adds one leak sensor per LeakSensorName member, with the member name and value, so
            // adding a member to the enum adds a sensor here.
            foreach (var sensor in Enum.GetValues(typeof(LeakSensorName)))
            {
                this.LeakSensors.Add(new LeakSensor(sensor.ToString(), (int)sensor));
            }
        }

        /// <summary>
        /// Returning Name gives a property grid the node's name as its collapsed text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region Enums
        /// <summary>
        /// These values are the sensor IDs Init assigns. WasteTankPresent and WasteTankFull get no
        /// sensor in Init, so ID lookups for 8 or 9 return null after it.
        /// </summary>
        [DataContract]
        public enum DigitalSensorID
        {
            [EnumMember]
            RobotDoorClosed = 0,
            [EnumMember]
            RobotDoorClosed2 = 1,
            [EnumMember]
            RobotDoorOpen = 2,
            [EnumMember]
            DryerUp = 3,
            [EnumMember]
            DryerDown = 4,
            [EnumMember]
            UserDoorClosed = 5,
            [EnumMember]
            UserDoorClosed2 = 6,
            [EnumMember]
            InterlockClosed = 7,
            [EnumMember]
            WasteTankPresent = 8,
            [EnumMember]
            WasteTankFull = 9,
        }

        /// <summary>
        /// These values are the analog IDs Init assigns. PCBTempSensor (5) gets no sensor in Init.
        /// </summary>
        [DataContract]
        public enum AIONames
        {
            [EnumMember]
            ChargeNozzleTemp = 2,
            [EnumMember]
            HumiditySensor = 3,
            [EnumMember]
            UserTempSensor = 4,
            [EnumMember]
            PCBTempSensor = 5,
            [EnumMember]
            CardCageTemp = 6,
            [EnumMember]
            PlateHeightSensor = 7
        }

        /// <summary>
        /// Init enumerates this type, so its members decide which leak sensors exist.
        /// </summary>
        [DataContract]
        public enum LeakSensorName
        {
            [EnumMember]
            TFAOverflow = 0,
            [EnumMember]
            WasteBinOverflow = 1
        }

        /// <summary>
        /// Each value equals the ID Init gives the group of that name, so GetSwitchGroup(int) and
        /// GetSwitchGroup(string) find the same group.
        /// </summary>
        [DataContract]
        public enum SwitchGroupName
        {
            [EnumMember]
            RobotDoor = 0,
            [EnumMember]
            UserDoor = 1,
            [EnumMember]
            MSInterlock = 2,
            [EnumMember]
            Dryer = 3
        }
        #endregion

        [DataContract]
        public enum PlateSensorState
        {
            [EnumMember]
            NotConfigured,
            [EnumMember]
            Clear,
            [EnumMember]
            Blocked,
        }

        public enum FanID
        {
            Fan1 = 0,
            Fan2 = 1
        }

        /// <summary>
        /// Builds a new list on each call: loose inputs first, then each group's sensors in group
        /// order. Null or empty groups are skipped, and duplicates are kept, so lookups return the
        /// earliest match.
        /// </summary>
        public List<DigitalSensor> GetAllDigitalSensors()
        {
            List<DigitalSensor> sensors = [];
            if (this.DigitalInputs?.Any() == true)
            {
                sensors.AddRange(this.DigitalInputs);
            }
            if (this.SwitchGroups?.Any() == true)
            {
                foreach (var group in SwitchGroups)
                {
                    if (group?.DigitalSensors?.Any() != true)
                        continue;
                    
                    sensors.AddRange(group.DigitalSensors);
                }
            }

            return sensors;
        }

        public DigitalSensor GetDigitalSensorByName(string name)
        {
            var sensors = this.GetAllDigitalSensors();
            // string.Equals here is ordinal and case-sensitive, so "dryerup" does not find
            // DryerUp.
            return sensors?.Find(x => string.Equals(x.Name, name));
        }

        public DigitalSensor GetDigitalSensorByID(int id)
        {
            var sensors = this.GetAllDigitalSensors();
            // With duplicate IDs, loose inputs win over grouped sensors, because they come first
            // in the combined list.
            return sensors?.Find(x => x.ID == id);
        }

        /// <summary>
        /// Order is humidity sensors, then the plate height sensor, then temperature sensors,
        /// skipping null temperature entries; lookups return the first match in that order.
        /// </summary>
        public List<AnalogInput> GetAllAnalogSensors()
        {
            List<AnalogInput> analogInputs = [];
            if(this.HumiditySensors != null)
            {
                analogInputs.AddRange(this.HumiditySensors.Select(x => x).Cast<AnalogInput>().ToList());
            }
            if (this.PlateCrashConfig != null)
            {
                analogInputs.Add(this.PlateCrashConfig);
            }
            if (this.TemperatureSensors != null)
            {
                foreach(var sensor in this.TemperatureSensors)
                {
                    if (sensor == null)
                    {
                        continue;
                    }
                    analogInputs.Add(sensor);
                }
            }
            return analogInputs;
        }

        public AnalogInput GetAnalogInput(string name)
        {
            var inputs = GetAllAnalogSensors();
            // Matching is ordinal and case-sensitive. No match gives null.
            return inputs?.Find(x => string.Equals(x.Name, name));
        }

        public AnalogInput GetAnalogInput(int id)
        {
            var inputs = this.GetAllAnalogSensors();
            // After Init the IDs 3, 7, 2, 6 and 4 are distinct, so each ID maps to one input.
            return inputs?.Find(x => x.ID == id);
        }

        public SwitchGroup GetSwitchGroup(string name)
        {
            // Searches only SwitchGroups; a null list or no match gives null.
            return this.SwitchGroups?.Find(x => string.Equals(x.Name, name));
        }

        public SwitchGroup GetSwitchGroup(int id)
        {
            // Matches the group ID, which after Init equals the SwitchGroupName value.
            return this.SwitchGroups?.Find(x => x.ID == id);
        }
    }
}
