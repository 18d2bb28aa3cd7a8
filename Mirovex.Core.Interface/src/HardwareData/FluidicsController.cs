using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Mirovex.Core.Interface.Attributes;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
	/// <summary>
	/// Holds the configuration of a Fluidics Node
	/// </summary>
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter))]
    [DrillDown]
    public class FluidicsController : Parameters
    {
        #region private fields

        /// <summary>
        /// Backing fields for the two sensor flags, so their setters can also ensure the matching
        /// list exists.
        /// </summary>
        bool fluidicsHasFloatSensors;
        bool fluidicsHasLeakSensors;

        #endregion //private fields

        #region properties

        /// <summary>
        /// If true, nodes will automatically be added to the device.
        /// </summary>
        [DataMember(Order = 1)]
        [Category("Admin")]
        [System.Xml.Serialization.XmlAttribute("AutoLoad")]
        [Description("True to automatically load nodes, false to leave them")]
        public bool AutoLoad { get; set; }

        /// <summary>
        /// True if this node is stubbed out.
        /// </summary>
        [DataMember(Order = 2)]
        [Category("Admin")]
        [System.Xml.Serialization.XmlElement("Stubbed")]
        [Description("If true, node is stubbed")]
        public override bool Stubbed { get; set; }

        /// <summary>
        /// Name of the device
        /// </summary>
        [DataMember]
        [Browsable(false)]
        [System.Xml.Serialization.XmlElement("Name")]
        [Description("Name")]
        public override string Name { get; set; }

        /// <summary>
        /// CAN name that this node resides on
        /// </summary>
        [DataMember(Order = 1)]
        [Category("Node Address")]
        [System.Xml.Serialization.XmlElement("CanBus")]
        [Description("The CAN bus the node is on")]
        public override CanBusID CanBus { get; set; }

        /// <summary>
        /// Identifier on the CAN bus
        /// </summary>
        [DataMember(Order = 2)]
        [Category("Node Address")]
        [System.Xml.Serialization.XmlElement("ID")]
        [Description("ID used to reference device over the CAN network")]
        public override int ID { get; set; }

        /// <summary>
        /// Get the node address
        /// </summary>
        [Category("Node Address")]
        public override NodeAddress Address
        {
            // Built fresh on every read from CanBus and ID, so it always reflects the current
            // values; the node type is always FluidicsCtrl.
            get
            {
                // Each call returns a new instance; comparisons must use == or Equals, which
                // NodeAddress overrides to compare by value.
                return new NodeAddress(CanBus, NodeType.FluidicsCtrl, ID);
            }
        }

        /// <summary>
        /// ID of the system controllers' power switch that controls power to this IO Node
        /// </summary>
        [DataMember]
        [Category("System Settings")]
        [System.Xml.Serialization.XmlElement("PowerSwitchId")]
        [Description("ID of the system controllers' power switch that controls power to this IO Node")]
        public override int PowerSwitchId { get; set; }

        /// <summary>
        /// If true, turn node off during power failure
        /// </summary>
        [DataMember]
        [Category("System Settings")]
        [System.Xml.Serialization.XmlElement("TurnOffOnPowerFail")]
        [Description("If true, turn node off during power failure")]
        public override bool TurnOffOnPowerFail { get; set; }

        /// <summary>
        /// If true, turn node off when Emergency Off is hit
        /// </summary>
        [DataMember]
        [Category("System Settings")]
        [System.Xml.Serialization.XmlElement("TurnOffOnEMO")]
        [Description("If true, turn node off when Emergency Off is hit")]
        public override bool TurnOffOnEMO { get; set; }

        /// <summary>
        /// The rate at which to resend warning events, in seconds.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [System.Xml.Serialization.XmlElement("WarningEventIntervalSeconds")]
        [Description("The rate at which to resend warning events, in seconds.")]
        public int WarningEventIntervalSeconds { get; set; }

        /// <summary>
        /// The rate at which to resend error events, in seconds.
        /// </summary>
        [DataMember]
        [Category("Set Points")]
        [System.Xml.Serialization.XmlElement("ErrorEventIntervalSeconds")]
        [Description("The rate at which to resend warning events, in seconds.")]
        public int ErrorEventIntervalSeconds { get; set; }

        /// <summary>
		/// The desired temperature of the fluid
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("DesiredTemperature")]
		[Description("The desired temperature of the fluid")]
		public double TemperatureSetPoint { get; set; }

		/// <summary>
		/// A temperature warning event will be issued if the temperature goes outside:
		/// the range TemperatureSetPoint +/- TemperatureWarningTolerance
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("TemperatureWarningTolerance")]
		[Description("A temperature warning event will be issued if the temperature goes outside: " +
			"the range TemperatureSetPoint +/- TemperatureWarningTolerance")]
		public double TemperatureWarningTolerance { get; set; }

		/// <summary>
		/// A temperature error event will be issued if the temperature goes outside:
		/// the range DesiredTemperature +/- TemperatureErrorTolerance
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("TemperatureErrorTolerance")]
		[Description("A temperature error event will be issued if the temperature goes outside: " +
			"the range DesiredTemperature +/- TemperatureErrorTolerance")]
		public double TemperatureErrorTolerance { get; set; }

        /// <summary>
		/// Controls how events are generated when the temperature is in the normal range.
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("TemperatureNormalEventCondition")]
		[Description("Controls how events are generated when temperature is normal.")]
		public EventConditionType TemperatureNormalEventCondition { get; set; }

		/// <summary>
		/// Controls how events are generated when the temperature is in the warning range.
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("TemperatureWarningEventCondition")]
		[Description("Controls how events are generated when temperature is in the warning range.")]
		public EventConditionType TemperatureWarningEventCondition { get; set; }

		/// <summary>
		/// Controls how events are generated when the temperature is in the error range.
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("TemperatureErrorEventCondition")]
		[Description("Controls how events are generated when temperature is in the error range.")]
		public EventConditionType TemperatureErrorEventCondition { get; set; }

		/// <summary>
		/// The minimum vacuum required in kPa. 
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("MinVacuumKPa")]
		[Description("The minimum vacuum required in kPa.")]
		public double MinVacuumKPa { get; set; }

		/// <summary>
		/// Controls how events are generated when the vacuum pressure is above the threshold.
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("VacuumHighEventCondition")]
		[Description("Controls how events are generated when vacuum pressure is above threshold.")]
		public EventConditionType VacuumHighEventCondition { get; set; }

		/// <summary>
		/// Controls how events are generated when the vacuum is normal.
		/// </summary>
		[DataMember]
		[Category("Set Points")]
		[System.Xml.Serialization.XmlElement("VacuumNormalEventCondition")]
		[Description("Controls how events are generated when vaccuum is normal.")]
		public EventConditionType VacuumNormalEventCondition { get; set; }		

		/// <summary>
		/// List of diagnostic pumps available
		/// </summary>
		[ParentNode("Pumps", 32), Category("Sensors and Actuators"), DataMember]
		[System.Xml.Serialization.XmlElement("Pumps")]
		[Browsable(true), Description("List of Pumps available for use")]
		public List<Pump> Pumps { get; set; }

		/// <summary>
		/// List of diagnostic leak sensors available
		/// </summary>
		[ParentNode("LeakSensors", 34), Category("Sensors and Actuators"), DataMember]
		[System.Xml.Serialization.XmlElement("LeakSensors")]
		[Browsable(true), Description("List of leak sensors available for use")]
		public List<LeakSensor> LeakSensors { get; set; }

        /// <summary>
        /// List of float sensors available
        /// </summary>
        [ParentNode("Floats", 35),Category("Sensors and Actuators"), DataMember]
        [System.Xml.Serialization.XmlElement("Floats")]
        [Browsable(true), Description("List of floats available for use")]
        public List<Float> Floats { get; set; }

        /// <summary>
        /// List of diagnostic solenoids available
        /// </summary>
        [ParentNode("Solenoids", 33), Category("Sensors and Actuators"), DataMember]
		[System.Xml.Serialization.XmlElement("Solenoids")]
		[Browsable(true), Description("List of solenoids available for use")]
		public List<Solenoid> Solenoids { get; set; }

		/// <summary>
		/// List of pressure sensors available
		/// </summary>
		[ParentNode("PressureSensors", 38), Category("Sensors and Actuators"), DataMember]
		[System.Xml.Serialization.XmlElement("PressureSensors")]
		[Browsable(true), Description("List of pressure sensors available for use")]
		public List<PressureSensor> PressureSensors { get; set; }

        /// <summary>
        /// List of digital inputs available
        /// </summary>
        [ParentNode("DigitalInputs", 4), Category("Sensors and Actuators"), DataMember]
        [System.Xml.Serialization.XmlElement("DigitalInputs")]
        [Browsable(true), Description("List of digital inputs use")]
        public List<DigitalSensor> DigitalInputs { get; set; }

        /// <summary>
        /// True if this Fluidics has Leak Sensor enabled
        /// </summary>
        [DataMember]
        [Category("Admin")]
        [System.Xml.Serialization.XmlElement("FluidicsHasLeakSensors")]
        [Description("If true, Fluidics has Leak Sensors")]
        public bool FluidicsHasLeakSensors
        {
            get { return fluidicsHasLeakSensors; }
            // Setting the flag, even to false, guarantees LeakSensors is non-null, so
            // GetLeakSensor cannot throw on a missing list after deserialization.
            set
            {
                fluidicsHasLeakSensors = value;

                // An existing list is kept as is; the sensors themselves are only created by Init.
                if (LeakSensors == null)
                    LeakSensors = new List<LeakSensor>();
            }
        }

        /// <summary>
        /// True if this Fluidics has Float Sensor enabled
        /// </summary>
        [DataMember]
        [Category("Admin")]
        [System.Xml.Serialization.XmlElement("FluidicsHasFloatSensors")]
        [Description("If true, Fluidics has Float Sensors")]
        public bool FluidicsHasFloatSensors
        {
            get { return fluidicsHasFloatSensors; }
            // Same rule as FluidicsHasLeakSensors: any assignment ensures Floats is non-null, but
            // an existing list is left untouched.
            set
            {
                fluidicsHasFloatSensors = value;

                if (Floats == null)
                    Floats = new List<Float>();
            }
        }

        #endregion //properties

        #region DataContracts

        /// <summary>
        /// The temperature range is determined by comparing the fluid temp to the target temp
        /// and comparing it to the warning and error tolerances
        /// </summary>
        [DataContract]
        public enum TemperatureState
        {
            /// <summary>Temperature state is unknown</summary>
            [EnumMember]
            Unknown = 0,
            
            /// <summary>Temperature is normal</summary>
            [EnumMember]
            Normal = 1,

            /// <summary>Temperature is exceeding the warning threshold</summary>
            [EnumMember]
            WithinWarningTolerance = 2,

            /// <summary>Temperature is exceeding the error threshold</summary>
            [EnumMember]
            ExceedingErrorTolerance = 3
        }
		
		/// <summary>
		/// Names of the pumps
		/// </summary>
		[DataContract]
		public enum PumpNames
		{
			/// <summary>Pump</summary>
			[EnumMember]
			Pump = 0
		}

        /// <summary>
        /// Names of the Float Sensors
        /// </summary>
        [DataContract]
        public enum FloatNames
        {
            /// <summary>Coupling Fluid Float</summary>
            [EnumMember]
            CouplingFluidFloatMm = 0x1
        }

		/// <summary>
		/// Names of the solenoids
		/// </summary>
		[DataContract]
		public enum SolenoidNames
		{
			/// <summary>Plate Door Control</summary>
			[EnumMember]
			PlateDoor = 0,
			
			/// <summary>Vacuum V1 to A1 Pusher</summary>
			[EnumMember]
			VacuumVaToA1PusherSolenoid = 1,
			
			/// <summary>Vacuum V2 to A2 Pusher</summary>
			[EnumMember]
			VacuumVaToA2PusherSolenoid = 2
		}

		/// <summary>
		/// Names of the leak sensors
		/// </summary>
		[DataContract]
		public enum LeakSensorNames
		{
			/// <summary>Leak Pan Sensor</summary>
			[EnumMember]
			LeakPanSensor = 0,
			
			/// <summary>Leak TFA Sensor</summary>
			[EnumMember]
			LeakTFASensor = 1,
			
			/// <summary>Leak Bottle Sensor</summary>
			[EnumMember]
			LeakBottleSensor = 2
		}
		
		/// <summary>
		/// Names of the sensors
		/// </summary>
		[DataContract]
		public enum PressureSensorNames
		{
			/// <summary>Clean dry air pressure</summary>
			[EnumMember]
			CleanDryAirPressureKPa = 0,

			/// <summary>Gripper sensor 1</summary>
			[EnumMember]
			GripperSensor1 = 1,

			/// <summary>Gripper sensor 2</summary>
			[EnumMember]
			GripperSensor2 = 2
		}
        #endregion



		/// <summary>
		/// Construct the fluidics controller
		/// </summary>
		public FluidicsController()
		{
			// LeakSensors and Floats are not created here; they stay null until a flag setter runs
			// or Init creates them, so GetLeakSensor and GetFloat throw if called first.
			Name = "FluidicsCtrl";
            fluidicsHasLeakSensors = false;
            fluidicsHasFloatSensors = false;
			AutoLoad = false;
			// A new controller starts stubbed and not auto-loaded, on Can3 with ID 2, until
			// settings are loaded.
			Stubbed = true;
			CanBus = CanBusID.Can3;
			ID = 2;
			Pumps = new List<Pump>();
			Solenoids = new List<Solenoid>();
			PressureSensors = new List<PressureSensor>();
			DigitalInputs = new List<DigitalSensor>();
		}

		/// <summary>
		/// Configure the fluidics object after settings are loaded from xml.
		/// </summary>
		public void Init()
		{
            // Init replaces whatever lists were loaded from XML with the fixed hardware layout, so
            // any pumps or sensors in the settings file are discarded.
            Pumps = new List<Pump>() 
			{
				new Pump(PumpNames.Pump.ToString(), 1)
			};

            // Leak sensors are only created when the flag is set; otherwise the list left by the
            // setter or deserialization is kept, possibly empty.
            if (FluidicsHasLeakSensors)
            {
                // Leak sensor IDs are 1 to 3, while the LeakSensorNames values are 0 to 2, so look
                // these sensors up by name, not by casting the enum.
                LeakSensors = new List<LeakSensor>()
                {
                    new LeakSensor(LeakSensorNames.LeakPanSensor.ToString(), 1),
                    new LeakSensor(LeakSensorNames.LeakTFASensor.ToString(), 2),
                    new LeakSensor(LeakSensorNames.LeakBottleSensor.ToString(), 3)
                };
            }

            if (FluidicsHasFloatSensors)
            {
                // The float ID is 1, which matches CouplingFluidFloatMm = 0x1, so
                // GetFloat(FloatNames) finds it by ID.
                Floats = new List<Float>()
                {
                    new Float(FloatNames.CouplingFluidFloatMm.ToString(), 1)
                };
            }

            // Solenoids and digital inputs are always left empty, even though SolenoidNames lists
            // three valves.
            Solenoids = new List<Solenoid>();

			// Pressure sensor IDs are 0 to 2 and match the PressureSensorNames values.
			PressureSensors = new List<PressureSensor>()
			{
				new PressureSensor(PressureSensorNames.CleanDryAirPressureKPa.ToString(), 0),
				new PressureSensor(PressureSensorNames.GripperSensor1.ToString(), 1),
				new PressureSensor(PressureSensorNames.GripperSensor2.ToString(), 2)
			};

            DigitalInputs = new List<DigitalSensor>();

			// All temperature and vacuum event conditions are reset to Never, overriding values
			// read from the settings file.
			TemperatureNormalEventCondition = EventConditionType.Never;
			TemperatureWarningEventCondition = EventConditionType.Never;
			TemperatureErrorEventCondition = EventConditionType.Never;
            VacuumHighEventCondition = EventConditionType.Never;
			VacuumNormalEventCondition = EventConditionType.Never;
        }

        /// <summary>
        /// Return the state of the temperature for a given coupling fluid temperature
        /// </summary>
        /// <param name="fluidTemp">Coupling fluid temperature to get the state of</param>
        /// <returns>State of the fluid temperature</returns>
        public TemperatureState GetCouplingFluidTemperatureState(double fluidTemp)
        {
            // Unknown is only a starting value; every path below replaces it, so this method never
            // returns Unknown.
            TemperatureState ret = TemperatureState.Unknown;

            // Normal mode: SetPoint is NaN
            if (double.IsNaN(TemperatureSetPoint))
            {
                // With no set point, any fluid temperature, including NaN, is reported as Normal.
                ret = TemperatureState.Normal;
            }
            else
            {
                // The distance from the set point in either direction. Example: set point 25,
                // fluid 27.5, warning tolerance 2, error tolerance 5 gives a delta of 2.5, which
                // is WithinWarningTolerance.
                double tempDelta = Math.Abs(fluidTemp - TemperatureSetPoint);
                // Comparisons with NaN are always false, so a NaN fluid temperature or a NaN
                // tolerance falls through to the next check. A NaN warning tolerance therefore
                // never gives Normal.
                if (tempDelta <= TemperatureWarningTolerance && !double.IsNaN(TemperatureWarningTolerance))
                {
                    ret = TemperatureState.Normal;
                }

                else if (tempDelta <= TemperatureErrorTolerance && !double.IsNaN(TemperatureErrorTolerance))
                {
                    // If the error tolerance is smaller than the warning tolerance, this state can
                    // never be reached.
                    ret = TemperatureState.WithinWarningTolerance;
                }

                else
                {
                    // Also reached when both tolerances are NaN or when fluidTemp is NaN, so a
                    // missing reading counts as an error when a set point is defined.
                    ret = TemperatureState.ExceedingErrorTolerance;
                }
            }

            return ret;
        }


        /// <summary>
		/// Fetch a Pump object from a known Pump name
		/// </summary>
		/// <param name="pumpName">Name of the device to get the status of</param>
		/// <returns>The pump that corresponds to the given pump name</returns>
		public Pump GetPump(string pumpName)
        {
            // Returns null if no name matches; with duplicate names, only the first one is
            // returned. Throws if Pumps is null.
            return Pumps.Find(p => p.Name == pumpName);
        }

        /// <summary>
		/// Fetch a LeakSensor object from a known LeakSensor name
		/// </summary>
		/// <param name="leakSensorName">Name of the device to get the status of</param>
		/// <returns>The leak sensor that corresponds to the given leak sensor name</returns>
		public LeakSensor GetLeakSensor(string leakSensorName)
        {
            // Throws if LeakSensors is null, which is the case after construction until the flag
            // setter or Init runs.
            return LeakSensors.Find(l => l.Name == leakSensorName);
        }

        /// <summary>
		/// Fetch a Float object from a known Float Name
		/// </summary>
		/// <param name="floatName">Name of the device to get the status of</param>
		/// <returns>The Float Sensor that corresponds to the given float name</returns>
		public Float GetFloat(string floatName)
        {
            // Matches by name and returns null if none is found; throws while Floats is still
            // null.
            return Floats.Find(f => f.Name == floatName);
        }

        /// <summary>
		/// Fetch a Float object from a known Float name
		/// </summary>
		/// <param name="floatName">Name of the device to get the status of</param>
		/// <returns>The float that corresponds to the given float name</returns>
		public Float GetFloat(FloatNames floatName)
        {
            // Matches by numeric ID rather than by name, so it relies on the float IDs matching
            // the FloatNames values.
            return Floats.Find(f => f.ID == (int)floatName);
        }

        /// <summary>
        /// Fetch a Solenoid object from a known solenoid name
        /// </summary>
        /// <param name="solenoidName">Name of the device to get the status of</param>
        /// <returns>The solenoid that corresponds to the given solenoid name</returns>
        public Solenoid GetSolenoid(string solenoidName)
        {
            return Solenoids.Find(s => s.Name == solenoidName);
        }

        /// <summary>
		/// Fetch a PressureSensor object from a known Pressure sensor name
		/// </summary>
		/// <param name="pressureSensorName">Name of the device to get the status of</param>
		/// <returns>The pressure sensor object that corresponds to the given pressure sensor name</returns>
		public PressureSensor GetPressureSensor(string pressureSensorName)
        {
            return PressureSensors.Find(s => s.Name == pressureSensorName);
        }
		
        /// <summary>
        /// Generate a short string that represents this object
        /// </summary>
        /// <returns>A string that is acceptable for display in a treenode</returns>
        public override string ToString()
        {
            // Returns a fixed label rather than Name, so every instance shows the same text in a
            // tree view.
            return "FluidicsController";
        }
    }
}
