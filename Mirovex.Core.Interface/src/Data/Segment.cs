using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Individual motion on an Axis. May be used solely within a WayPoint object, but may be used independently also.
    /// </summary>
    [DataContract, Serializable, XmlRoot("Segment"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class Segment: IEquatable<Segment>
    {
        /// <summary>
        /// Duplicated in owner WayPoint, so not directly exposed.
        /// </summary>
        [DataMember, XmlAttribute("AxisName"), System.ComponentModel.Browsable(false)]
        public string AxisName { get; set; }

        [DataMember, XmlAttribute("Velocity")]
        public double Speed { get; set; }

        [DataMember, XmlAttribute("Acceleration")]
        public double Acceleration { get; set; }

        [DataMember, XmlAttribute("Continuous")]
        public bool Continuous { get; set; }

        [DataMember, XmlAttribute("NotifyString")]
        public string Notify { get; set; }

        [DataMember, XmlAttribute("EventScript")]
        public string EventScript { get; set; }

        /// <summary>
        /// Not serialized. Copied from the teachpoint during waypoint verification, and used as the
        /// target position for sync distances and motion profiles.
        /// </summary>
        [XmlIgnore, System.ComponentModel.Browsable(false)]
        public double location { get; set; }

        [XmlIgnore, System.ComponentModel.Browsable(false)]
        public int ErrorLevel { get { return _errLvl; } }
        // better leve indicator: 0 - Good, 1 - Caution, 2 - Error

        [XmlIgnore, System.ComponentModel.Browsable(false)]
        public List<string> ErrorLog { get { return _errLog; } }

        int _errLvl = 0;							// Indicates whether an error(2) or warning(1) condition has been encountered
        List<string> _errLog = new List<string>(); // Can accumulate multiple error or warning strings

        /// <summary>
        /// Snapshot of the last verified state. It is compared field by field in IsVerified.
        /// </summary>
        Segment _verifiedClone;


        public Segment()
        {
            Speed = 0;
            Acceleration = 0;
            Continuous = false;
            AxisName = string.Empty;
            Notify = string.Empty;
            EventScript = string.Empty;
        }

        public Segment(string axisName, double speed, double accel, bool continuous, string notifyEvent, string eventScript, double position = 0)
        {
            AxisName = axisName;
            Speed = speed;
            Acceleration = accel;
            Continuous = continuous;
            Notify = notifyEvent;
            EventScript = eventScript;
            location = position;
        }

        /// <summary>
        /// A null source leaves the strings null, not the empty strings the default constructor
        /// sets.
        /// </summary>
        public Segment(Segment s)
        {
            if (s != null)
            {
                AxisName = s.AxisName;
                Speed = s.Speed;
                Acceleration = s.Acceleration;
                Continuous = s.Continuous;
                Notify = s.Notify;
                EventScript = s.EventScript;
                location = s.location;
            }
        }

        /// <summary>
        /// Zero speed or zero acceleration is replaced by the axis default here. A caller keeping
        /// an unverified copy will see different values afterwards.
        /// </summary>
        public bool Verify(HardwareData.AxisParameters axParams, bool setOnVerified = false)
        {
            if (_errLog == null)
            {
                _errLog = new List<string>();
            }
            _errLog.Clear();

            _errLvl = 0;			// Start from scratch

            // An unchanged segment skips the axis lookup and the limit checks.
            bool isGood = IsVerified();
            if (!isGood)
            {
                HardwareData.Axis ax = axParams.GetAxis(AxisName);
                if (ax == null)
                {
                    error("Axis Name \"{0}\" invalid", 2, AxisName);
                }
                else
                {
                    isGood = checkMotionValues(ax);
                }
            }

            if (isGood && setOnVerified)
            {
                _verifiedClone = new Segment(this);
            }

            return isGood;
        }

        /// <summary>
        /// Has this Segment's state changed since it was last verified?
        /// </summary>
        /// <returns></returns>
        public bool IsVerified()
        {
            return _verifiedClone != null ? _verifiedClone.Equals(this) : false;
        }

        public string GetFormattedErrorString()
        {
            if (_errLog == null)
            {
                _errLog = new List<string>();
            }
            return string.Join(Environment.NewLine, _errLog.ToArray());
        }


        /// <summary>
        /// Validate the motion values (Speed and Acceleration). Values outside the
        /// axis limits are reported as warnings; zero values are set to the axis defaults.
        /// </summary>
        /// <param name="axis">Axis matching this Segment's AxisName</param>
        private bool checkMotionValues(HardwareData.Axis axis)
        {
            bool isGood = true;

            // Out-of-range values are kept and reported only as level-1 warnings. For example,
            // MaxVelocity 100 with Speed 120 logs a warning and leaves 120.
            if (Speed < 0 || Speed > axis.MaxVelocity)
            {
                // Until we can equate what the user requests as a max and min value for the speed and accel
                // with what the behavior of the stage will be we can't just royally ignore the user's values
                // after the fact.
                isGood = error("Axis {0} segment error: Velocity of {1:0.0}mm/s is invalid. ",
                               1, AxisName, Speed);

            }
            else if (Speed == 0)
            {
                // Zero means "use the axis default". The rewritten value then takes part in
                // equality.
                Speed = axis.DefaultVelocity;
            }

            // Checked separately from speed, so one pass can log both problems.
            if (Acceleration < 0 || Acceleration > axis.MaxAcceleration)
            {
                isGood = error("Axis {0} segment error: Acceleration of {1:0.0}mm/s² is invalid. ",
                                   1, AxisName, Acceleration);
            }
            else if (Acceleration == 0)
            {
                Acceleration = axis.DefaultAcceleration;
            }

            return isGood;
        }


        /// <summary>
        /// Note that this method always returns false.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="lvl"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        bool error(string msg, int lvl, params object[] args)
        {

            // The level only rises, so the worst severity is kept.
            if (lvl > _errLvl)
            {
                _errLvl = lvl;
            }

            if (_errLog == null)
            {
                _errLog = new List<string>();
            }

            _errLog.Add(string.Format(msg, args));

            return false;
        }

        internal void SetVerifiedState()
        {
            _verifiedClone = new Segment(this);
        }

        /// <summary>
        /// Necessary to override the virtual function Equals(object obj) in the base object class.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => Equals(obj as Segment);

        public bool Equals(Segment s)
        {
            if (s == null) return false;
            if (ReferenceEquals(this, s)) return true;
            if (this.GetType() != s.GetType()) return false;

            // Exact double comparison. location is included, so a change of teachpoint position
            // also counts as a change.
            return this.AxisName == s.AxisName
                && this.Speed == s.Speed
                && this.Acceleration == s.Acceleration
                && this.Continuous == s.Continuous
                && this.Notify == s.Notify
                && this.EventScript == s.EventScript
                && this.location == s.location;
        }

        /// <summary>
        /// Per convention, all objects that are Equatable must also have an overridden GetHashCode() method.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hashNum = 0;
            int mult = 29;

            // Speed is not hashed. Equal segments still hash alike, because Equals compares more
            // fields than the hash does.
            hashNum = hashNum * mult + Acceleration.GetHashCode();
            hashNum = hashNum * mult + Continuous.GetHashCode();
            hashNum = hashNum * mult + location.GetHashCode();

            // Null and empty strings hash the same, but Equals tells them apart.
            if (!string.IsNullOrEmpty(AxisName)) hashNum = hashNum * mult + AxisName.GetHashCode();
            if (!string.IsNullOrEmpty(Notify)) hashNum = hashNum * mult + Notify.GetHashCode();
            if (!string.IsNullOrEmpty(EventScript)) hashNum = hashNum * mult + EventScript.GetHashCode();

            return hashNum;
        }

        public override string ToString()
        {
            return AxisName;
        }
    }
}
