/*
 * Holds the persisted axis configuration: AxisParameters owns a list of Axis entries stored under
 * the file name axes.cfg and offers lookups by name and by CAN node address. Each Axis carries the
 * per-motor settings for addressing, stepping, homing, motion defaults, stall detection, driver
 * registers and encoder use. Lookups by name return the first match in list order, while the name
 * map keeps the last axis per name. Some Axis values are derived on each read rather than stored,
 * such as Address, MicrostepsPerMM and the encoder flags. The motor limits are fixed constants
 * that are never serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Mirovex.Core.Interface.Attributes;

namespace Mirovex.Core.Interface.HardwareData
{
    /// <summary>
    /// Serializable class for Axis information
    /// </summary>
    [Serializable, ZippedData, DataContract, TypeConverter(typeof(ExpandableObjectConverter))]
    public class AxisParameters : DataBase
    {
        /// <summary>
        /// Returned by the Filename override, so changing it changes the file name this
        /// configuration reports.
        /// </summary>
        public const string AXES_NAME = "axes.cfg";

        #region Public Parameters
        /// <summary>
        /// If true, the module should automatically update all values.  If false, several values
        /// should be initialized to specified safe values.
        /// </summary>
        [DataMember, XmlAttribute("AutoLoad")]
        [Description("True to automatically load nodes, false to leave them")]
        public bool AutoLoad { get; set; }

        /// <summary>
        /// List of the Axes availble for use
        /// </summary>
        [ParentNode("Axes", 1), DataMember, XmlElement("Axis"), Browsable(true)]
        [Description("List of axes available for use")]
        public List<Axis> Axes { get; set; }

        /// <summary>
        /// True: The Axis module should log a warning if a position error is detected on an axis. A Position error may be a real obstacle, or could also 
        /// indicate hardware failure.
        /// </summary>
        [DataMember, XmlElement("LogPositionErrorsAsWarnings")]
        [Description("If true, position errors detected on axes using encoders are logged as warnings and do not cause an exception")]
        public bool LogPositionErrorsAsWarnings { get; set; }
        #endregion

        #region Overrides
        /// <summary>
        /// The name of the protected xml file
        /// </summary>
        [Browsable(false), XmlIgnore]
        public override string Filename { get { return AXES_NAME; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs some default parameters
        /// </summary>
        public AxisParameters()
        {
            // A fresh instance starts with AutoLoad off and an empty, non-null axis list; an
            // instance built by a serializer that skips constructors relies on Init for the list
            // instead.
            AutoLoad = false;
            Axes = new List<Axis>();
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Replaces a null Axes with an empty list so the lookups below have a list to scan; an
        /// existing list, even an empty one, is left untouched.
        /// </summary>
        public override void Init()
        {
            if (Axes == null) Axes = new List<Axis>();
        }

        /// <summary>
        /// Builds a new name-to-axis map on each call, so later edits to Axes are not reflected in
        /// a map returned earlier.
        /// </summary>
        public Dictionary<string, Axis> GetAxisNameMap()
        {
            Dictionary<string, Axis> nameAxis = new Dictionary<string, Axis>();

            if (Axes != null)
            {
                // Indexer assignment means a duplicate name keeps the later axis rather than
                // throwing, unlike GetAxis which returns the first; an axis with a null Name makes
                // the indexer throw ArgumentNullException.
                Axes.ForEach(x => nameAxis[x.Name] = x);
            }
            return nameAxis;
        }

        /// <summary>
        /// Returns null for a null address without scanning; otherwise returns the first axis whose
        /// computed Address compares equal under NodeAddress's == operator.
        /// </summary>
        public Axis GetAxisByAddress(NodeAddress address)
        {
            Axis axis = null;
            if (address != null)
            {
                // Each Axis.Address read builds a new NodeAddress from CanBus, Motor type and ID,
                // so whether an axis matches depends on how NodeAddress defines ==.
                axis = Axes.FirstOrDefault(x => x.Address == address);
            }
            return axis;
        }

        public NodeAddress GetAddressByName(string name)
        {
            // The null-conditional chain yields null when Axes is null or no axis has that name;
            // with duplicate names the first in list order wins.
            return Axes?.FirstOrDefault(x => x.Name == name)?.Address;
        }

        public Axis GetAxis(string name)
        {
            Axis axis = null;
            if (Axes != null)
            {
                // Same first-match rule as GetAddressByName, but returns the Axis itself; a null
                // name matches only an axis whose Name is also null.
                axis = Axes.FirstOrDefault(x => x.Name == name);
            }
            return axis;
        }

        public string GetAxisNameFromAddress(NodeAddress address)
        {
            string name = string.Empty;
            // Goes through GetAxisByAddress, so a null or unmatched address gives string.Empty
            // rather than null.
            Axis axis = GetAxisByAddress(address);
            if (axis != null)
            {
                name = axis.Name;
            }

            return name;
        }

        public List<string> GetNames()
        {
            // Names come out in list order, duplicates and nulls included; a null Axes gives an
            // empty list instead of null.
            return Axes?.Select(x => x.Name).ToList() ?? new List<string>();
        }
        #endregion
    }

    /// <summary>
    /// Parameters reqired to initialize an axis
    /// </summary>
    [Serializable, DataContract, ParentNode(2)]
    public class Axis : Parameters
    {
        #region All Message Settings - Location 1
        /// <summary>
        /// The DataMember Order values set the data-contract element sequence: CanBus and ID first,
        /// then Name and Stubbed, then the rest by number. Under the standard data-contract rules,
        /// members with no Order, such as MotorDriver and most encoder settings, are written ahead
        /// of all ordered ones, sorted by name.
        /// </summary>
        [Category("Admin"), DataMember(Order = 3), XmlElement("Name"), Description("Name")]
        public override string Name { get; set; }

        [Category("Admin"), DataMember(Order = 4), XmlElement("Stubbed"), Description("If true, node is stubbed")]
        public override bool Stubbed { get; set; }

        [Category("Node Address"), DataMember(Order = 1), XmlElement("CanBus")]
        [Description("The CAN bus the node is on")]
        public override CanBusID CanBus { get; set; }

        [Category("Node Address"), DataMember(Order = 2), XmlElement("ID"), Description("ID used to reference device over the CAN network")]
        public override int ID { get; set; }

        [Category("Node Address")]
        public override NodeAddress Address
        {
            // Computed on each read and carrying no DataMember or XML element, so it is never
            // stored, and the node type is always Motor; with the constructor defaults it is an
            // address on Can1 with ID -1.
            get { return new NodeAddress(CanBus, NodeType.Motor, ID); }
        }
        #endregion

        #region System Settings - Location 5, 6, 7
        [Category("System Settings"), DataMember(Order = 5), XmlElement("PowerSwitchId"), Description("ID of the system controllers' power switch that controls power to this axis")]
        public override int PowerSwitchId { get; set; }

        [Category("System Settings"), DataMember(Order = 6), XmlElement("TurnOffOnPowerFail"), Description("If true, turn node off during power failure")]
        public override bool TurnOffOnPowerFail { get; set; }

        [Category("System Settings"), DataMember(Order = 7), XmlElement("TurnOffOnEMO"), Description("If true, turn node off when Emergency Off is hit")]
        public override bool TurnOffOnEMO { get; set; }
        #endregion

        #region Motor Settings - Location 1-28
        /// <summary>
        /// Per its description, the chosen driver decides which of the settings below are relevant;
        /// the constructor picks TMC26.
        /// </summary>
        [Category("Motor Parameters"), DataMember, XmlElement("MotorDriver"), Description("Specifies a specific motor driver the node uses. This determines which configuration values are relevant and which are ignored")]
        public MotorDriverModel MotorDriver { get; set; }

        [Category("Motor Parameters"), DataMember(Order = 8), XmlElement("StepsPerMM"), Description("Number of full steps per millimeter. ")]
        public double StepsPerMM { get; set; }

        [Category("Motor Parameters"), DataMember(Order = 9), XmlElement("MicrostepsPerStep"), Description("Number of microsteps per step.")]
        public int MicrostepsPerStep { get; set; }

        /// <summary>
        /// Derived, not stored: StepsPerMM times MicrostepsPerStep. With the constructor defaults,
        /// 19.75 × 32 = 632 microsteps per millimetre, and changing either input changes this on
        /// the next read.
        /// </summary>
        [XmlIgnore, Category("Motor Parameters")]
        public double MicrostepsPerMM { get { return StepsPerMM * MicrostepsPerStep; } }

        [Category("Motor Parameters"), DataMember(Order = 10), XmlElement("PositiveClockwiseDirection"), Description("Direction the motor should turn for positive motion.")]
        public bool PositiveClockwiseDirection { get; set; }

        /// <summary>
        /// The setter accepts any int; the description gives the valid range as 0 to 31. The
        /// default is 15, against a hold current of 5.
        /// </summary>
        [Category("Motor Parameters"), DataMember(Order = 17), XmlElement("TravelCurrent"), Description("The default travel current scaling factor. Valid input ranges from 0-31 (This is Trinamic specific)")]
        public int TravelCurrent { get; set; }

        [Category("Motor Parameters"), DataMember(Order = 18), XmlElement("HoldCurrent"), Description("The default hold current scaling factor. Valid input ranges from 0-31 (this is Trinamic specific)")]
        public int HoldCurrent { get; set; }

        [Category("Stage Settings"), DataMember(Order = 11), XmlElement("PositiveOffsetDirection"), Description("Determines how offsets from teachpoints are interpreted. If false, the direction of motion is opposite of the offset " +
            "sign. This is used so that positive offsets from a given well always results in movement in the same direction of increasing rows or columns.")]
        public bool PositiveOffsetDirection { get; set; }

        /// <summary>
        /// Per the description, 0 means unlimited travel; the constructor sets 5000.
        /// </summary>
        [Category("Stage Settings"), DataMember(Order = 12), XmlElement("MaximumTravel"), Description("Enter the maximum amount of travel allowed for this axis, 0 for infinite")]
        public double MaximumTravel { get; set; }

        /// <summary>
        /// Given in micrometres, unlike the millimetre distances around it, so 1000 here equals 1
        /// mm. Defaults to 0.
        /// </summary>
        [Category("Stage Settings"), DataMember, XmlElement("BacklashCompensationUM"), Description("Amount of backlash to correct for in micrometers")]
        public double BacklashCompensationUM { get; set; }

        [Category("Home Settings"), DataMember, XmlElement("DefaultHomeSensor"), Description("Specifies which travel sensor this axis will use when homing by default. When changing this, be mindful of possible direction changes the axis will need to travel when seeking out this sensor.")]
        public AxisTravelLimitSwitch DefaultHomeSensor { get; set; }

        /// <summary>
        /// Defaults to 0, so a default axis does not travel past the home sensor;
        /// MaxHomeBacktravelMM then caps the move back off the sensor at 4 mm by default.
        /// </summary>
        [Category("Home Settings"), DataMember(Order = 13), XmlElement("OverTravel"), Description("Enter the distance in millimeters the axis will travel past the home sensor before moving back")]
        public double OverTravel { get; set; }

        [Category("Home Settings"), DataMember, XmlElement("MaxHomeBacktravelMM"), Description("The maximum distance in millimiters the axis is allowed to move during homeing when moving OFF the sensor")]
        public double MaxHomeBacktravelMM { get; set; }

        /// <summary>
        /// The home move (default 10 mm/s) and the slower fine approach to the sensor
        /// (HomeFineVelocity, default 3 mm/s) use separate speeds.
        /// </summary>
        [Category("Home Settings"), DataMember(Order = 15), XmlElement("HomeVelocity"), Description("Enter the velocity at which to travel for the home command - mm/s")]
        public double HomeVelocity { get; set; }

        [Category("Home Settings"), DataMember(Order = 16), XmlElement("HomeFineVelocity"), Description("Enter the velocity at which to travel when moving for fine accuracy to sensor mm/s")]
        public double HomeFineVelocity { get; set; }

        [Category("Motion Defaults"), DataMember(Order = 20), XmlElement("DefaultVelocity"), Description("Enter the default velocity for this axis mm/s")]
        public double DefaultVelocity { get; set; }

        /// <summary>
        /// Acceleration and deceleration are whole numbers of mm/s², while DefaultVelocity is a
        /// double; the defaults are 1000 mm/s² each and 60 mm/s.
        /// </summary>
        [Category("Motion Defaults"), DataMember(Order = 21), XmlElement("DefaultAcceleration"), Description("Enter the default acceleration for this axis mm/s²")]
        public int DefaultAcceleration { get; set; }

        [Category("Motion Defaults"), DataMember(Order = 22), XmlElement("DefaultDeceleration"), Description("Enter the default deceleration for this axis mm/s²")]
        public int DefaultDeceleration { get; set; }

        /// <summary>
        /// The three stall guard thresholds cover constant-velocity moves, moves that never reach
        /// constant velocity, and homing; each defaults to 63.
        /// </summary>
        [Category("Stall Guard"), DataMember(Order = 23), XmlElement("stallGuardVelocity"), Description("Enter the stall guard threshold to use during moves that will reach a constant velocity")]
        public int stallGuardVelocity { get; set; }

        [Category("Stall Guard"), DataMember(Order = 24), XmlElement("stallGuardAcceleration"), Description("Enter the stall guard threshold to use during moves that will NOT reach a constant velocity")]
        public int stallGuardAcceleration { get; set; }

        [Category("Stall Guard"), DataMember(Order = 25), XmlElement("stallGuardHome"), Description("Enter the stall guard threshold to use during homing moves")]
        public int stallGuardHome { get; set; }

        /// <summary>
        /// Register values are kept as hex text and are not parsed here; the constructor supplies a
        /// default for each of the four.
        /// </summary>
        [Category("Trinamic Registers"), DataMember(Order = 26), XmlElement("DRVCONF"), Description("Trinamic driver configuration register value (HEX string)")]
        public string DRVCONF { get; set; }

        [Category("Trinamic Registers"), DataMember(Order = 27), XmlElement("SGCSCONF"), Description("Trinamic stall guard configuration register value (HEX string)")]
        public string SGCSCONF { get; set; }

        [Category("Trinamic Registers"), DataMember(Order = 28), XmlElement("CHOPCONF"), Description("Trinamic chopper algorithm configuration register value (HEX string)")]
        public string CHOPCONF { get; set; }

        [Category("Trinamic Registers"), DataMember(Order = 29), XmlElement("SMARTEN"), Description("Trinamic coolStep (dynamic current control) configuration register value (HEX string)")]
        public string SMARTEN { get; set; }


        #endregion

        #region Encoder Settings - Location 8-12
        /// <summary>
        /// The XML element is named EncoderType while the property is Encoder. XmlElement fixes the
        /// XML name, but the data-contract name follows the property name because DataMember sets
        /// no Name; the same split applies to PositiveEncoderReference below.
        /// </summary>
        [Category("Encoder"), DataMember(Order = 31), XmlElement("EncoderType"), Description("Which encoder, if any, is attached to this node.")]
        public EncoderType Encoder { get; set; }

        /// <summary>
        /// Takes effect only together with an encoder: UsingEncoder requires both this flag and an
        /// Encoder other than NONE.
        /// </summary>
        [Category("Encoder"), DataMember, XmlElement("EnablePositionCorrection"), Description("Enable or disable using the encoder for position correction")]
        public bool EnablePositionCorrection { get; set; }

        /// <summary>
        /// NaN marks the value as not set and is also the constructor default; since NaN never
        /// compares equal to itself, test for it with double.IsNaN.
        /// </summary>
        [Category("Encoder"), DataMember, XmlElement("AbsoluteHomeLocation"), Description("Specifies the position as seen by the encoder when the axes position should be 0. Units are specific to encoder type. Set" +
            " to NaN to indicate this has not been set.")]
        public double AbsoluteHomeLocation { get; set; }

        [Category("Encoder"), DataMember, XmlElement("EncoderOffsetDirection"), Description("If true, indicates that the positive direction as seen by the encoder matches the axes positive direction.")]
        public bool PositiveEncoderReference { get; set; }

        /// <summary>
        /// Defaults to 10; per the description, exceeding it raises an exception, unless
        /// AxisParameters.LogPositionErrorsAsWarnings turns such errors into warnings.
        /// </summary>
        [Category("Encoder"), DataMember, XmlElement("MaxPositionError"), Description("Allowable position tolerance between commanded position and actual. If exceeded, exception is thrown.")]
        public double MaxPositionError { get; set; }
        #endregion

        #region Non-user file written properties
        /// <summary>
        /// Maximum number of paths that are expected to be saved into the axis motor memory.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public int MaxStorablePaths { get { return 2; } }

        /// <summary>
        /// Maximum number of segments that the motor can accept per path.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public int MaxPathSegments { get { return 10; } }

        /// <summary>
        /// The hard limits this axis module can calculate
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public double MaxVelocity { get { return 1000; } }

        /// <summary>
        /// Like MaxStorablePaths, MaxPathSegments and MaxVelocity, a fixed value with XmlIgnore and
        /// no DataMember, so it is never read from or written to the file, and Browsable(false)
        /// hides it from the property grid.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public double MaxAcceleration { get { return 10000; } }

        /// <summary>
        /// True if this node contains an encoder. If false, EnablePositionCorrection should be ignored and EncoderType is set to NONE.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool HasEncoder { get { return Encoder != EncoderType.NONE; } }

        /// <summary>
        /// True if position correction should be used. <f:HasEncoder> and <f:EnablePositionCorrection> must both be true.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool UsingEncoder { get { return HasEncoder && EnablePositionCorrection; } }

        #endregion

        #region Defaults
        /// <summary>
        /// Default constructor
        /// </summary>
        public Axis()
        {
            Name = "NewAxis";
            // An ID of -1 carries into the default Address, since Address is built from CanBus and
            // ID.
            ID = -1;
            CanBus = CanBusID.Can1;
            StepsPerMM = 19.75;
            MicrostepsPerStep = 32;
            PositiveClockwiseDirection = true;
            MaximumTravel = 5000;
            BacklashCompensationUM = 0;
            DefaultHomeSensor = AxisTravelLimitSwitch.HOME;
            OverTravel = 0;
            MaxHomeBacktravelMM = 4;
            HomeFineVelocity = 3;
            HomeVelocity = 10;
            TravelCurrent = 15;
            HoldCurrent = 5;
            DefaultVelocity = 60;
            DefaultAcceleration = 1000;
            DefaultDeceleration = 1000;
            stallGuardAcceleration = 63;
            stallGuardVelocity = 63;
            stallGuardHome = 63;
            DRVCONF = "E0010";
            SGCSCONF = "D030F";
            CHOPCONF = "90131";
            SMARTEN = "A0000";
            // Encoder NONE makes HasEncoder false, so UsingEncoder stays false whatever
            // EnablePositionCorrection holds.
            Encoder = EncoderType.NONE;
            EnablePositionCorrection = false;
            AbsoluteHomeLocation = double.NaN;
            MaxPositionError = 10;
            PositiveEncoderReference = true;
            MotorDriver = MotorDriverModel.TMC26;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns Name only, so two axes with the same name print identically, and a null Name
        /// gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
