/*
 * Checks linear interpolation. The instance method finds the X segment that holds x and
 * interpolates within it. The static method draws a line through two points and extends it beyond
 * them.
 */
using Mirovex.Core.NumericalMethods;
using Xunit;

namespace Mirovex.Tests
{
    public class NumericalMethodsTests
    {
        [Fact]
        public void LinearlyInterpolateY_UsesTheSegmentHoldingX()
        {
            var ip = new Interpolate { X = new[] { 0.0, 1.0, 3.0 }, Y = new[] { 0.0, 10.0, 50.0 } };
            Assert.Equal(5.0, ip.LinearlyInterpolateY(0.5), 9);
            // 2.0 lies halfway along the segment from 1 to 3: 10 + (50 - 10) × 0.5 = 30.
            Assert.Equal(30.0, ip.LinearlyInterpolateY(2.0), 9);
            ip.Y = new[] { 0.0, 20.0, 20.0 };   // arrays are read on each call
            Assert.Equal(20.0, ip.LinearlyInterpolateY(2.0), 9);
        }

        [Fact]
        public void InterpolateY_InsideAndOutsideTwoPoints()
        {
            Assert.Equal(20.0, Interpolate.InterpolateY(1, 10, 3, 30, 2), 9);
            // Outside the points the line extends with slope 10, so x = 5 gives 50 and x = 0 gives
            // 0.
            Assert.Equal(50.0, Interpolate.InterpolateY(1, 10, 3, 30, 5), 9);
            Assert.Equal(0.0, Interpolate.InterpolateY(1, 10, 3, 30, 0), 9);
        }
    }
}
