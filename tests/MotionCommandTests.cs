/*
 * Tests motion by calling the simulated instrument's commands by name through ServerFixture.Call.
 * It covers homing, axis and teachpoint moves, WhereAreWe matching, error codes, offsets relative
 * to teachpoints, and paths with their status and notify events. It also covers profiles, speeds,
 * triggers, power-switch faults, rotary position error and the SPI text of motion events. Every
 * test in the class shares the fixture, so positions, teachpoints and triggers carry over. Tests
 * that depend on a position set it first, and tests that change configuration put it back in a
 * finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Daq.Spi.Device;
using Mirovex.Core.Instrument;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.HardwareData;
using Mirovex.Core.NLog;
using Xunit;

namespace Mirovex.Tests
{
    public class MotionCommandTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Template for one X-axis segment at velocity 100 and acceleration 500; {0} takes the
        /// continuous flag and {1} the notify string.
        /// </summary>
        private const string Seg = "<Segments AxisName=\"X\" Velocity=\"100\" Acceleration=\"500\" Continuous=\"{0}\" NotifyString=\"{1}\" />";
        /// <summary>
        /// Sweep stops at Home, passes through Mid without stopping while notifying atMid, and ends
        /// at Plate notifying atPlate.
        /// </summary>
        private static readonly string Sweep = "<PathDefinition Qualifier=\"Sweep\">" + Way("Home", false, "") + Way("Mid", true, "atMid") + Way("Plate", false, "atPlate") + "</PathDefinition>";
        private readonly ServerFixture _server;

        public MotionCommandTests(ServerFixture server)
        {
            _server = server;
            // xUnit builds the class once per test, so Mid is redefined before each one at X = 75,
            // matching from 75 to 75.5.
            _server.Call("SetTeachpointFromXml", "<Teachpoint TName=\"Mid\"><Name>Mid</Name><AxisLocations AxisName=\"X\" Location=\"75\" PositiveTolerance=\"0.5\" NegativeTolerance=\"0\" /></Teachpoint>");
        }

        private static string Way(string point, bool continuous, string notify) =>
            $"<WayPoints TeachpointName=\"{point}\">" + string.Format(Seg, continuous ? "true" : "false", notify) + "</WayPoints>";

        private object Call(string command, params object[] args) => _server.Call(command, args);

        private double Pos(string axis) => (double)Call("GetCommandedPosition", axis);

        private void MoveAll(double x, double y, double z)
        {
            Call("MoveTo", "X", x, "", true);
            Call("MoveTo", "Y", y, "", true);
            Call("MoveTo", "Z", z, "", true);
        }

        private List<string> Names(object xml) => CoreHelper.FromXMLString<List<Teachpoint>>((string)xml).Select(t => t.Name).ToList();

        /// <summary>
        /// Asks which teachpoints the given axes are at, with NaN as the tolerance argument, and
        /// returns their names.
        /// </summary>
        private List<string> Where(params string[] axes) => Names(Call("WhereAreWe", axes.ToList(), double.NaN));

        /// <summary>
        /// Returns the numeric code of the CoreException the action throws, for comparison with an
        /// ErrorCode cast to int; any other exception type fails the test.
        /// </summary>
        private static int Code(Action action) => Assert.Throws<CoreException>(action).Code;

        [Fact]
        public void Homing_ZeroesAxesAndReportsAllHomed()
        {
            // Starting away from zero makes the home sensor read false first, so its true reading
            // after HomeAxis shows that homing moved X to 0.
            MoveAll(10, 20, 5);
            Assert.False((bool)Call("ReadHomeSensor", "X"));
            Assert.True((bool)Call("HomeAxis", "X"));
            Assert.True((bool)Call("HomeAxis", "Y"));
            Assert.Equal(0.0, Pos("X"));
            Assert.True((bool)Call("ReadHomeSensor", "X"));
            Assert.True((bool)Call("AllAxesAreHomed"));
            Assert.True((bool)Call("AllAxesAreProgrammed"));
        }

        [Fact]
        public void Move_AxisAndTeachpoint_WhereAreWe()
        {
            MoveAll(0, 0, 0);
            Assert.Equal(new[] { "Home" }, Where("X", "Y", "Z"));
            Assert.True((bool)Call("MoveToTeachpoint", "Plate", null, true, double.NaN, null));
            // Plate sits at X 150, Y 100, Z 20, and after this move it is the only teachpoint
            // matched on X and Y.
            Assert.Equal(new[] { 150.0, 100.0, 20.0 }, new[] { Pos("X"), Pos("Y"), Pos("Z") });
            Assert.Equal(new[] { "Plate" }, Where("X", "Y"));
            Assert.Equal(100.0, (double)Call("GetPositionInMillimeters", "Y"));

            // The teachpoint's own tolerances decide; the tolerance argument does not widen them.
            Call("MoveTo", "X", 75.4, "", true);
            Assert.Contains("Mid", Where("X"));
            Assert.Contains("Mid", Names(Call("WhereAreWe", new List<string> { "X" }, 5.0)));
            // 76.0 is past 75 + 0.5, so Mid no longer matches, even with a tolerance argument of
            // 5.
            Call("MoveTo", "X", 76.0, "", true);
            Assert.Empty(Where("X"));
            Assert.Empty(Names(Call("WhereAmI", 5.0)));
        }

        [Fact]
        public void Move_Errors()
        {
            Assert.Equal((int)ErrorCode.OUT_OF_RANGE, Code(() => Call("MoveTo", "X", 400.0, "", true)));
            Assert.Equal((int)ErrorCode.OUT_OF_RANGE, Code(() => Call("MoveTo", "Z", -1.0, "", false)));
            Assert.Equal((int)ErrorCode.INCORRECT_PARAMETER, Code(() => Call("MoveTo", "Q", 1.0, "", true)));
            Assert.Equal((int)ErrorCode.Teachpoint_not_found, Code(() => Call("MoveToTeachpoint", "Nowhere", null, true, double.NaN, null)));
            MoveAll(3, 3, 3);
            // From (3, 3, 3), which matches no teachpoint, the move is refused: with the third
            // argument true it throws Not_at_location, and with false it only returns false.
            Assert.Equal((int)ErrorCode.Not_at_location, Code(() => Call("MoveToTeachpoint", "Plate", null, true, double.NaN, null)));
            Assert.False((bool)Call("MoveToTeachpoint", "Plate", null, false, double.NaN, null));
            Assert.Throws<CoreException>(() => Call("WhereAreWe", new List<string>(), double.NaN));
        }

        [Fact]
        public void PositionConversion_RelativeToTeachpoint()
        {
            // X counts its offsets down from the teachpoint (PositiveOffsetDirection false).
            Call("MoveTo", "X", 10.0, "Plate", true);
            // Plate's X is 150, so an offset of 10 gives 150 - 10 = 140.
            Assert.Equal(140.0, Pos("X"));
            Call("MoveRelative", "X", 5.0, true);
            // A relative move adds to the absolute position: 140 + 5 = 145.
            Assert.Equal(145.0, Pos("X"));
            // 145 + 200 = 345 is past X's travel, and the refused move leaves X at 145.
            Assert.Equal((int)ErrorCode.OUT_OF_RANGE, Code(() => Call("MoveRelative", "X", 200.0, true)));
            Assert.Equal(145.0, Pos("X"));
            // Mid defines only an X location, so a Y move relative to it is a configuration error,
            // as is a trigger relative to a missing teachpoint.
            Assert.Equal((int)ErrorCode.CONFIGFILE_ERROR, Code(() => Call("MoveTo", "Y", 1.0, "Mid", true)));
            Assert.Equal((int)ErrorCode.CONFIGFILE_ERROR, Code(() => Call("AddMotionTrigger", "X", 1000.0, "Nowhere")));
        }

        [Fact]
        public void AxisStateAndEncoders()
        {
            Call("MoveTo", "Z", 12.5, "", true);
            Assert.True((bool)Call("EnableAxis", "Z"));
            Assert.True((bool)Call("IsMotorEnabled", "Z"));
            Assert.False((bool)Call("AxisHasEncoder", "Z"));
            // Z has no encoder, and the encoder read still returns the commanded 12.5.
            Assert.Equal(12.5, (double)Call("ReadEncoderPosition", "Z", true));
            Assert.Equal(0, (int)Call("GetEncodersLastStatus", "Z"));
        }

        /// <summary>
        /// Subscribes before start so no event is missed, waits up to 30 s for the first PathStatus
        /// and returns it, then gathers up to two notify strings at 5 s each into notes. The
        /// handlers are removed in finally so they do not fire during later tests on the shared
        /// instrument. The BlockingCollections let events raised on other threads hand their values
        /// to this thread.
        /// </summary>
        private PathStatusEventArgs RunPath(Action start, List<string> notes = null)
        {
            var statuses = new BlockingCollection<PathStatusEventArgs>();
            var notifies = new BlockingCollection<string>();
            EventHandler<PathStatusEventArgs> onStatus = (s, e) => statuses.Add(e);
            EventHandler<PathNotifyEventArgs> onNotify = (s, e) => notifies.Add(e.NotifyString);
            var events = _server.Server.Instrument.EventSystem;
            events.PathStatus += onStatus;
            events.PathNotify += onNotify;
            try
            {
                start();
                Assert.True(statuses.TryTake(out var status, 30000));
                // The cap of two matches Sweep's two notify strings, and a timed-out wait ends the
                // loop early.
                while (notes != null && notes.Count < 2 && notifies.TryTake(out var note, 5000))
                {
                    notes.Add(note);
                }
                return status;
            }
            finally
            {
                events.PathStatus -= onStatus;
                events.PathNotify -= onNotify;
            }
        }

        [Fact]
        public void Paths_RunForwardAndReversed()
        {
            MoveAll(0, 0, 0);
            var notes = new List<string>();
            var status = RunPath(() => Assert.True((bool)Call("MovePathDefinitionFromXml", Sweep, false, false, true, true)), notes);
            Assert.True(status.PathComplete, status.ErrorMessage);
            Assert.Equal("Sweep", status.PathName);
            // Arrival order is not checked, so the strings are sorted first.
            Assert.Equal(new[] { "atMid", "atPlate" }, notes.OrderBy(n => n));
            Assert.Equal(100.0, Pos("Y"));
            // With the first two flags true, the path runs back and Y ends at Home's 0.
            status = RunPath(() => Call("MovePathDefinitionFromXml", Sweep, true, true, true, true));
            Assert.True(status.PathComplete, status.ErrorMessage);
            Assert.Equal(0.0, Pos("Y"));

            // One axis of the path at a time: X runs its continuous profile, Y its two stops.
            foreach (bool reverse in new[] { false, true })
            {
                status = RunPath(() => Call("ExecuteAxisMotionFromPath", Sweep, "X", reverse, true));
                Assert.True(status.PathComplete, status.ErrorMessage);
                status = RunPath(() => Call("ExecuteAxisMotionFromPath", Sweep, "Y", reverse, true));
                Assert.True(status.PathComplete, status.ErrorMessage);
                Assert.Equal(reverse ? 0.0 : 100.0, Pos("Y"));
            }

            // Replace also turns atMid into atNowhere, and the path now names a missing
            // teachpoint. The call throws, yet a failed PathStatus naming it is still raised.
            status = RunPath(() => Assert.Throws<CoreException>(() => Call("MovePathDefinitionFromXml", Sweep.Replace("Mid", "Nowhere"), false, false, true, true)));
            Assert.False(status.PathComplete);
            Assert.Contains("Nowhere", status.ErrorMessage);
        }

        [Fact]
        public void MotionProfilesAndSpeeds()
        {
            var profile = new MotionProfile(1) { Direction = 1 };
            profile.MotionSegments.Add(new MotionProfileSegment(50, 200, 10));
            profile.MotionSegments.Add(new MotionProfileSegment(20, 100, 30));
            Assert.True((bool)Call("WriteMotionProfileToBoardFromXml", "X", profile.ToXMLString()));
            // A profile with no segments is refused.
            Assert.Throws<CoreException>(() => Call("WriteMotionProfileToBoardFromXml", "X", new MotionProfile(1).ToXMLString()));

            Assert.True((bool)Call("MoveToAdvanced", "Y", 30.0, "", true, 40.0, 200.0, 200.0));
            Assert.Equal(30.0, Pos("Y"));
            // The speed read back is 100, not the 40 passed to the advanced move.
            Assert.Equal(100.0, (double)Call("GetAxisSpeed", "Y"));
        }

        [Fact]
        public void MotionTriggers_FireOnMoveAndClear()
        {
            Assert.True((bool)Call("AddMotionTrigger", "X", 2500.0, ""));
            // One trigger is absolute, and the other is relative to Plate.
            Assert.True((bool)Call("AddMotionTrigger", "X", 5000.0, "Plate"));
            Assert.Equal(2, (int)Call("GetTotalMotionTriggers", "X"));
            Assert.Equal(0, (int)Call("GetTotalMotionEventsTriggered", "X"));
            Call("MoveTo", "X", 100.0, "", true);
            // Moving X to 100 fires both triggers and consumes them, leaving none pending and two
            // fired.
            Assert.Equal(0, (int)Call("GetTotalMotionTriggers", "X"));
            Assert.Equal(2, (int)Call("GetTotalMotionEventsTriggered", "X"));

            // Triggers are simulated for one axis at a time; clearing another axis leaves them.
            Call("AddMotionTrigger", "Y", 1000.0, "");
            Assert.Equal(0, (int)Call("GetTotalMotionEventsTriggered", "X"));
            Assert.True((bool)Call("ClearMotionTriggers", "X"));
            Assert.Equal(1, (int)Call("GetTotalMotionTriggers", "Y"));
            Assert.True((bool)Call("ClearMotionTriggers", "Y"));
            Assert.Equal(0, (int)Call("GetTotalMotionTriggers", "Y"));
        }

        [Fact]
        public void AxisError_PowerOffIsReported_PowerOnKeepsTheCause()
        {
            Axis x = _server.Server.Config.GetAxis("X");
            // Puts X behind power switch 3; the finally block restores -1 because later tests
            // share this configuration.
            x.PowerSwitchId = 3;
            try
            {
                Assert.True((bool)Call("EnablePowerSwitch", 3));
                Assert.Equal((int)ErrorCode.OUT_OF_RANGE, Code(() => Call("MoveTo", "X", 400.0, "", true)));
                Assert.True((bool)Call("DisablePowerSwitch", 3));
                // With the switch off, the same out-of-range move fails as Motion_CommandFailed,
                // and the message keeps both the power state and the travel cause.
                var error = Assert.Throws<CoreException>(() => Call("MoveTo", "X", 400.0, "", true));
                Assert.Equal((int)ErrorCode.Motion_CommandFailed, error.Code);
                Assert.Contains("power status = Off", error.Message);
                Assert.Contains("exceeds maximum travel", error.Message);
            }
            finally
            {
                x.PowerSwitchId = -1;
            }
        }

        [Fact]
        public void PositionError_RotaryAxisComparedAcross180()
        {
            // isPositionError is private, so it is called by reflection on the fixture's
            // instrument.
            MethodInfo isPositionError = typeof(InstrumentController).GetMethod("isPositionError", BindingFlags.NonPublic | BindingFlags.Instance);
            var axis = new Axis { Encoder = EncoderType.KU256, MaxPositionError = 1 };
            Func<double, double, bool> error = (expected, actual) => (bool)isPositionError.Invoke(_server.Server.Instrument, new object[] { axis, expected, actual });
            // With MaxPositionError 1: 180 and 180.5 differ by 0.5, 359.9 and 0.1 differ by 0.2
            // across the 0/360 wrap, and only 90 against 95, a difference of 5, is an error.
            Assert.False(error(180.0, 180.5));
            Assert.False(error(359.9, 0.1));
            Assert.True(error(90.0, 95.0));
        }

        [Fact]
        public void MotionEvents_DescendingWritesStartToStop()
        {
            var transport = new SpiTransport();
            var config = new ConfigController(new CoreLogger(), Path.Combine(_server.Folder, "Config"), false);
            config.InitializeConfigurations(false);
            var instrument = new InstrumentController(new CoreLogger(), config, new SPI(new CoreLogger(), transport));
            Axis x = config.GetAxis("X");
            // X is unstubbed here so that its commands appear in transport.Sent.
            x.Stubbed = false;
            double step = 100 / x.MicrostepsPerMM;   // 100 microsteps
            // From 1000 microsteps down to 0 in steps of 100 gives eleven events, sent in that
            // order as EA3E8, EA384 … EA0, each prefixed with the axis's CAN bus index and ID.
            Assert.True(instrument.SetMotionEvents("X", 10 * step, 0, step));
            Assert.Equal(Enumerable.Range(0, 11).Select(i => $"0: can {x.CanBusIndex} {x.ID} EA{1000 - 100 * i:X}"),
                transport.Sent.Where(s => s.Contains(" EA")));
            transport.Sent.Clear();
            Assert.True(instrument.SetMotionEvents("X", 5 * step, 5 * step, step));
            // Start equal to stop gives a single event at 500 microsteps, 0x1F4.
            Assert.Equal(new[] { $"0: can {x.CanBusIndex} {x.ID} EA1F4" }, transport.Sent.Where(s => s.Contains(" EA")));
        }

        [Fact]
        public void AxisTest_FailedSegmentIsNotComplete()
        {
            // Far at X = 400 is beyond X's travel, and it is removed in finally so later
            // WhereAreWe checks do not see it.
            Call("SetTeachpointFromXml", "<Teachpoint TName=\"Far\"><Name>Far</Name><AxisLocations AxisName=\"X\" Location=\"400\" PositiveTolerance=\"0.5\" NegativeTolerance=\"0\" /></Teachpoint>");
            try
            {
                string toFar = "<PathDefinition Qualifier=\"ToFar\">" + Way("Home", false, "") + Way("Far", false, "") + "</PathDefinition>";
                // The command itself returns true; the failure comes only in the PathStatus, which
                // is reported under the name Axis Test.
                var status = RunPath(() => Assert.True((bool)Call("ExecuteAxisMotionFromPath", toFar, "X", false, true)));
                Assert.Equal("Axis Test", status.PathName);
                Assert.False(status.PathComplete);
                Assert.Contains("exceeds maximum travel", status.ErrorMessage);
            }
            finally
            {
                Call("RemoveTeachpoint", "Far");
            }
        }
    }
}
