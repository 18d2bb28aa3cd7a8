/*
 * Holds one motion step's velocity, acceleration and end position. Each setter keeps its old value
 * when given zero, a negative number or NaN, so the fields only ever hold 0 or a positive value.
 * Equality and the hash both use all three values, so equal segments hash alike.
 */
using System;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface.Data
{
    public class MotionProfileSegment : IEquatable<MotionProfileSegment>
    {
        private double _velocity; 
        private double _acceleration;
        private double _endPosMM;

        /// <summary>
        /// Example: new MotionProfileSegment(5, -2, 10) gives Velocity 5, Acceleration 0 and
        /// EndPositionMM 10; setting EndPositionMM to 0 afterwards leaves 10.
        /// </summary>
        public double Velocity 
        {
            get { return _velocity; }
            set { if (value > 0) _velocity = value; }
        }

        public double Acceleration
        {
            get { return _acceleration; }
            set { if (value > 0) _acceleration = value; }
        }

        /// <summary>
        /// MotionProfile.addNextSegment stores Math.Abs distances here, so a distance of 0 keeps
        /// the end position it already had.
        /// </summary>
        public double EndPositionMM
        {
            get { return _endPosMM; }
            set { if (value > 0) _endPosMM = value; }
        }

        /// <summary>
        /// These assignments are rejected by the setters; the fields stay at their default 0.
        /// </summary>
        public MotionProfileSegment()
        {
            Velocity = 0;
            Acceleration = 0;
            EndPositionMM = 0;
        }

        public MotionProfileSegment(double vel, double accel, double endMM)
        {
            Velocity = vel;
            Acceleration = accel;
            EndPositionMM = endMM;
        }

        /// <summary>
        /// A null source leaves all three values at 0.
        /// </summary>
        public MotionProfileSegment(MotionProfileSegment toDeepCopy)
        {
            if (toDeepCopy != null)
            {
                Velocity = toDeepCopy.Velocity;
                Acceleration = toDeepCopy.Acceleration;
                EndPositionMM = toDeepCopy.EndPositionMM;
            }
        }

        public bool Equals(MotionProfileSegment s)
        {
            if (s == null)
            {
                return false;
            }

            if (ReferenceEquals(this, s))
            {
                return true;
            }

            if (GetType() != s.GetType())
            {
                return false;
            }

            return Velocity == s.Velocity
                   && Acceleration == s.Acceleration
                   && EndPositionMM == s.EndPositionMM;
        }
        
        /// <summary>
        /// Necessary to override the virtual function Equals(object obj) in the base object class.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => Equals(obj as MotionProfileSegment);

        /// <summary>
        /// Starts at 29 and multiplies by 33 before adding each value, so the same numbers in a
        /// different order give a different hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashNum = 29;
            int mult = 33;

            hashNum = (hashNum * mult) + Velocity.GetHashCode();
            hashNum = (hashNum * mult) + Acceleration.GetHashCode();
            hashNum = (hashNum * mult) + EndPositionMM.GetHashCode();

            return hashNum;
        }
    }
}
