/*
 * Holds a motion path between two teachpoints as an ordered list of waypoints, each with per-axis
 * segments, and checks it into per-axis motion profiles. Verify walks the waypoints in order. Each
 * waypoint first checks itself against hardware limits. Waypoints with continuous segments then
 * have their travel times matched. Last, segments are chained into profiles, using a shared map of
 * each axis's latest segment and a set of axes whose continuous runs are still open. A successful
 * run stores a deep copy, and later calls skip the work while the path still equals that copy.
 */
using Mirovex.Core.Interface.Equations;
using Mirovex.Core.Interface.HardwareData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Mirovex.Core.Interface.Data
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(ExpandableObjectConverter)), XmlRoot("PathDefinition")]
	public class PathDefinition
	{
		/// <summary>
		/// Highest level passed to error since the last Verify: 0 for none, 1 for path and profile
		/// errors, 2 when a waypoint fails its own check.
		/// </summary>
		private int _errLvl = 0;
		private List<string> _errLog = new List<string>();
		/// <summary>
		/// Deep copy taken after the last successful Verify; IsVerified compares against it, so any
		/// later edit to names, waypoints or profiles makes the path unverified again.
		/// </summary>
		private PathDefinition _verifiedClone;
		/// <summary>
		/// Allowed difference between segment travel times at a waypoint with continuous segments,
		/// in the units MotionEquations returns.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public readonly double tolerance = 0.01;

		[DataMember]
		[XmlAttribute("StartTeachpoint")] public string FromTeachpointName { get; set; }

		[DataMember]
		[XmlAttribute("EndTeachpoint")] public string ToTeachpointName { get; set; }

		[DataMember]
		[XmlAttribute("Qualifier")] public string Qualifier { get; set; }

		[DataMember]
		[XmlElement("WayPoints")] public List<WayPoint> Waypoints { get; set; }

		[XmlIgnore, Browsable(false)]
		public List<AxisMotionProfile> Profiles { get; private set; }

		[XmlIgnore, Browsable(false)]
		public int ErrorLevel => _errLvl;

		[XmlIgnore, Browsable(false)]
		public List<string> ErrorLog => _errLog;

		public PathDefinition()
		{
			FromTeachpointName = string.Empty;
			ToTeachpointName = string.Empty;
			Qualifier = string.Empty;

			Waypoints = new List<WayPoint>();
			Profiles = new List<AxisMotionProfile>();
		}

		public PathDefinition(string startTP, string endTP, string qual)
		{
			FromTeachpointName = startTP;
			ToTeachpointName = endTP;
			Qualifier = qual;

			Waypoints = new List<WayPoint>();
			Profiles = new List<AxisMotionProfile>();
		}

		/// <summary>
		/// Seeds the path with one waypoint built from each teachpoint, start first.
		/// </summary>
		public PathDefinition(Teachpoint startTP, Teachpoint endTP, string qual)
		{
			FromTeachpointName = startTP.Name;
			ToTeachpointName = endTP.Name;
			Qualifier = qual;

			Waypoints = new List<WayPoint> { new WayPoint(startTP), new WayPoint(endTP) };
			Profiles = new List<AxisMotionProfile>();
		}

		/// <summary>
		/// Deep copy: waypoints and profiles are copied element by element, and a null profile list
		/// becomes empty; a null source leaves every property null.
		/// </summary>
		public PathDefinition(PathDefinition pd)
		{
			if (pd != null)
			{
				FromTeachpointName = pd.FromTeachpointName;
				ToTeachpointName = pd.ToTeachpointName;
				Qualifier = pd.Qualifier;
				Waypoints = pd.Waypoints.Select((x) => new WayPoint(x)).ToList();
				if (pd.Profiles == null)
				{
					Profiles = new List<AxisMotionProfile>();
				}
				else
				{
					Profiles = pd.Profiles.Select((x) => new AxisMotionProfile(x)).ToList();
				}
			}
		}

		/// <summary>
		/// Runs the three checks per waypoint in index order and stops at the first failure.
		/// axisMap holds, per axis name, the waypoint and segment index of that axis's latest
		/// segment. It is written only in buildMotionList, so the travel-time check for a waypoint
		/// still sees the previous location. An axis left in axesToAdd after the last waypoint
		/// started a continuous run that no non-continuous segment ended.
		/// </summary>
		private bool verifyAllWaypoints(TeachpointParameters tpp, AxisParameters ap)
		{
			// pass through the waypoints to calculate travel times
			var axisMap = new Dictionary<string, int[]>();
			var axesToAdd = new HashSet<string>();
			for (int i = 0; i < Waypoints.Count; i++)
			{
				var wp = Waypoints[i];
				// verify all the waypoints first. this is important to ensure that hardware limits are taken into account
				// before doing any travel time calculations
				if (!wp.Verify(tpp, ap, false))
				{
					return error(wp.GetFormattedErrorString(), 2);
				}

				if (!verifyWaypointTravelTimes(i, axisMap, axesToAdd))
				{
					return false;
				}

				if (!buildMotionList(i, axisMap, axesToAdd))
				{
					return false;
				}
			}

			if (axesToAdd.Any())
			{
				error("One or more incomplete profiles: {0}", 1, string.Join(", ", axesToAdd));
				return false;
			}

			return true;
		}

		/// <summary>
		/// For axes in an open run, adds segments to the profiles; every segment is then recorded
		/// as its axis's latest location and marked verified. Example: X is non-continuous at
		/// waypoint 0, continuous at 1 and non-continuous at 2. Waypoint 1 adds the segments of 0
		/// and 1. Waypoint 2 adds its own segment and drops X from the set, because a continuous
		/// reference followed by a non-continuous segment closes the run.
		/// </summary>
		private bool buildMotionList(int index, Dictionary<string, int[]> nameIndex, HashSet<string> axesToAdd)
		{
			var wp = Waypoints[index];
			for (int si = 0; si < wp.Segments.Count; si++)
			{
				var s = wp.Segments[si];

				if (axesToAdd.Contains(s.AxisName))
				{
					nameIndex.TryGetValue(s.AxisName, out var lastWaypoint);
					var refSeg = getReferenceSegment(lastWaypoint, index, s.Continuous);
					if (refSeg == null)
					{
						error("Error in WayPoint {0}: Segment for axis {1} has unknown or invalid start location.", 1, wp.TeachpointName, s.AxisName);
						return false;
					}

					if (!addNextSegmentToProfile(refSeg, s))
					{
						error("Error in WayPoint {0}: Failed to add segment for axis {1} to profile.", 1, wp.TeachpointName, s.AxisName);
						return false;
					}

					// now remove axis from our axesToAdd
					if (refSeg.Continuous && !s.Continuous)
					{
						axesToAdd.Remove(s.AxisName);
					}
				}

				s.SetVerifiedState();
				nameIndex[s.AxisName] = new[] { index, si };
			}
			return true;
		}

		/// <summary>
		/// Returns null when the axis has no earlier segment. When either side of the move is
		/// continuous, the reference must be at the immediately preceding waypoint: a continuous
		/// segment at index 1 whose axis next appears at index 3 yields null.
		/// </summary>
		private Segment getReferenceSegment(int[] refLoc, int currentIndex, bool nextIsContinue)
		{
			Segment refSeg = null;
			if (refLoc == null) return refSeg;

			refSeg = Waypoints[refLoc[0]].Segments[refLoc[1]];
			if ((refSeg.Continuous || nextIsContinue) && refLoc[0] != (currentIndex - 1))
			{
				refSeg = null;
			}

			return refSeg;
		}

		/// <summary>
		/// Waypoints with no continuous segment pass untouched. Otherwise continuous segments are
		/// checked first, since descending order puts true first, so tMax is set before any
		/// non-continuous segment is compared. Every axis with continuous motion at either end of
		/// its move joins axesToAdd.
		/// </summary>
		private bool verifyWaypointTravelTimes(int index, Dictionary<string, int[]> nameIndex, HashSet<string> axesToAdd)
		{
			double tMax = -1.0;
			var wp = Waypoints[index];
			if (!wp.Segments.Any(s => s.Continuous)) return true;

			// A continuous segment needs a waypoint before and after it, so the first and last
			// indices are rejected.
			if (index == 0 || index == Waypoints.Count - 1)
			{
				error("Error in WayPoint {0}: First and last Waypoints cannot contain continuous segments. ", 1, wp.TeachpointName);
				return false;
			}

			foreach (Segment s in wp.Segments.OrderByDescending((x) => x.Continuous))
			{
				nameIndex.TryGetValue(s.AxisName, out var lwp);
				var refSeg = getReferenceSegment(lwp, index, s.Continuous);
				if (refSeg == null)
				{
					error("Error calculating travel times for WayPoint {0}: Segment for axis {1} has unknown or invalid start location.", 1, wp.TeachpointName, s.AxisName);
					return false;
				}

				if (!checkSegmentTravelTime(refSeg, s, ref tMax))
				{
					error("Error calculating travel times for WayPoint {0}: Segment for axis {1} has an invalid travel time.", 1, wp.TeachpointName, s.AxisName);
					return false;
				}

				if (s.Continuous || refSeg.Continuous)
				{
					axesToAdd.Add(s.AxisName);
				}
			}

			return true;
		}

		/// <summary>
		/// The first continuous segment sets tMax. After that, continuous segments must land within
		/// tolerance of it, and other segments must not exceed it by more than tolerance. With tMax
		/// 2.0, a continuous 2.005 passes and 1.98 fails; a non-continuous 1.0 passes and 2.02
		/// fails.
		/// </summary>
		private bool checkSegmentTravelTime(Segment from, Segment to, ref double tMax)
		{
			bool ret = true;
			var t = calculateTravelTime(from, to);
			if (tMax < 0.0 && to.Continuous)
			{
				tMax = t;
			}
			else
			{
				if (t > (tMax + tolerance) || (to.Continuous && t < (tMax - tolerance)))
				{
					ret = false;
				}
			}

			return ret;
		}

		/// <summary>
		/// A distance that rounds to zero at three decimals yields 0. A move ending a continuous
		/// run uses EndMoveTime with the incoming speed. Other moves start from the previous speed
		/// if that segment was continuous, else from 0, and the last MoveTime flag is set only when
		/// neither end is continuous.
		/// </summary>
		private double calculateTravelTime(Segment from, Segment to)
		{
			double tMove = 0.0;
			double calcSpeed;
			double d = Math.Abs(to.location - from.location);
			if (Math.Round(d, 3) == 0.0) return tMove;

			if (from.Continuous && !to.Continuous)
			{
				tMove = MotionEquations.EndMoveTime(to.Speed, from.Speed, to.Acceleration, d, out calcSpeed);
			}
			else
			{
				double tspeed = from.Continuous ? from.Speed : 0.0;
				tMove = MotionEquations.MoveTime(to.Speed, tspeed, to.Acceleration, d, out calcSpeed, !from.Continuous && !to.Continuous);
			}

			// A positive computed speed that differs from the requested one is written back, so
			// this call changes to.Speed, also when reached from GetTravelTime.
			if (calcSpeed > 0 && calcSpeed != to.Speed)
			{
				to.Speed = calcSpeed;
			}

			return tMove;
		}

		/// <summary>
		/// Entering a run (non-continuous to continuous) adds the starting segment first, so the
		/// profile includes where the run began; any move with a continuous end then adds the
		/// target. Moves with neither end continuous add nothing.
		/// </summary>
		private bool addNextSegmentToProfile(Segment from, Segment to)
		{
			if (!from.Continuous && to.Continuous)
			{
				addMoveToProfile(from);
			}

			if (to.Continuous || from.Continuous)
			{
				return addMoveToProfile(to);
			}

			return true;
		}

		/// <summary>
		/// Profiles keep one entry per axis name, created on the first move for that axis.
		/// </summary>
		private bool addMoveToProfile(Segment s)
		{
			int prevIndex = Profiles.FindIndex(x => x.AxisName == s.AxisName);
			if (prevIndex < 0)
			{
				Profiles.Add(new AxisMotionProfile(s.AxisName));
				prevIndex = Profiles.Count - 1;
			}

			return Profiles[prevIndex].AddMove(s);
		}

		/// <summary>
		/// Clears the error state on every call, even when the path is already verified. Otherwise
		/// Profiles is rebuilt from scratch. On success the end names come from the first and last
		/// waypoints (null when there are none), and the deep copy is refreshed. On failure the
		/// partly built Profiles stay and the earlier copy is kept.
		/// </summary>
		public bool Verify(TeachpointParameters tpp, AxisParameters ap)
		{
			// set the error level to none
			_errLvl = 0;
			if (_errLog == null) { _errLog = new List<string>(); }
			_errLog.Clear();

			bool verified = IsVerified();
			if (!verified)
			{
				Profiles = new List<AxisMotionProfile>(this.Waypoints.Count);
				if (verifyAllWaypoints(tpp, ap))
				{
					FromTeachpointName = Waypoints.FirstOrDefault()?.TeachpointName;
					ToTeachpointName = Waypoints.LastOrDefault()?.TeachpointName;
					_verifiedClone = new PathDefinition(this);
					verified = true;
				}
			}

			return verified;
		}

		public PathDefinition GetLastVerifiedState() => _verifiedClone;

		public bool IsVerified()
		{
			return _verifiedClone?.Equals(this) ?? false;
		}

		public string GetFormattedErrorString()
		{
			string exceptionMessage = string.Empty;
			if (_errLog == null) { _errLog = new List<string>(); }

			CoreHelper.CombineErrorList(_errLog, out exceptionMessage);
			return exceptionMessage;
		}

		/// <summary>
		/// Records the formatted message, keeps the highest level seen, and returns false so
		/// callers can return its result directly.
		/// </summary>
		private bool error(string msg, int lvl, params object[] args)
		{
			if (lvl > _errLvl) _errLvl = lvl;
			if (_errLog == null) { _errLog = new List<string>(); }
			_errLog.Add(string.Format(msg, args));
			return false;
		}

		public WayPoint GetWaypoint(string waypointName)
		{
			return Waypoints?.FirstOrDefault(wp => wp.TeachpointName == waypointName);
		}

		public int GetWaypointIndex(string waypointName)
		{
			// Unnamed waypoints never match, so an empty name gives -1 rather than the first
			// unnamed entry.
			return Waypoints?.FindIndex(w => !string.IsNullOrEmpty(w.TeachpointName) && w.TeachpointName == waypointName) ?? -1;
		}

		/// <summary>
		/// Repeats the backward search of FindLastSegmentIndex to find the waypoint owning that
		/// segment; null when the axis has no earlier segment.
		/// </summary>
		public Segment FindLastSegment(int startWayIndex, string axisName)
		{
			Segment ret = null;
			int index = FindLastSegmentIndex(startWayIndex, axisName);
			if (index >= 0)
			{
				ret = Waypoints[Waypoints.FindLastIndex(startWayIndex - 1, (wp) => wp.Segments.FindIndex((s) => s.AxisName == axisName) >= 0)].Segments[index];
			}
			return ret;
		}

		/// <summary>
		/// Searches backwards from startWayIndex - 1. The predicate stores each waypoint's
		/// FindIndex result, and the search stops at the first hit, so lastSegIndex ends as that
		/// segment's index, or -1 when nothing matched.
		/// </summary>
		public int FindLastSegmentIndex(int startWayIndex, string axisName)
		{
			int lastSegIndex = -1;
			int lwpIndx = -1;
			if (Waypoints?.ElementAtOrDefault(startWayIndex) == null)
			{
				throw new Exception("invalid start waypoint index");
			}

			lwpIndx = Waypoints.FindLastIndex(startWayIndex - 1, (wp) => (lastSegIndex = wp.Segments.FindIndex((s) => s.AxisName == axisName)) >= 0);
			return lastSegIndex;
		}

		public Segment GetLastSegment(int startWayIndex, string axisName)
		{
			Segment ret = null;
			int lastSegIndx = -1;
			int lwpIndx = -1;
			// Index 0 is rejected because there is no earlier waypoint to search.
			if (startWayIndex < 1 || Waypoints?.ElementAtOrDefault(startWayIndex) == null)
			{
				throw new Exception("Invalid start waypoint index");
			}

			lwpIndx = Waypoints.FindLastIndex(startWayIndex - 1, (wp) => (lastSegIndx = wp.Segments.FindIndex((s) => s.AxisName == axisName)) >= 0);

			if (lwpIndx >= 0)
			{
				ret = Waypoints[lwpIndx].Segments[lastSegIndx];
			}

			return ret;
		}

		public double GetTravelTime(string waypointName, string axisName)
		{
			var wpI = Waypoints?.FindIndex(w => w.TeachpointName == waypointName) ?? -1;
			return GetTravelTime(wpI, axisName);
		}

		/// <summary>
		/// Returns -1 for index 0 or below, and when the waypoint or any earlier one lacks a
		/// segment for the axis. It also returns -1 when a continuous end is not at the adjacent
		/// waypoint, the rule getReferenceSegment applies.
		/// </summary>
		public double GetTravelTime(int wayIndex, string axisName)
		{
			double travelTime = -1.0;
			if (wayIndex > 0)
			{
				var axisIndex = Waypoints[wayIndex].GetSegmentIndex(axisName);
				if (axisIndex >= 0)
				{
					int previousWayIndex = -1;
					int previousIndex = -1;

					var last = Waypoints[wayIndex].Segments[axisIndex];
					previousWayIndex = Waypoints.FindLastIndex(wayIndex - 1, wp => (previousIndex = wp.Segments.FindIndex(s => s.AxisName == axisName)) >= 0);
					if (previousWayIndex >= 0)
					{
						var previous = Waypoints[previousWayIndex].Segments[previousIndex];
						if ((last.Continuous || previous.Continuous) && previousWayIndex != (wayIndex - 1))
						{
							return travelTime;
						}
						else
						{
							travelTime = calculateTravelTime(previous, last);
						}
					}
				}
			}

			return travelTime;
		}

		/// <summary>
		/// Finds whichever name occurs first, then searches for the other from that index on, so
		/// index1 may exceed index2. For waypoints A, B, C with teachpoint1 C and teachpoint2 A,
		/// index2 is 0 and index1 is 2. Equal names give the same index twice.
		/// </summary>
		public bool GetPathSlice(string teachpoint1, string teachpoint2, out int index1, out int index2)
		{
			bool retVal = false;
			index1 = index2 = -1;
			if (Waypoints == null || !Waypoints.Any()) return false;

			int si = Waypoints.FindIndex((x) => x.TeachpointName == teachpoint1 || x.TeachpointName == teachpoint2);
			if (si >= 0)
			{
				if (Waypoints[si].TeachpointName == teachpoint1)
				{
					index1 = si;
					index2 = Waypoints.FindIndex(si, (x) => x.TeachpointName == teachpoint2);
				}
				else
				{
					index2 = si;
					index1 = Waypoints.FindIndex(si, (x) => x.TeachpointName == teachpoint1);
				}

				retVal = index1 >= 0 && index2 >= 0;
			}

			return retVal;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PathDefinition);
		}

		/// <summary>
		/// Compares names, qualifier, and waypoints and profiles in order; two null lists count as
		/// equal. IsVerified uses this to detect edits since the last Verify.
		/// </summary>
		public bool Equals(PathDefinition p)
		{
			if (p == null) return false;

			if (ReferenceEquals(this, p)) return true;

			if (GetType() != p.GetType()) return false;

			return this.ToTeachpointName == p.ToTeachpointName
				&& this.FromTeachpointName == p.FromTeachpointName
				&& this.Qualifier == p.Qualifier
				&& ((this.Waypoints != null && p.Waypoints != null) ? this.Waypoints.SequenceEqual(p.Waypoints) : this.Waypoints == p.Waypoints)
				&& ((this.Profiles != null && p.Profiles != null) ? this.Profiles.SequenceEqual(p.Profiles) : this.Profiles == p.Profiles);
		}

		/// <summary>
		/// Starts at 29 and folds in each non-null name, waypoint and profile with multiplier 33;
		/// null parts are skipped.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = 29;
			var mult = 33;
			hash = ToTeachpointName == null ? hash : hash * mult + ToTeachpointName.GetHashCode();
			hash = FromTeachpointName == null ? hash : hash * mult + FromTeachpointName.GetHashCode();
			hash = Qualifier == null ? hash : hash * mult + Qualifier.GetHashCode();

			if (Waypoints != null) foreach (var wp in Waypoints.Where((wp) => wp != null)) { hash = hash * mult + wp.GetHashCode(); }
			if (Profiles != null) foreach (var mp in Profiles.Where((mp) => mp != null)) { hash = hash * mult + mp.GetHashCode(); }

			return hash;
		}

		public override string ToString()
		{
			return Qualifier;
		}
	}
}
