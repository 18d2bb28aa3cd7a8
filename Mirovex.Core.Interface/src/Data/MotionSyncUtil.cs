/*
 * Adjusts the motion of other axes so they reach each waypoint in the same time as a chosen sync
 * axis. SyncWayPoints walks the named waypoints of a verified path; for each one after the first,
 * SyncWayPoint gets the sync axis's travel time into it and, for every other axis, pairs the last
 * earlier segment with the waypoint's segment. Either the speed or the acceleration is then solved
 * so that axis covers its distance in that time. Segments are changed in place, and processing
 * stops at the first waypoint that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirovex.Core.Interface.Equations;

namespace Mirovex.Core.Interface.Data
{
    public static class MotionSyncUtil
    {
        /// <summary>
        /// Returns false without changing anything when the path is not verified or the list is
        /// empty. Otherwise it returns the result of the last waypoint tried, and waypoints synced
        /// before a failure keep their changes. The null check on waypoints is only reached for a
        /// verified path.
        /// </summary>
        public static bool SyncWayPoints(PathDefinition path, List<string> waypoints, string syncAxis, List<string> axes, bool syncByAccel = false)
        {
            bool isGood = false;

            if (path == null) throw new ArgumentNullException("path");

            if (path.IsVerified())
            {
                if (waypoints == null) throw new ArgumentNullException("waypoints");

                foreach (string wpName in waypoints)
                {
                    isGood = SyncWayPoint(path, wpName, syncAxis, axes, syncByAccel: syncByAccel);
                    if (!isGood)
                    {
                        break;
                    }
                }
            }
            
            return isGood;
        }


        /// <summary>
        /// Returns false for the path's first waypoint or for an index below 1, so listing the
        /// first waypoint makes SyncWayPoints stop there.
        /// </summary>
        private static bool SyncWayPoint(PathDefinition path, string waypointName, string syncAxisName, List<string> axisNames, bool syncByAccel = false)
        {
            bool isGood = false;

            if (string.IsNullOrEmpty(waypointName)) throw new ArgumentNullException("waypointName");

            int iWayPoint = path.GetWaypointIndex(waypointName);
            
            // No sync for the first WayPoint
            if (iWayPoint > 0)
            {
                if (string.IsNullOrEmpty(syncAxisName)) throw new ArgumentNullException("syncAxisName");

                double time = path.GetTravelTime(iWayPoint, syncAxisName); 

                // A travel time of zero or less leaves every segment unchanged and returns false.
                if (time > 0)
                {
                    isGood = true;

                    WayPoint goToWayPoint = path.Waypoints[iWayPoint];

                    // Reassigning the parameter replaces only the local reference; the caller's
                    // list is not changed.
                    if (axisNames == null || !axisNames.Any()) // If syncing all axes, get using the GoTo WayPoint
                    {
                       axisNames = goToWayPoint.Segments.Select(s => s.AxisName).ToList();
                    }

                    foreach (string axisName in axisNames)
                    {
                        // The sync axis is skipped because its own travel time is the target for
                        // the others.
                        if (axisName == syncAxisName) { continue; }

                        Segment goTo = goToWayPoint.GetSegment(axisName);
                        // Axes without a segment in the target waypoint are skipped and do not
                        // change the result.
                        if (goTo != null)
                        {
                            // Get the matching segment for this axis from the incoming WayPoint
                            Segment from = path.FindLastSegment(iWayPoint, axisName);

                            // A missing 'from' segment marks the waypoint as failed, yet the loop
                            // still syncs the remaining axes; because of the &= below, isGood
                            // never returns to true afterwards.
                            if (from == null)
                            {
                                // Could not find the segment for the 'from' WayPoint.
                                isGood = false;
                            }
                            else if (syncByAccel)
                            {
                                isGood &= SyncSegmentsByAccel(from, goTo, time);
                            }
                            else
                            {
                                isGood &= SyncSegmentsBySpeed(from, goTo, time);
                            }
                        }
                    }
                }
            }

            return isGood;
        }


        /// <summary>
        /// Solves a new speed for goTo so it covers the distance from 'from' in the given time,
        /// keeping goTo's acceleration. The starting velocity is from.Speed only when 'from' is
        /// continuous; otherwise motion starts from rest. Example: locations 10 and 40 give a
        /// distance of 30.
        /// </summary>
        public static bool SyncSegmentsBySpeed(Segment from, Segment goTo, double time)
        {
            bool isGood = false;
            double vel = 0;
            double accel = 0;
            double v0 = 0;
            double dist = 0;

            if (from == null) throw new CoreException(ErrorCode.PATH_CALCULATION, SubsystemCode.PATH_SYSTEM, "null 'from' Segment", ErrorSeverity.Low);
            if (goTo == null) throw new CoreException(ErrorCode.PATH_CALCULATION, SubsystemCode.PATH_SYSTEM, "null 'goTo' Segment", ErrorSeverity.Low);
            if (time <= 0) throw new CoreException(ErrorCode.PATH_CALCULATION, SubsystemCode.PATH_SYSTEM, "'time' argument must be greater than 0", ErrorSeverity.Low);

            accel = goTo.Acceleration;
            v0 = (from.Continuous ? from.Speed : 0);
            // Locations are filled in by WayPoint verification from the teachpoint, which is why
            // SyncWayPoints requires a verified path.
            dist = Math.Abs(goTo.location - from.location);

            if (!from.Continuous && !goTo.Continuous)
            {
                // Use the simple formula if dist = v * time.
                vel = MotionEquations.SolveNonContinuousVelocity(accel, dist, time);
            }
            else if (from.Continuous && !goTo.Continuous)
            {
                vel = MotionEquations.SolveEndOfProfileVelocity(v0, accel, dist, time);
            }
            else // Both continuous. We could speed up or slow down as we move.
            {
                vel = MotionEquations.SolveContinuousVelocity(v0, accel, dist, time);
            }

            // A negative solution leaves goTo.Speed untouched and returns false.
            if (vel >= 0)
            {
                goTo.Speed = vel;
                isGood = true;
            }

            return isGood;
        }

        /// <summary>
        /// Solves an acceleration and the resulting velocity for the move from 'from' to goTo in
        /// the given time. Two non-continuous segments start from rest; in every other case the
        /// starting velocity is from.Speed if 'from' is continuous.
        /// </summary>
        public static bool SyncSegmentsByAccel(Segment from, Segment goTo, double time)
        {
            bool isGood = false;
            double accel = 0;
            double vel = 0;
            double dist = 0;

            if (from == null) throw new CoreException(ErrorCode.PATH_CALCULATION, SubsystemCode.PATH_SYSTEM, "null 'from' Segment", ErrorSeverity.Low);
            if (goTo == null) throw new CoreException(ErrorCode.PATH_CALCULATION, SubsystemCode.PATH_SYSTEM, "null 'goTo' Segment", ErrorSeverity.Low);
            if (time <= 0) throw new CoreException(ErrorCode.PATH_CALCULATION, SubsystemCode.PATH_SYSTEM, "'time' argument must be greater than 0", ErrorSeverity.Low);

            accel = goTo.Acceleration;
            dist = Math.Abs(goTo.location - from.location);

            if (!from.Continuous && !goTo.Continuous)
            {
                accel = MotionEquations.SolveAcceleration(dist, time, out vel, 0, true);
            }
            else
            {
                double v0 = from.Continuous ? from.Speed : 0;
                accel = MotionEquations.SolveAcceleration(dist, time, out vel, v0, false);
            }

            // Both values must be non-negative before anything is written; otherwise both segments
            // stay unchanged and the method returns false.
            if (accel >= 0 && vel >= 0)
            {
                goTo.Acceleration = accel;
                // When a continuous move leads into one that ends the profile, the solved velocity
                // is stored on 'from' instead of goTo.
                if (from.Continuous && !goTo.Continuous)
                {
                    from.Speed = vel;
                }
                else
                {
                    goTo.Speed = vel;
                }

                isGood = true;
            }

            return isGood;
        }
    }
}
