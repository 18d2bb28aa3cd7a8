/*
 * Drives motion from stored teachpoints and path definitions: single-axis test runs of a path,
 * routed moves to a named teachpoint, offset moves near a teachpoint, and two-axis moves at a
 * shared path speed. The public entry points look up the target and ask WhereAreWe which
 * teachpoints the machine currently sits at. Unless the target is among them, they ask RouteTo for
 * a chain of waypoints. The resulting names go to ExecuteTeachpointList or
 * ExecuteTeachpointList2D, which move axis groups one teachpoint at a time. The axis test instead
 * parses a path from XML and runs its segments for one axis on a new thread, reporting the result
 * through a path status event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;

using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController : IInstrumentController, ICmdCoreServer
    {
        /// <summary>
        /// Starts a one-axis test run of a path given as XML and returns as soon as the worker
        /// thread is started. The returned value does not reflect the motion; that outcome arrives
        /// later as a path status event sent by ExecuteAxisMotionList. Only parsing, verification
        /// and segment collection happen on the calling thread.
        /// </summary>
        public bool ExecuteAxisMotionFromPath(string pathXML, string axisName, bool reverse, bool noNotify = false)
        {
            bool success = true;
            PathDefinition definition = null;
            try
            {
                definition = ConfigController.FromXMLString<PathDefinition>(pathXML);
                var teachParams = ConfigController.TeachpointParameters;
                var axParams = ConfigController.AxisParameters;

                // A path that already reports itself verified skips Verify; otherwise it must pass
                // Verify against the current teachpoint and axis parameters. A null result from
                // parsing is rejected the same way.
                if (definition == null || (!definition.IsVerified() && !definition.Verify(teachParams, axParams)))
                {
                    throw new CoreException(ErrorCode.Invalid_path, SubsystemCode.Pathing, "Invalid path", ErrorSeverity.Error);
                }

                // Grab the segs related to the axis
                int segIndex = -1;
                List<Segment> segs = new List<Segment>();
                // Each waypoint gives at most one segment. FindIndex returns the first match, so a
                // waypoint listing the axis twice contributes only its first entry, and waypoints
                // without the axis are skipped. Waypoint order is kept, and it is the order of
                // motion.
                foreach (WayPoint pt in definition.Waypoints)
                {
                    segIndex = pt.Segments.FindIndex(s => s.AxisName == axisName);
                    if (segIndex < 0) continue;
                    segs.Add(pt.Segments[segIndex]);
                }

                // Grab the profile for the axis
                AxisMotionProfile profiles = null;
                // segIndex is reused here as an index into Profiles. Only the first profile for
                // the axis is taken and wrapped in a new AxisMotionProfile. If none exists,
                // profiles stays null and the worker runs with an empty profile list.
                segIndex = definition.Profiles.FindIndex(p => p.AxisName == axisName);
                if (segIndex >= 0)
                {
                    profiles = new AxisMotionProfile(definition.Profiles[segIndex]);
                }
                // The closure captures segs and profiles, which were built here for this run
                // alone; the worker reverses them in place when reverse is set.
                Thread t = new Thread(delegate () { ExecuteAxisMotionList(segs, profiles, reverse, noNotify); });
                t.Start();
            }
            catch (Exception ex)
            {
                // Setup failures go out on the same path status channel as the worker's results,
                // with PathComplete false. The path name is empty when parsing failed before a
                // definition existed. The exception is then handed to ThrowPathingException.
                PathStatusEventArgs args = new PathStatusEventArgs();
                if (definition != null)
                    args.PathName = definition.Qualifier;
                else
                    args.PathName = "";
                args.PathComplete = false;
                args.ErrorMessage = "Error testing axis motion: " + ex.Message;
                EventSystem.SendPathStatus(args);
                ThrowPathingException("ExecuteAxisMotionFromPath", ex, axisName);
            }

            return success;
        }

        /// <summary>
        /// Runs the collected segments in order, waiting for each to finish, and sends exactly one
        /// path status event named "Axis Test" from the finally block. Continuous segments are
        /// driven by motion profiles held in a ProfileManager; other segments are moved point to
        /// point with MoveToAdvanced. Any failure stops all motion and yields false. An empty
        /// segment list makes no moves and reports success.
        /// </summary>
        private bool ExecuteAxisMotionList(List<Segment> segs, AxisMotionProfile axisProfiles, bool reverse, bool noNotify = false)
        {
            bool success = true;
            int timeout_ms = 10000;
            var profs = new List<AxisMotionProfile>();
            ProfileManager manager;
            Segment prev = null;
            PathStatusEventArgs args = new PathStatusEventArgs();
            try
            {
                if (axisProfiles != null) profs.Add(axisProfiles);
                // Reversing both the segment list and each profile's list of motion profiles keeps
                // the two in the same relative order when running backwards.
                if (reverse)
                {
                    segs.Reverse();
                    profs.ForEach(p => p.MotionProfiles.Reverse());
                }
                // Profiles are loaded once, before the first segment runs.
                manager = new ProfileManager(this, profs);
                manager.LoadAllMotionProfiles();
                foreach (Segment seg in segs)
                {
                    // The first segment always moves point to point at its own speed and
                    // acceleration, whether or not it is continuous, because there is no previous
                    // segment to continue from.
                    if (prev == null)
                    {
                        success = MoveToAdvanced(seg.AxisName, seg.location, "", false, seg.Speed, seg.Acceleration, seg.Acceleration);
                    }
                    // if not continuous, then manually move the axis
                    else if (!prev.Continuous)
                    {
                        // if prev was no swith, but the direction flipped on the current one
                        if (seg.Continuous)
                        {
                            // A continuous segment that follows a stopped one starts the axis's
                            // next profile from the manager instead of a plain move, with the
                            // reverse flag passed through.
                            success = manager.ExecuteNextProfileForAxis(seg.AxisName, reverse);
                        }
                        else if (reverse)
                        {
                            // Running backwards, the stretch from prev to seg is the same stretch
                            // that forward order reaches at prev, so prev's speed and acceleration
                            // are used and each stretch moves at the same rate in both directions.
                            // Example: forward A then B moves into B at B's speed; reversed, B
                            // then A moves back into A, again at B's speed.
                            success = MoveToAdvanced(seg.AxisName, seg.location, "", false, prev.Speed, prev.Acceleration, prev.Acceleration);
                        }
                        else
                        {
                            success = MoveToAdvanced(seg.AxisName, seg.location, "", false, seg.Speed, seg.Acceleration, seg.Acceleration);
                        }
                    }
                    // When the previous segment was continuous, no move is started for this one
                    // here; it is only waited on below.
                    if (!success)
                    {
                        throw new CoreException(ErrorCode.Invalid_path, SubsystemCode.Pathing, "Failed to execute segment", ErrorSeverity.Error);
                    }
                    // The wait must match how the segment was started: continuous segments are
                    // tracked by the profile manager, others by the axis's own motion-complete
                    // state. Each wait is limited to timeout_ms, 10000 ms, and a timeout or
                    // failure ends the run through the catch block.
                    if (seg.Continuous)
                        success = manager.WaitForSegComplete(seg.AxisName, timeout_ms);
                    else
                        success = MotionWaitCompleteGivenAxis(seg.AxisName, timeout_ms);
                    if (!success)
                    {
                        throw new CoreException(ErrorCode.Invalid_path, SubsystemCode.Pathing, "Failed to wait for segment", ErrorSeverity.Error);
                    }
                    // Notifications are sent on the thread pool so event delivery does not hold up
                    // the next segment; noNotify suppresses them for the whole run. seg is the
                    // foreach variable, so each task sees its own segment.
                    if (!noNotify && !string.IsNullOrEmpty(seg.Notify))
                    {
                        Task.Run(() =>
                        {
                            EventSystem.SendPathNotify(new PathNotifyEventArgs()
                            {
                                AxisName = seg.AxisName,
                                NotifyString = seg.Notify,
                                TeachPoint = ""
                            });
                        });
                    }
                    prev = seg;
                }
            }
            catch (Exception ex)
            {
                // MotionStop runs in its own try so a failure while stopping cannot replace the
                // original error, which is logged and put into the status message.
                success = false;
                try
                {
                    MotionStop();
                }
                catch { }
                Alert alert = LogPathingException("ExecuteAxisMotionList", ex, "");
                args.ErrorMessage = alert.Message;
            }
            finally
            {
                // PathComplete carries the final value of success, which stays true only if every
                // segment was commanded and finished.
                args.PathName = "Axis Test";
                args.PathComplete = success;
                Logger.WriteTrace(EventIDs.CONSOLE_NOTICE, "Path Axis Test done");
                EventSystem.SendPathStatus(args);
            }
            return success;
        }

        /// <summary>
        /// Moves the axes to a named teachpoint, routing through intermediate teachpoints when the
        /// system is not already at it. With axes null or empty, the teachpoint's own axis names
        /// are used, and that list limits both the where-am-I check and the moves.
        /// throwWhereAmIExceptions only chooses between throwing and returning false when no
        /// current location or route is found. When thrown, those errors reach ThrowMotionException
        /// like every other exception.
        /// </summary>
        public bool MoveToTeachpoint(string namedTeachpoint, List<string> axes, bool throwWhereAmIExceptions = true, double tolerance = Double.NaN, List<AxisSpeedInfo> ASIs = null)
        {
            bool success = false;
            string pathStr = "";
            List<string> path = null;
            try
            {
                if (String.IsNullOrWhiteSpace(namedTeachpoint))
                    throw new ArgumentException("Invalid teachpoint name", "namedTeachpoint");
                Teachpoint teachpoint = ConfigurationController.GetTeachpoint(namedTeachpoint);
                if (teachpoint == null)
                    throw new CoreException(ErrorCode.Teachpoint_not_found, SubsystemCode.Motion, namedTeachpoint + " not found", ErrorSeverity.Error);
                if (axes == null || !axes.Any())
                {
                    axes = teachpoint.GetAxisNames();
                }
                // WhereAreWe may report several teachpoints the system is at for these axes. A
                // null or empty result means the system is at no named location, and no route can
                // start from there.
                List<Teachpoint> nearest = WhereAreWe(axes, Double.NaN);
                if (nearest == null || !nearest.Any())
                {
                    string err = "System not at a named location";
                    if (throwWhereAmIExceptions)
                    {
                        throw new CoreException(ErrorCode.Not_at_location, SubsystemCode.Motion, err, ErrorSeverity.Error);
                    }
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, err);
                    return false;
                }

                // Already at the target: the path is the target alone, so ExecuteTeachpointList
                // still commands one move to it.
                if (nearest.Any(x => x.Name == namedTeachpoint))
                {
                    path = new List<string>() { namedTeachpoint };
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, "Found nearest location " + teachpoint.Name);
                }
                else
                {
                    List<WayPoint> tempPath = null;
                    Teachpoint temp;
                    // RouteTo searches from the nearest candidates; temp is logged as the nearest
                    // location and pathStr as the printable route.
                    tempPath = RouteTo(nearest, teachpoint, out temp, out pathStr);
                    // The null-conditional turns a null route into a null path, which the check
                    // below treats like an empty one.
                    path = tempPath?.Select(x => x.TeachpointName).ToList();
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, String.Format("Found nearest location {0}", temp));
                }
                Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, "Searching for route to " + namedTeachpoint + "...");
                // An empty route is handled like an unknown location: thrown or only logged, as
                // throwWhereAmIExceptions chooses.
                if (path == null || path.Count == 0)
                {
                    string err = "Failed to find route to " + namedTeachpoint;
                    if (throwWhereAmIExceptions)
                    {
                        throw new CoreException(ErrorCode.Pathing_error, SubsystemCode.Motion, err, ErrorSeverity.Error);
                    }
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, err);
                    return false;
                }
                Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, "Found motion path " + pathStr);
                // Every name in path, the first included, is moved to in order, restricted to the
                // chosen axes.
                ExecuteTeachpointList(path, axes, ASIs);
                success = true;
            }
            catch (CoreException cx)
            {
                ThrowMotionException("MoveToTeachpoint", cx, "");
            }
            catch (Exception ex)
            {
                ThrowMotionException("MoveToTeachpoint", ex, "");
            }
            return success;
        }

        /// <summary>Place the system at a teachpoint that might exist "off" a motion path (e.g. "Reject")
        /// Finds the best path to that teachpoint from a given initial state</summary>
        /// <param name="namedTeachpoint">The cached location-name of the point</param>
        /// <param name="axisOffsets">Optional offsets from the cached point in mm found in TeachParams.xml</param>
        /// <exception cref="CoreException">Throws a CoreException describing the error if motion is failed</exception>
        public bool MoveOffTeachpoint(string namedTeachpoint, List<AxisLocation> axisOffsets, bool throwWhereAmIExceptions = true, List<AxisSpeedInfo> ASIs = null)
        {
            bool success = false;
            string pathStr = "";
            Teachpoint destination = null;
            Teachpoint targetPoint = null;
            List<string> path;
            try
            {
                if ((destination = ConfigurationController.GetTeachpoint(namedTeachpoint)) == null)
                    throw new CoreException(ErrorCode.Teachpoint_not_found, SubsystemCode.Motion, namedTeachpoint + " does not exist", ErrorSeverity.Error);
                // Without offsets, every configured axis gets a zero offset, so all axes take part
                // with no offset applied.
                if (axisOffsets == null || !axisOffsets.Any())
                {
                    List<string> axes = ConfigurationController.GetAxisNameMap().Keys.ToList();
                    axisOffsets = new List<AxisLocation>();
                    axes.ForEach(x => axisOffsets.Add(new AxisLocation(x, 0)));
                }
                path = new List<string>();
                // Only axes named in axisOffsets are checked by WhereAreWe and moved along the
                // route.
                var axesToMove = axisOffsets.Select(x => x.AxisName).ToList();
                List<Teachpoint> nearest = WhereAreWe(axesToMove, double.NaN);
                if (nearest == null || !nearest.Any())
                {
                    string err1 = "System not at any named locations";
                    if (throwWhereAmIExceptions)
                    {
                        throw new CoreException(ErrorCode.Not_at_location, SubsystemCode.Motion, err1, ErrorSeverity.Error);
                    }
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, err1);
                    return false;
                }
                if (nearest.Any(x => x.Name == namedTeachpoint))
                {
                    path.Add(namedTeachpoint);
                    targetPoint = destination;
                }
                else
                {
                    // RouteTo fills targetPoint, which is logged below as the nearest location.
                    path = RouteTo(nearest, destination, out targetPoint, out pathStr)?.Select(x => x.TeachpointName)?.ToList();
                }
                Logger.WriteTraceNonBlocking(EventIDs.CONSOLE_NOTICE, "Found nearest location " + targetPoint.Name);
                if (path == null || !path.Any())
                {
                    string err2 = "Failed to find route to " + namedTeachpoint;
                    if (throwWhereAmIExceptions)
                    {
                        throw new CoreException(ErrorCode.Pathing_error, SubsystemCode.Motion,
                                "Failed to find route to " + namedTeachpoint, ErrorSeverity.Error);
                    }
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, err2);
                    return false;
                }
                Logger.WriteTraceNonBlocking(EventIDs.CONSOLE_NOTICE, "Searching for route to " + destination.Name + "... done!");
                if (!String.IsNullOrEmpty(pathStr))
                    Logger.WriteTraceNonBlocking(EventIDs.CONSOLE_NOTICE, "Using motion path " + pathStr);

                //Not the "widest" catch, but wade through if the axis location is found within the exploring teachpoint
                if (axisOffsets != null && axisOffsets.Count() > 0)
                {
                    // Builds one entry per destination axis that is in axesToMove, holding the
                    // given offset or 0.0 if none matches. Offsets for axes the destination does
                    // not list are dropped. The entries carry offsets, not absolute positions, and
                    // are passed with the teachpoint name to MoveAxisGroup.
                    List<AxisLocation> axisLocations = new List<AxisLocation>();
                    foreach (AxisLocation location in destination.AxisLocations)
                    {
                        //The current axis doesn't require an offset
                        if (!axesToMove.Contains(location.AxisName))
                            continue;
                        AxisLocation finalLoc = new AxisLocation(location.AxisName, 0.0);
                        var offsetIndex = axisOffsets.FindIndex(x => x.AxisName == location.AxisName);
                        if (offsetIndex > -1)
                        {
                            finalLoc.Location = axisOffsets[offsetIndex].Location;
                            // Removing the matched entry changes axisOffsets, which is the
                            // caller's own list when one was passed in.
                            axisOffsets.RemoveAt(offsetIndex);
                        }
                        axisLocations.Add(finalLoc);
                    }
                    // The route runs up to but not including the destination, and the group move
                    // with offsets takes the last step instead. Example: path A, B, Reject moves
                    // through A and B, then MoveAxisGroup goes to Reject with the offsets. When
                    // already at Reject, Take(0) yields nothing and only the group move runs.
                    ExecuteTeachpointList(path.Take(path.Count - 1).ToList(), axesToMove, ASIs);
                    MoveAxisGroup(axisLocations, namedTeachpoint, true, ASIs);
                }
                //exploring teachpoint is already as close as we're gonna get
                else
                    ExecuteTeachpointList(path, axesToMove, ASIs);

                success = true;
            }
            catch (CoreException cx)
            {
                ThrowMotionException("MoveOffTeachpoint", cx);
            }
            catch (Exception ex)
            {
                ThrowMotionException("MoveOffTeachpoint", ex);
            }
            return success;
        }

        /// <summary>
        /// Works like MoveToTeachpoint for two axes, but moves along the route at one path speed
        /// shared between them. A speed of zero or less falls back to MoveToTeachpoint with the two
        /// axes. Errors here are rethrown as CoreException directly rather than through
        /// ThrowMotionException.
        /// </summary>
        public bool MoveToTeachpoint2D(string teachpoint, string xAxisName, string yAxisName, double speed = 0, bool throwWhereAmIExceptions = true, List<AxisSpeedInfo> ASIs = null)
        {
            if (speed <= 0)
                return MoveToTeachpoint(teachpoint, new List<string>() { xAxisName, yAxisName }, throwWhereAmIExceptions);

            bool success = false;
            string pathStr = "";
            Teachpoint destination = null;
            Teachpoint targetPoint = null;
            Axis xAxis = null;
            Axis yAxis = null;

            List<string> path;
            try
            {
                if ((destination = ConfigurationController.GetTeachpoint(teachpoint)) == null)
                    throw new CoreException(ErrorCode.Teachpoint_not_found, SubsystemCode.Motion, "teachpoint", ErrorSeverity.Error);
                if ((xAxis = ConfigController.GetAxis(xAxisName)) == null)
                    throw new CoreException(ErrorCode.Axis_not_found, SubsystemCode.Motion, "xAxisName", ErrorSeverity.Error);
                if ((yAxis = ConfigController.GetAxis(yAxisName)) == null)
                    throw new CoreException(ErrorCode.Axis_not_found, SubsystemCode.Motion, "yAxisName", ErrorSeverity.Error);
                // Only the two named axes decide which teachpoints the system is at.
                List<Teachpoint> nearest = WhereAreWe(new List<string>() { xAxisName, yAxisName });
                if (nearest == null || !nearest.Any())
                {
                    string err = "System not at a named location";
                    if (throwWhereAmIExceptions)
                    {
                        throw new CoreException(ErrorCode.Not_at_location, SubsystemCode.Motion,
                            "System not at a named location", ErrorSeverity.Error);
                    }
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, err);
                    return false;
                }

                path = new List<string>();
                if (nearest.Any(x => x.Name == teachpoint))
                {
                    // When already at the destination it is the sole entry, so the two-axis move
                    // runs only its first-point group move.
                    path.Add(destination.Name);
                    targetPoint = destination;
                }
                else
                {
                    path = RouteTo(nearest, destination, out targetPoint, out pathStr)?.Select(x => x.TeachpointName)?.ToList();
                }
                if (targetPoint != null)
                {
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, "Found nearest location " + targetPoint.Name);
                }
                Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, "Searching for route to " + teachpoint + "...");
                if (path == null || !path.Any())
                {
                    string err = "Failed to find route to " + teachpoint;
                    if (throwWhereAmIExceptions)
                    {
                        throw new CoreException(ErrorCode.Pathing_error, SubsystemCode.Motion,
                                "Failed to find route to " + teachpoint, ErrorSeverity.Error);
                    }
                    Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, err);
                    return false;
                }
                Logger.WriteTraceNonBlocking(EventIDs.MOTION_TRACE, "Found motion path " + pathStr);


                // Each route name is looked up in the configured teachpoint map, so every name
                // must exist there.
                ExecuteTeachpointList2D(path, xAxis, yAxis, speed, ASIs);
                success = true;
            }
            catch (CoreException cx)
            {
                throw cx;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped as a Motion_error CoreException carrying only the
                // original message.
                throw new CoreException(ErrorCode.Motion_error, SubsystemCode.Motion,
                                ex.Message, ErrorSeverity.Error);
            }
            return success;
        }

        /// <summary>
        /// Moves to each named teachpoint in turn, using only its locations on the given axes; with
        /// axes null, every configured axis name is used. Axes a teachpoint does not list are not
        /// moved for that step. A name missing from the teachpoint map throws KeyNotFoundException
        /// from the dictionary lookup.
        /// </summary>
        private void ExecuteTeachpointList(List<string> points, List<string> axes = null, List<AxisSpeedInfo> ASIs = null)
        {
            Dictionary<string, Teachpoint> TPs = ConfigurationController.GetTeachpointNameMap();
            if (axes == null)
                axes = ConfigurationController.GetAxisParameters().GetNames();

            //Examine one teachpoint
            foreach (string member in points)
            {
                //Get all TP data based on the axes chosen to move
                var axisLocations = TPs[member].AxisLocations.Where(x => axes.Any(y => y == x.AxisName));
                MoveToLocation(axisLocations.ToList(), true, ASIs);
            }
        }

        /// <summary>
        /// Moves two axes through a list of teachpoints so each straight stretch runs at the given
        /// combined speed. The first point is reached with an ordinary group move. For each later
        /// point, speed and acceleration are split into x and y parts from the direction of travel
        /// and set on the axes before a group move. Both axes are restored to their default
        /// velocity and acceleration once all moves finish.
        /// </summary>
        private void ExecuteTeachpointList2D(List<string> points, Axis xAxis, Axis yAxis, double speed, List<AxisSpeedInfo> ASIs = null)
        {
            Dictionary<string, Teachpoint> TPs = ConfigurationController.GetTeachpointNameMap();
            // The lower of the two default accelerations becomes the combined acceleration, a
            // value both axes are configured for. Example: defaults of 500 on x and 300 on y give
            // 300.
            double trueAcceleration = xAxis.DefaultAcceleration;
            if (trueAcceleration > yAxis.DefaultAcceleration)
                trueAcceleration = yAxis.DefaultAcceleration;
            // points must be non-empty, since First throws otherwise; the callers here pass only
            // routes already checked to have entries.
            Teachpoint firstPoint = TPs[points.First()];
            AxisLocation xLocation = firstPoint.GetAxisLocation(xAxis.Name);//null means "Don't move this axis"
            AxisLocation yLocation = firstPoint.GetAxisLocation(yAxis.Name);//null means "Don't move this axis"
            // When the first point does not list an axis, that axis's present position stands in,
            // so the starting vector always has both coordinates.
            double currentX = xLocation?.Location ?? getAxisPosition(xAxis);
            double currentY = yLocation?.Location ?? getAxisPosition(yAxis);
            // priorVector holds the last commanded target, not a measured position, and serves
            // only to find the direction to the next point.
            Equations.Vector2D priorVector = new Equations.Vector2D(currentX, currentY);
            // The first point is reached at the axes' current settings, not at the given speed; in
            // this method ASIs is applied only to this move.
            MoveAxisGroup(new List<AxisLocation>() { xLocation, yLocation }, "", false, ASIs);
            foreach (string member in points.Skip(1))
            {
                /*
                 *  The logic for moving two axes simultaneously is as follows:
                 *  Find the difference between the points
                 *  Calculate the angle of that slope, and take the vectorial composites of the speed in the cardinal directions per axis
                 *  When finished, set the axes' accelerations to their respective compose accelerations and speeds
                 */
                var currentAxes = new List<AxisLocation>();
                firstPoint = TPs[member];
                xLocation = firstPoint.GetAxisLocation(xAxis.Name);
                yLocation = firstPoint.GetAxisLocation(yAxis.Name);
                Equations.Vector2D destinationVector;
                Equations.Vector2D Speed = default(Equations.Vector2D);
                Equations.Vector2D Acceleration = default(Equations.Vector2D);
                // With both axes listed, the direction comes from AbsDifference of the new and
                // previous targets, and both speed and acceleration are split along that angle.
                if (xLocation != null && yLocation != null)
                {
                    destinationVector = new Equations.Vector2D(xLocation.Location, yLocation.Location);
                    double absDiffAngle = Equations.Vector2D.AngleOf(Equations.Vector2D.AbsDifference(destinationVector, priorVector));
                    Speed = Equations.Vector2D.Decompose(speed, absDiffAngle);
                    Acceleration = Equations.Vector2D.Decompose(trueAcceleration, absDiffAngle);
                }
                else if (xLocation != null)
                {
                    destinationVector = new Equations.Vector2D(xLocation.Location, priorVector.Y);
                    Speed = new Equations.Vector2D(speed, 0);
                    Acceleration = new Equations.Vector2D(trueAcceleration, 0);
                }
                else if (yLocation != null)
                {
                    destinationVector = new Equations.Vector2D(priorVector.X, yLocation.Location);
                    Speed = new Equations.Vector2D(0, speed);
                    Acceleration = new Equations.Vector2D(0, trueAcceleration);
                }
                //No locations in this TP
                else
                {
                    destinationVector = priorVector;
                }

                // Both axes must finish the previous stretch before their speed and acceleration
                // are changed, so the new values are set only after that move ends.
                MotionWaitForGivenAxes(new List<string>() { xAxis.Name, yAxis.Name });
                // An axis joins the move only if both its speed and acceleration shares are
                // positive, so an axis whose share is zero on this stretch is left out even when
                // the teachpoint lists it.
                if (Speed.X > 0 && Acceleration.X > 0)
                {
                    currentAxes.Add(xLocation);
                    SetAxisMotion(xAxis, Speed.X, Acceleration.X);
                }
                if (Speed.Y > 0 && Acceleration.Y > 0)
                {
                    currentAxes.Add(yLocation);
                    SetAxisMotion(yAxis, Speed.Y, Acceleration.Y);
                }
                MoveAxisGroup(currentAxes, "", true);
                priorVector = destinationVector;
            }
            // The wait comes before restoring defaults, so the final stretch completes at its
            // split values.
            MotionWaitForGivenAxes(new List<string>() { xAxis.Name, yAxis.Name });
            SetAxisMotion(xAxis, xAxis.DefaultVelocity, xAxis.DefaultAcceleration);
            SetAxisMotion(yAxis, yAxis.DefaultVelocity, yAxis.DefaultAcceleration);
        }

        /// <summary>
        /// Returns a teachpoint's positions on the two named axes as a vector; a null point gives
        /// (0, 0).
        /// </summary>
        private Equations.Vector2D TeachpointToVector2D(Teachpoint point, string xAxisName, string yAxisName)
        {
            double x = point?.GetAxisLocation(xAxisName).Location ?? 0;
            double y = point?.GetAxisLocation(yAxisName).Location ?? 0;
            return new Equations.Vector2D(x, y);
        }
    }
}
