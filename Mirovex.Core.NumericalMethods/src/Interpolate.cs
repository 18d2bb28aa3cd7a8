/*
 * Estimates y values by straight-line interpolation through MathNet.Numerics, either over the
 * instance arrays X and Y or from two given points.
 */
using MathNet.Numerics;

namespace Mirovex.Core.NumericalMethods
{
    public class Interpolate
    {
        public double[] X { get; set; }
        public double[] Y { get; set; }
        public Interpolate()
        {

        }

        public double LinearlyInterpolateY(double x)
        {
            // The interpolation is rebuilt on every call, so X and Y must be set beforehand.
            MathNet.Numerics.Interpolation.IInterpolation result = MathNet.Numerics.Interpolate.Linear(X, Y);
            return result.Interpolate(x);
        }
        public static double InterpolateY(double x1, double y1, double x2, double y2, double xToFindY)
        {
            double[] X = new double[2] { x1, x2 };
            double[] Y = new double[2] { y1, y2 };

            // For example, the points (0, 0) and (10, 20) with xToFindY 5 give 10.
            MathNet.Numerics.Interpolation.IInterpolation result = MathNet.Numerics.Interpolate.Linear(X, Y);
            return result.Interpolate(xToFindY);
        }
    }
}
