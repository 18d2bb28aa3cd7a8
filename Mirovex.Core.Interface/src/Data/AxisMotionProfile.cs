/*
 * Splits one axis's moves into an ordered list of motion profiles. AddMove uses each segment's
 * Continuous flag and the previous move's flag to decide whether to start a new MotionProfile,
 * then passes the segment to the newest profile's AddToProfile and returns its result. The copy
 * constructor deep-copies every profile, and equality compares the axis name and the profiles in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    [Serializable]
    public class AxisMotionProfile : IEquatable<AxisMotionProfile>
    {
        public string AxisName { get; set; }

        public List<MotionProfile> MotionProfiles { get; private set; }
        
        /// <summary>
        /// Continuous flag of the previous move passed to AddMove; starts false, so the first
        /// non-continuous move opens a profile.
        /// </summary>
        private bool _lastMoveType = false;

        public AxisMotionProfile()
        {
            AxisName = string.Empty;
            MotionProfiles = new List<MotionProfile>();
        }

        public AxisMotionProfile(string axisName)
        {
            AxisName = axisName;
            MotionProfiles = new List<MotionProfile>();
        }

        /// <summary>
        /// A null source leaves AxisName and MotionProfiles null; a copy always starts with
        /// _lastMoveType false, whatever the source's last move was.
        /// </summary>
        public AxisMotionProfile(AxisMotionProfile toDeepCopy)
        {
            if (toDeepCopy != null)
            {
                AxisName = string.Copy(toDeepCopy.AxisName);
                MotionProfiles = toDeepCopy.MotionProfiles.Select(x => new MotionProfile(x)).ToList();
            }
        }

        public bool Equals(AxisMotionProfile axp)
        {
            if (axp == null)
            {
                return false;
            }

            if (ReferenceEquals(this, axp))
            {
                return true;
            }

            if (GetType() != axp.GetType())
            {
                return false;
            }

            return AxisName == axp.AxisName
                && MotionProfiles.SequenceEqual(axp.MotionProfiles);
        }

        /// <summary>
        /// Trace for moves N, C, C, N, N (N non-continuous): the first N opens profile 0, both Cs
        /// and the next N join it, and the final N opens profile 1.
        /// </summary>
        public bool AddMove(Segment s)
        {
            // Any time the segment is a non-continuous move or the preceding segment was a
            // non-continuous move, we need to append a new motion profile to the axis profile.
            if (!s.Continuous && !_lastMoveType)
            {
                // The path number is the current count; the MotionProfile setter turns it into 0
                // once it reaches MaxPath.
                MotionProfiles.Add(new MotionProfile(MotionProfiles.Count));
            }

            _lastMoveType = s.Continuous;

            // Last() needs a profile to exist, so the first move added to an empty profile list
            // must be non-continuous.
            return this.MotionProfiles.Last().AddToProfile(s);
        }

        /// <summary>
        /// Necessary to override the virtual function Equals(object obj) in the base object class.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => Equals(obj as AxisMotionProfile);

        public override int GetHashCode()
        {
            int hashNum = 29;
            int mult = 33;

            // A null or empty name resets the hash to 0 instead of folding into 29 before the
            // profiles are mixed in.
            hashNum = (string.IsNullOrEmpty(AxisName)) ? 0 : (hashNum * mult) + AxisName.GetHashCode();

            if (MotionProfiles != null)
            {
                foreach (MotionProfile mp in MotionProfiles.Where(x => x != null))
                {
                    hashNum = (hashNum * mult) + mp.GetHashCode();
                }
            }
            return hashNum;
        }
    }

}
