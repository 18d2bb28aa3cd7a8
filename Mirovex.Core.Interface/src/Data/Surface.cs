using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Two-variable polynomial z = sum of C * x1^i * x2^j over i + j up to Order, the model of a
    /// LUT2D as Polynomial is of a LUT1D. Coefficients run by total degree, then by falling power
    /// of x1: 1, x1, x2, x1^2, x1*x2, x2^2, ...
    /// </summary>
    [Serializable]
    [DataContract]
    public class Surface : CalibrationParameterBase
    {
        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public List<double> Coefficients { get; set; }

        public Surface()
        {
            Order = 0;
            Coefficients = new List<double>();
        }

        private static IEnumerable<Tuple<int, int>> Powers(int order)
        {
            for (int d = 0; d <= order; d++)
                for (int i = d; i >= 0; i--)
                    yield return Tuple.Create(i, d - i);
        }

        public double F(double x1, double x2)
        {
            return Powers(Order).Zip(Coefficients, (p, c) => c * Math.Pow(x1, p.Item1) * Math.Pow(x2, p.Item2)).Sum();
        }

        /// <summary>
        /// True when only the constant and linear coefficients are nonzero.
        /// </summary>
        public bool HasLowerOrderCoefficients()
        {
            return Coefficients.Skip(3).All(c => c == 0);
        }

        /// <summary>
        /// Least-squares fit to the points, given as X line -> (Y values, Z values), rounded to
        /// precision decimals. The order is capped so there are no more terms than points.
        /// </summary>
        public void ComputeCoefficients(int order, int precision, Dictionary<double, Tuple<double[], double[]>> points)
        {
            Coefficients = new List<double>();
            var x = points.SelectMany(p => p.Value.Item1.Select(y => new[] { p.Key, y })).ToArray();
            var z = points.SelectMany(p => p.Value.Item2).ToArray();
            Order = order;
            while (Order > 0 && (Order + 1) * (Order + 2) / 2 > x.Length)
                Order--;
            if (x.Length == 0)
                return;
            var terms = Powers(Order).Select(p => (Func<double[], double>)(v => Math.Pow(v[0], p.Item1) * Math.Pow(v[1], p.Item2))).ToArray();
            Coefficients = MathNet.Numerics.Fit.LinearMultiDim(x, z, terms).Select(c => Math.Round(c, precision)).ToList();
        }

        /// <summary>
        /// Interpolates along Y on the X line xa (points ya1, ya2 with values za1, za2) and on the X
        /// line xb, then along X between the two results.
        /// </summary>
        public static double BilinearInterpolation(double x, double y, double xa, double xb, double ya1, double ya2, double yb1, double yb2,
                                                   double za1, double za2, double zb1, double zb2)
        {
            double za = Polynomial.LinearInterpolation(y, ya1, ya2, za1, za2);
            double zb = Polynomial.LinearInterpolation(y, yb1, yb2, zb1, zb2);
            return Polynomial.LinearInterpolation(x, xa, xb, za, zb);
        }

        /// <summary>
        /// As BilinearInterpolation, with Polynomial's step function in place of the line.
        /// </summary>
        public static double DiscreteInterpolation(double x, double y, double xa, double xb, double ya1, double ya2, double yb1, double yb2,
                                                   double za1, double za2, double zb1, double zb2)
        {
            double za = Polynomial.DiscreteInterpolation(y, ya1, ya2, za1, za2);
            double zb = Polynomial.DiscreteInterpolation(y, yb1, yb2, zb1, zb2);
            return Polynomial.DiscreteInterpolation(x, xa, xb, za, zb);
        }
    }
}
