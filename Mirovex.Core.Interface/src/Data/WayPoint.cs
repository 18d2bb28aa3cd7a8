using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Used by Path to define point A to B and how we arrived there
    /// </summary>
    [DataContract, Serializable(), XmlRoot("WayPoint"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class WayPoint : IEquatable<WayPoint>
    {
        [DataMember, XmlAttribute("TeachpointName")]
        public string TeachpointName { get; set; }

        [DataMember, XmlElement("Segments")]
        public List<Segment> Segments { get; set; }

        [XmlIgnore, System.ComponentModel.Browsable(false)]
        public int ErrorLevel { get { return _errLvl; } }
        // better leve indicator: 0 - Good, 1 - Caution, 2 - Error

        [XmlIgnore, System.ComponentModel.Browsable(false)]
        public List<string> ErrorLog { get { return _errLog; } }

        int _errLvl = 0;							// Indicates whether an error(2) or warning(1) condition has been encountered
        List<string> _errLog = new List<string>(); // Can accumulate multiple error or warning strings

        /// <summary>
        /// Snapshot taken after a successful Verify or SetVerifiedState. IsVerified compares the
        /// current state against it, so any edit to the name or to a segment clears the verified
        /// status.
        /// </summary>
        WayPoint _verifiedClone;


        public WayPoint()
        {
            TeachpointName = string.Empty;
            Segments = new List<Segment>();
        }

        public WayPoint(string teachPntName)
        {
            TeachpointName = teachPntName;
            Segments = new List<Segment>();
        }

        /// <summary>
        /// One segment per teachpoint axis. Speed and acceleration start at 0, so Verify replaces
        /// them with the axis defaults.
        /// </summary>
        public WayPoint(Teachpoint tp)
        {
            this.TeachpointName = tp.Name;
            this.Segments = new List<Segment>(tp.AxisLocations.Count);
            foreach (AxisLocation ax in tp.AxisLocations)
            {
                Segments.Add(new Segment { AxisName = ax.AxisName });
            }
        }

        /// <summary>
        /// Deep copy of a WayPoint
        /// </summary>
        /// <param name="wp"></param>
        public WayPoint(WayPoint wp)
        {
            // A null source leaves TeachpointName and Segments null. Equals then returns false,
            // and ToString throws.
            if (wp != null)
            {
                this.TeachpointName = wp.TeachpointName;

                // Each Segment is rebuilt through its copy constructor, so the copies are not
                // shared. Error logs and verified snapshots are not carried over.
                this.Segments = wp.Segments.Select(x => new Segment(x)).ToList();
            }
        }

        /// <summary>
        /// Verify may reorder Segments, append segments for missing axes and fill default speeds.
        /// The snapshot is taken after that, so it covers those changes.
        /// </summary>
        public bool Verify(TeachpointParameters tParams, HardwareData.AxisParameters axParams, bool setIfVerified = false)
        {
            _errLvl = 0;			// Start from scratch
            if (_errLog == null)
            {
                _errLog = new List<string>();
            }
            _errLog.Clear();        // "


            // An unchanged waypoint returns true without looking up the teachpoint again.
            bool isGood = IsVerified();
            if (!isGood)
            {
                Teachpoint tp = tParams.GetTeachpoint(TeachpointName);
                if (tp == null)
                {
                    // The error level becomes 2 and isGood stays false.
                    error("Reference to teachpoint \"{0}\" not found. ", 2, TeachpointName);

                }
                else
                {
                    isGood = verifyAllSegments(axParams, tp);
                }
            }

            if (isGood && setIfVerified)
            {
                _verifiedClone = new WayPoint(this);
            }

            return isGood;
        }

        /// <summary>
        /// Has this Waypoint's state changed since it was last successfully verified?
        /// </summary>
        /// <returns></returns>
        public bool IsVerified()
        {
            // Segment equality includes location, which verification sets, so the snapshot is only
            // meaningful after verification.
            return _verifiedClone != null ? _verifiedClone.Equals(this) : false;
        }


        /// <summary>
        /// Get the segment with the given axisName. Return null if not found.
        /// </summary>
        /// <param name="axisName"></param>
        /// <returns></returns>
        public Segment GetSegment(string axisName)
        {
            Segment seg = null;
            int index = GetSegmentIndex(axisName);
            if (index >= 0)
            {
                seg = this.Segments[index];
            }
            return seg;
        }

        /// <summary>
        /// Get the index of the segment with the given axisName
        /// </summary>
        /// <param name="axisName"></param>
        /// <returns></returns>
        public int GetSegmentIndex(string axisName)
        {
            int index = -1;
            if (Segments != null)
            {
                // Only the first segment for an axis is found. Extra ones are reported as
                // duplicates by verification.
                index = Segments.FindIndex(s => s.AxisName == axisName);
            }
            return index;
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
        /// Validate all segments are correctly defined and add segments for axes
        /// found in the Teachpoint but not in the WayPoint.
        /// </summary>
        /// <param name="ap"></param>
        /// <param name="tp"></param>
        /// <returns></returns>
        bool verifyAllSegments(HardwareData.AxisParameters ap, Teachpoint tp)
        {
            // The teachpoint's axis names must be unique, because the ToDictionary call below
            // throws on a repeated key.
            var segAxes = new HashSet<string>();
            var dupeAxes = new HashSet<string>();

            // pre-storage for comparison to segment axes:
            var axForComp = tp.AxisLocations.ToDictionary(ax => ax.AxisName, ax => ax);
            AxisLocation tempAx;

            foreach (var s in Segments)
            {
                if (!segAxes.Add(s.AxisName))
                {
                    dupeAxes.Add(s.AxisName);
                    // The first segment for an axis is still verified. The duplicate only causes
                    // the failure below.
                    continue;       // Don't try to verify the duplicates
                }

                if (!axForComp.TryGetValue(s.AxisName, out tempAx))
                {
                    // Segment axis is not in the assigned teachpoint, so old/invalid segment data
                    error("{0} contains a segment for axis {1} which is not found in the referenced teachpoint. ",
                          2, TeachpointName, s.AxisName);
                    // The remaining segments are still checked. Missing axes are still appended
                    // below unless duplicates were found.
                    continue;
                }

                if (s.Verify(ap))
                {
                    // location is only filled in when the segment passes its own checks.
                    s.location = tempAx.Location;       // For sync'ing step times
                }
                else
                {
                    // The segment's own level is passed up, so a segment warning (1) also makes
                    // the waypoint fail.
                    error("{0} Segment failure: {1}", s.ErrorLevel, TeachpointName, s.GetFormattedErrorString());
                }

            } // for (foreach) Segment of this WayPoint

            bool isGood = false;
            if (dupeAxes.Any())
            {
                // error always returns false, so this assignment records the failure.
                isGood = error("{0} has multiple references to the following axes: {1}", 2, TeachpointName, string.Join(", ", dupeAxes));
            }
            else
            {
                // Sort to waypoint segment list so non-continuous axes move first
                Segments.Sort(delegate (Segment x, Segment y) { return (y.Continuous.CompareTo(x.Continuous)); });

                // Add a segment for an axis not already defined in the waypoint.
                var axisDiff = tp.AxisLocations.Where(ax => !segAxes.Contains(ax.AxisName));

                // These are appended after the sort, so the new non-continuous segments sit behind
                // any continuous ones. List.Sort is unstable, so segments with equal Continuous
                // values may change order.
                foreach (AxisLocation ax in axisDiff)
                {
                    Segment newSeg = new Segment { AxisName = ax.AxisName, location = ax.Location };
                    // The result is not checked. A failure here leaves the waypoint's error level
                    // unchanged.
                    newSeg.Verify(ap);
                    Segments.Add(newSeg);
                }

                // Any warning counts as failure, not just level 2.
                isGood = _errLvl == 0;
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

            // The level only rises, so the log keeps the worst severity seen. For example, a
            // warning after an error leaves 2.
            if (lvl > _errLvl) _errLvl = lvl;

            if (_errLog == null)
            {
                _errLog = new List<string>();
            }
            _errLog.Add(string.Format(msg, args));
            return false;
        }

        internal void SetVerifiedState()
        {
            // Marks the current state as verified without running any checks.
            _verifiedClone = new WayPoint(this);
        }

        /// <summary>
        /// Necessary to override the virtual function Equals(object obj) in the base object class.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => Equals(obj as WayPoint);

        public bool Equals(WayPoint wp)
        {
            if (wp == null) return false;
            if (ReferenceEquals(this, wp)) return true;
            if (this.GetType() != wp.GetType()) return false;

            // Segment order matters, so re-sorting can make two waypoints unequal.
            return this.TeachpointName == wp.TeachpointName
                && this.Segments != null && wp.Segments != null
                && this.Segments.SequenceEqual(wp.Segments);
        }

        /// <summary>
        /// Per convention, all objects that are Equatable must also have an overridden GetHashCode() method.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hashNum = 29;
            int mult = 33;
            // A null name gives a starting value of 0 instead of the seed. The int arithmetic
            // wraps on overflow in the default unchecked context.
            hashNum = (TeachpointName == null) ? 0 : hashNum * mult + TeachpointName.GetHashCode();

            if (Segments != null)
            {
                foreach (var s in Segments.Where(seg => seg != null))
                {
                    hashNum = (hashNum * mult) + s.GetHashCode();
                }
            }

            return hashNum;
        }

        public override string ToString()
        {
            // Needs a non-null TeachpointName.
            return TeachpointName.ToString();
        }
    }
}
