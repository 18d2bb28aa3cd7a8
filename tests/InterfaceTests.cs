/*
 * Checks the interface library on its own, with no server or hardware. The tests cover saving
 * configuration objects to a zip in a folder and reading them back, packing and unpacking command,
 * result and event messages, CoreHelper byte-array conversion, 1D and 2D lookup tables, motion and
 * polynomial equations, curve fitting, median filters, encoder conversion and system board event
 * parsing. Each test builds its inputs in memory and compares them with values worked out by hand,
 * several of which are noted beside the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirovex.Core.Interface;
using Mirovex.Core.Interface.Algorithms;
using Mirovex.Core.Interface.Data;
using Mirovex.Core.Interface.Equations;
using Mirovex.Core.Interface.HardwareData;
using Xunit;

namespace Mirovex.Tests
{
    public class InterfaceTests
    {
        [Fact]
        public void DataBase_SavesConfigurationToZipAndReadsItBackEqual()
        {
            // A GUID-named folder under the temp path keeps this test's zip apart from other runs.
            // It is deleted at the end.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var tps = new TeachpointParameters { Points = new List<Teachpoint>() };
            var tp = new Teachpoint { Name = "Home" };
            tp.SetAxisLocation("X", 12.5);
            tps.SetTeachpoint(tp);
            var axes = new AxisParameters { AutoLoad = true };
            axes.Axes.Add(new Axis { Name = "X", ID = 3 });

            // CreateFileName maps the object's ToString to a relative .cfg path under Hardware.
            string tpName = DataBase.CreateFileName(tps.ToString());
            Assert.Equal("Hardware" + Path.DirectorySeparatorChar + "TeachpointParameters.cfg", tpName);
            DataBase.CreateNewZipWithGivenFilenamesObjects(new Dictionary<string, object> { { tpName, tps } }, dir);
            DataBase.UpdateZipWithGivenObjects(new List<object> { axes }, dir);   // keeps the teachpoints

            // Reads back through both entry points: the static DeserializeFromZip with a type, and
            // the instance method DeserializeMeFromZip.
            var tpsBack = (TeachpointParameters)DataBase.DeserializeFromZip(typeof(TeachpointParameters), dir, tpName);
            var axesBack = (AxisParameters)new AxisParameters().DeserializeMeFromZip(dir, DataBase.CreateFileName(axes.ToString()));
            // Objects are compared through their serialized text rather than by reference.
            Assert.Equal(DataBase.Serialize(tps), DataBase.Serialize(tpsBack));
            Assert.Equal(12.5, tpsBack.GetTeachpoint("Home").GetAxisLocation("X").Location);
            Assert.Equal(DataBase.Serialize(axes), DataBase.Serialize(axesBack));
            Assert.True(axesBack.AutoLoad);
            Assert.Equal("X", axesBack.Axes.Single().Name);
            // Naming a zip that does not exist gives null rather than an exception.
            Assert.Null(DataBase.DeserializeFromZip(typeof(AxisParameters), dir, tpName, "missing.zip"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WireFormat_CmdObjectCmdResultEventObject_RoundTrip()
        {
            var locations = new List<AxisLocation> { new AxisLocation("Z", -4.25) };
            // The parameters mix a string, a double, an int, a double array and a list. After the
            // round trip, each comes back at its position with its type, and the ID is carried
            // over.
            var cmd = new CmdObject("MoveTo", "Home", 12.5, 7, new double[] { 1, 2 }, locations);
            var cmdBack = new CmdObject();
            Assert.True(cmdBack.UnpackageData(cmd.PackageData()));
            Assert.Equal("MoveTo", cmdBack.Command);
            Assert.Equal(cmd.ID, cmdBack.ID);
            Assert.Equal("Home", cmdBack.CommandParams[0]);
            Assert.Equal(12.5, cmdBack.CommandParams[1]);
            Assert.Equal(7, cmdBack.CommandParams[2]);
            Assert.Equal(new double[] { 1, 2 }, cmdBack.CommandParams[3]);
            var locBack = Assert.IsType<List<AxisLocation>>(cmdBack.CommandParams[4]);
            Assert.Equal(-4.25, locBack[0].Location);

            var res = new CmdResult("MoveTo", 42) { CommandResponse = true };
            var resBack = new CmdResult();
            Assert.True(resBack.UnpackageData(res.PackageData()));
            Assert.Equal(42, resBack.ID);
            Assert.Equal("MoveTo", resBack.Command);
            Assert.Equal(true, resBack.CommandResponse);

            // The long 3L comes back as a long, because the parameter array is compared element by
            // element.
            var evt = new EventObject("OnDataReadyXML", "<xml/>", 3L);
            var evtBack = new EventObject();
            Assert.True(evtBack.UnpackageData(evt.PackageData()));
            Assert.Equal("OnDataReadyXML", evtBack.Event);
            Assert.Equal(evt.ID, evtBack.ID);
            Assert.Equal(new object[] { "<xml/>", 3L }, evtBack.EventParams);

            var headerOnly = new MessageBuffer();
            // A buffer with only 12 bytes reserved makes UnpackageData return false.
            headerOnly.ReserveSpace(12);
            Assert.False(new CmdObject().UnpackageData(headerOnly));
        }

        [Fact]
        public void CoreHelper_MessagePackRoundTrip()
        {
            var speeds = new List<AxisSpeedInfo> { new AxisSpeedInfo { axisName = "Y", speed = 10, accel = 50, decel = 40 } };
            // Converts the list to bytes and back, reading from offset 0. A null input gives null
            // rather than an empty array.
            var back = CoreHelper.ByteArrayToObject<List<AxisSpeedInfo>>(CoreHelper.ObjectToByteArray<List<AxisSpeedInfo>>(speeds), 0);
            Assert.Equal("Y", back[0].axisName);
            Assert.Equal(new[] { 10.0, 50, 40 }, new[] { back[0].speed, back[0].accel, back[0].decel });
            Assert.Null(CoreHelper.ObjectToByteArray<List<AxisSpeedInfo>>(null));
        }

        [Fact]
        public void LUT1D_InterpolatesClipsStepsAndRejects()
        {
            var lut = new LUT1D { Name = "gain" };
            // Two points, (0, 0) and (10, 100). Init runs before any lookup and again after the
            // points change.
            lut.Lut.Add(new LUTItem1D(0, 0));
            lut.Lut.Add(new LUTItem1D(10, 100));
            lut.Init();
            // x = 5 lies halfway between the points, so it gives 50.
            Assert.Equal(50, lut.FindY(5), 6);
            Assert.Equal(100, lut.FindY(20), 6);   // ClipInterpolate is the default
            lut.Use = LUTUse.Discrete;
            // In Discrete use, 5 gives the lower point's y, 0, rather than 50.
            Assert.Equal(0, lut.FindY(5), 6);
            lut.Use = LUTUse.Interpolate;
            // Plain Interpolate throws for an x outside the table instead of clipping.
            Assert.Throws<CoreException>(() => lut.FindY(-1));
            lut.Use = LUTUse.ClipInterpolate;
            // The table is now 0, 10, 10, 20. Lookup 15 falls in the last segment, halfway between
            // 100 and 300, giving 200.
            lut.Lut.Add(new LUTItem1D(10, 100));   // a repeated x still reaches the segments after it
            lut.Lut.Add(new LUTItem1D(20, 300));
            lut.Init();
            Assert.Equal(200, lut.FindY(15), 6);
        }

        [Fact]
        public void LUT2D_BilinearLookupAndSurfaceModel()
        {
            var lut = new LUT2D { Name = "z", Xname = "x", Yname = "y", Zname = "z" };
            // The four corners of a 10 by 10 grid hold z = x + 2y.
            foreach (var x in new[] { 0.0, 10 })
                foreach (var y in new[] { 0.0, 10 })
                    lut.Lut.Add(new LUTItem2D(x, y, x + 2 * y));
            lut.Init();
            // (5, 5) gives 5 + 10 = 15. (20, 20) is clipped to the (10, 10) corner, giving 30.
            // (10, 5) gives 20, and (5, 10) gives 25.
            Assert.Equal(15, lut.FindY(5, 5), 6);
            Assert.Equal(30, lut.FindY(20, 20), 6);   // clipped to the corner
            Assert.Equal(20, lut.FindY(10, 5), 6);
            Assert.Equal(25, lut.FindY(5, 10), 6);   // on a y grid line, still interpolated along x
            lut.ComputeModel(1, 6);
            lut.Use = LUTUse.Model;
            Assert.True(lut.SurfaceModel.HasLowerOrderCoefficients());
            // The plane z = x + 2y is fitted exactly, so the model gives 3 + 20 = 23.
            Assert.Equal(23, lut.FindY(3, 10), 6);
        }

        [Fact]
        public void MotionEquations_TrapezoidAndTriangleMoves()
        {
            Assert.Equal(10, MotionEquations.RampLength(10, 0, 5));
            // The arguments are speed 10, accel 5, decel 5 and distance 30. Each ramp takes 2 s
            // and covers 10 units, which leaves 10 units cruising at speed 10 for 1 s.
            Assert.Equal(5, MotionEquations.MoveTime(10, 5, 5, 30), 9);              // 2 s up, 1 s cruise, 2 s down
            // With only 10 units, the speed is never reached. Each half covers 5 units at accel 5
            // in sqrt(2) s, so the move takes 2 * sqrt(2) s.
            Assert.Equal(2 * Math.Sqrt(2), MotionEquations.MoveTime(10, 5, 5, 10), 9); // speed never reached
            // A start speed of 0, with -1 per second applied for 1 s, ends at -1.
            Assert.Equal(-1, MotionEquations.VFinal(0, -1, 1));
            Assert.Equal(2, MotionEquations.Accel(0, 2, 4));
            // 10 units at accel 1 reach sqrt(20); the stop then takes the other 50 units.
            Assert.Equal(6 * Math.Sqrt(20), MotionEquations.EndMoveTime(10, 0, 1, 60), 9);
        }

        [Fact]
        public void Polynomial_SolvesLinearAndCubic_EquationsKeepNonNegativeRoots()
        {
            Assert.Equal(3, Polynomial.Solve(7, 1, 2), 9);          // 1 + 2x = 7
            Assert.Equal(1, Polynomial.Solve(8, 1, 3, 3, 1), 9);    // (x + 1)^3 = 8
            // Neither coefficient set is expected to give a root that is kept.
            Assert.Empty(Equations.Quadratic(new double[] { 0, 2, 4 }));
            Assert.Empty(Equations.Quadratic(new double[] { 0, 0, 5 }));
        }

        [Fact]
        public void SecondOrderCurve_FindsVertexOfParabola()
        {
            double[] x = Enumerable.Range(0, 7).Select(i => (double)i).ToArray();
            var curve = new SecondOrderCurve();
            // Samples of (x - 3)^2 + 1 at x = 0..6 put the fitted vertex at (3, 1).
            Assert.True(curve.FitCurveMin(x, x.Select(v => (v - 3) * (v - 3) + 1).ToArray(), 6));
            Assert.Equal(3, curve.FitXValue, 6);
            Assert.Equal(1, curve.FitYValue, 6);
            // The downward parabola 10 - (x - 2.5)^2 gives its maximum at (2.5, 10).
            Assert.True(curve.FitCurveMax(x, x.Select(v => 10 - (v - 2.5) * (v - 2.5)).ToArray(), 6, 0));
            Assert.Equal(2.5, curve.FitXValue, 6);
            Assert.Equal(10, curve.FitYValue, 6);
            // A downward parabola has no minimum, so FitCurveMin returns false.
            Assert.False(curve.FitCurveMin(x, x.Select(v => 10 - v * v).ToArray(), 6));  // no minimum
        }

        [Fact]
        public void MedianFilter_MedianOfLastWindowOnceFull()
        {
            var filter = new MedianFilter(4);   // even sizes grow to the next odd size
            Assert.Equal(5, filter.Size);
            // These five values fill the window. Each later value replaces the slot of the oldest,
            // as the trailing comments show.
            foreach (var v in new double[] { 5, 1, 9, 3, 7 })
                filter.GetMedian(v);
            // The window 100 1 9 3 7 sorts to 1 3 7 9 100, so the median is 7. Later, -5 0 3 7 100
            // gives 3.
            Assert.Equal(7, filter.GetMedian(100));   // 100 1 9 3 7
            Assert.Equal(7, filter.GetMedian(0));     // 100 0 9 3 7
            Assert.Equal(3, filter.GetMedian(-5));    // 100 0 -5 3 7
        }

        [Fact]
        public void Median_OfUnsortedValuesAndWhileTheFilterFills()
        {
            for (int run = 0; run < 50; run++)   // the pivot is random
            {
                Assert.Equal(5, new Median(new List<double> { 5, 1, 9, 3, 7 }).FindMedian());
                // With an even count, the upper of the two middle values is returned: 3 out of 2
                // and 3.
                Assert.Equal(3, new Median(new List<double> { 4, 3, 2, 1 }).FindMedian());
            }
            var filter = new MedianFilter(5);
            // While the window is still filling, the median is taken over the values so far. For
            // "1 5" that is again the upper middle value, 5.
            Assert.Equal(5, filter.GetMedian(5));
            Assert.Equal(1, filter.GetMedian(1));   // 1 5
            Assert.Equal(5, filter.GetMedian(9));   // 1 5 9
        }

        [Fact]
        public void EncoderUtil_AMT212AWrapsAcrossZero()
        {
            Assert.Equal(17.1429, EncoderUtil.ToAxisReference(EncoderType.AMT212A, 100, 4000, true), 4);
            // A raw 0 gives a negative position, so the value wraps around zero rather than
            // stopping at it.
            Assert.Equal(-8.3516, EncoderUtil.ToAxisReference(EncoderType.AMT212A, 0, 4000, false), 4);
        }

        [Fact]
        public void SystemBoardEvent_TwoCharacterCodeIsUnknown()
        {
            // A two-character code after the node fields gives this message. The prefix is matched
            // exactly as the parser returns it.
            Assert.StartsWith("Uknown system board event", SystemControllerBoardEvents.ParseEvent("S 0 0 SC", out NodeEventType type, out int id, out List<IOStatusEventArgs> args));
        }
    }
}
