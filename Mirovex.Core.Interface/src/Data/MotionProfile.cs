using System;
using System.Collections.Generic;
using System.Linq;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Series of segments assigned to a specific path memory location.
    /// </summary>
    public class MotionProfile : IEquatable<MotionProfile>
    {
        private int _pathNumber;

        /// <summary>
        /// Taken from a default Axis in the static constructor and shared by every profile.
        /// </summary>
        public static int MaxSize;
        public static int MaxPath;

        public int PathNumber
        {
            get { return _pathNumber; }
            // Values at or above MaxPath wrap to 0. Negative values are kept, so the default
            // constructor's -1 stays.
            set { _pathNumber = (value >= MaxPath) ? 0 : value; }
        }

        /// <summary>
        /// -1 until a non-continuous first segment sets the start position.
        /// </summary>
        public double RelativeTo { get; set; }

        /// <summary>
        /// 0 when the first continuous segment lies below RelativeTo, otherwise 1.
        /// </summary>
        public int Direction { get; set; }

        public List<MotionProfileSegment> MotionSegments { get; private set; }

        public MotionProfile()
        {
            PathNumber = -1;
            RelativeTo = -1;
            MotionSegments = new List<MotionProfileSegment>();
        }

        public MotionProfile(int pNum)
        {
            PathNumber = pNum;
            RelativeTo = -1;
            MotionSegments = new List<MotionProfileSegment>();
        }

        public MotionProfile(MotionProfile copy)
        {
            if (copy == null)
            {
                return;
            }

            PathNumber = copy.PathNumber;
            RelativeTo = copy.RelativeTo;
            // A null source returns early and leaves MotionSegments null, unlike the other
            // constructors.
            MotionSegments = copy.MotionSegments.Select(x => new MotionProfileSegment(x)).ToList();
            Direction = copy.Direction;
        }

        static MotionProfile()
        {
            var ax = new Axis();
            MaxSize = ax.MaxPathSegments;
            MaxPath = ax.MaxStorablePaths;
        }

        public bool AddToProfile(Segment s)
        {
            int segmentCount = MotionSegments.Count;
            // Verify there is room for another path segment.
            if (segmentCount >= MaxSize)
            {
                return false;
            }

            // Returns true even when a non-continuous segment only set RelativeTo. The next call
            // takes this path again, because the list is still empty.
            if (segmentCount == 0)
            {
                addFirstSegment(s);
                return true;
            }

            return addNextSegment(s);
        }

        public bool Equals(MotionProfile profile)
        {
            if (profile == null)
            {
                return false;
            }

            if (ReferenceEquals(this, profile))
            {
                return true;
            }

            if (GetType() != profile.GetType())
            {
                return false;
            }

            // Direction is not compared or hashed.
            return PathNumber == profile.PathNumber
                   && RelativeTo == profile.RelativeTo
                   && MotionSegments != null && profile.MotionSegments != null
                   && MotionSegments.SequenceEqual(profile.MotionSegments);
        }


        private void addFirstSegment(Segment s)
        {
            if (!s.Continuous)
            {
                // If the move is not continuous, we don't want to move before the next segment.  Set the relative position to the initial position.
                RelativeTo = s.location;
            }
            else
            {
                // Set the direction based on the relative position to the location of this starting segment.
                Direction = (RelativeTo > s.location) ? 0 : 1;
                // Stored as an absolute position. It is turned into a distance from RelativeTo
                // when the next segment is appended.
                MotionSegments.Add(new MotionProfileSegment(s.Speed, s.Acceleration, s.location));
            }
        }

        private bool addNextSegment(Segment s)
        {
            // Needs at least one stored segment, which AddToProfile guarantees.
            double prevMM = MotionSegments.Last().EndPositionMM;
            bool invalidDir = s.location < prevMM;

            bool segAdded = false;

            // This seg is going the 'right' way...
            if (invalidDir == Direction < 1)
            {
                // Example: RelativeTo 10 and previous end 20 give 10. The setter ignores results
                // of 0 or less, so a zero distance keeps the absolute value.
                MotionSegments.Last().EndPositionMM = Math.Abs(prevMM - RelativeTo);

                // A segment against Direction is not added, and false is returned.
                MotionSegments.Add(new MotionProfileSegment(s.Speed, s.Acceleration, s.location));
                // Only set the position if this is the last segment of the profile for this axis.
                if (!s.Continuous)
                {
                    // Only a closing non-continuous segment is converted. A continuous one stays
                    // absolute until the next append.
                    MotionSegments.Last().EndPositionMM = Math.Abs(s.location - RelativeTo);
                }

                // Only need to set if appended to prev segment
                segAdded = true;
            }

            return segAdded;
        }


        public override bool Equals(object obj) => Equals(obj as MotionProfile);

        public override int GetHashCode()
        {
            int hashNum = 29;
            int mult = 33;

            hashNum = (hashNum * mult) + PathNumber.GetHashCode();
            hashNum = (hashNum * mult) + RelativeTo.GetHashCode();
            if (MotionSegments != null)
            {
                foreach (MotionProfileSegment s in MotionSegments)
                {
                    hashNum = (s == null) ? hashNum : (hashNum * mult) + s.GetHashCode();
                }
            }

            return hashNum;
        }
    }
}
