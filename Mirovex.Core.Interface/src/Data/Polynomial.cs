using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MathNet.Numerics.LinearRegression;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Cubic y = A0 + A1*x + A2*x^2 + A3*x^3. The coefficients are kept in fields behind serialized
    /// properties.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Polynomial : CalibrationParameterBase
    {
        private string _name;
        private double _group;
        private double _a0;
        private double _a1;
        private double _a2;
        private double _a3;

        [DataMember]
        [XmlAttribute("name")]
        [DefaultValue(null)]
        public string Name { get { return _name; } set { _name = value; } }

        [DataMember]
        [XmlAttribute("group")]
        [DefaultValue(0)]
        public double Group { get { return _group; } set { _group = value; } }

        [DataMember]
        [XmlAttribute("a0")]
        [DefaultValue(0)]
        public double A0 { get { return _a0; } set { _a0 = value; } }

        [DataMember]
        [XmlAttribute("a1")]
        [DefaultValue(0)]
        public double A1 { get { return _a1; } set { _a1 = value; } }

        [DataMember]
        [XmlAttribute("a2")]
        [DefaultValue(0)]
        public double A2 { get { return _a2; } set { _a2 = value; } }

        [DataMember]
        [XmlAttribute("a3")]
        [DefaultValue(0)]
        public double A3 { get { return _a3; } set { _a3 = value; } }

        /* Methods */
        public Polynomial()
        {
            this._name = null;
            this._a0 = 0;
            this._a1 = 0;
            this._a2 = 0;
            this._a3 = 0;
            this._group = 0;
        }

        /// <summary>
        /// A null coef leaves every coefficient and the group at zero. Name is never copied.
        /// </summary>
        public Polynomial(Coefficients coef) : this()
        {
            if (null != coef)
            {
                this._a0 = coef.A0;
                this._a1 = coef.A1;
                this._a2 = coef.A2;
                this._a3 = coef.A3;
                this._group = coef.Group;
            }
        }

        /// <summary>
        /// Initializes a polynomial with the specified coefficients.
        /// </summary>
        public Polynomial(double a0, double a1, double a2, double a3) : this()
        {
            // Group stays 0 and Name stays null.
            this._a0 = a0;
            this._a1 = a1;
            this._a2 = a2;
            this._a3 = a3;
        }



        /// <summary>
        /// Evaluates the polynomial at the specified X value.
        /// For example, use this method to compute a V calibration voltage
        /// at a given (specified) mV value.
        /// </summary>
        public double F(double x)
        {
            return F(x, this._a0, this._a1, this._a2, this._a3);
        }

        /// <summary>
        /// Determines whether the polynomial has only constant and linear coefficients
        /// </summary>
        /// <returns>True if both the second and third order coefficients are zero</returns>
        public bool HasLowerOrderCoefficients()
        {
            // Exact comparisons: a tiny nonzero A2 left by fitting counts as higher order unless
            // rounding in ComputeCoefficients cleared it.
            if (0 != this.A3)
            {
                return false;
            }

            if (0 != this.A2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Computes the X values where the derivative/slope of the cubic equation is zero
        /// </summary>
        /// <param name="root1">First root of f'=0</param>
        /// <param name="root2">Second root of f'=0</param>
        public void ZeroSlopeThirdOrder(ref double root1, ref double root2)
        {
            // Gives the roots of A1 + 2*A2*x + 3*A3*x^2 = 0. A negative discriminant gives NaN
            // roots.
            SolveDerivativeForZero(ref root1, ref root2, this._a1, this._a2, this._a3);
        }

        /* The following methods are for use by the client core */

        /// <summary>
        /// Fit the curve described by the supplied X and Y points to the specified function order,
        /// and compute the associated coefficients, rounded to the specified number of decimals.
        /// If no X points are supplied, all coefficients are zero.
        /// </summary>
        public void ComputeCoefficients(int order, int precision, double[] x, double[] y)
        {
            // Cleared first so an early return leaves a zero polynomial instead of stale
            // coefficients.
            this._a0 = this._a1 = this._a2 = this._a3 = 0;

            if (null == x)
            {
                return;
            }
            // GetUpperBound is -1 for an empty array, so this returns when there are no points.
            if (0 > x.GetUpperBound(0))
            {
                return;
            }

            // The order is capped below the point count. For example, 3 points allow at most order
            // 2.
            order = Math.Min(order, x.Length - 1);
            double[] fit = MathNet.Numerics.Fit.Polynomial(x, y, order, DirectRegressionMethod.Svd);

            // The fit returns order + 1 coefficients, lowest power first. Anything above cubic is
            // dropped.
            if (fit.Length != 0)
            {
                this._a0 = fit[0];
                if (fit.Length > 1)
                    this._a1 = fit[1];
                if (fit.Length > 2)
                    this._a2 = fit[2];
                if (fit.Length > 3)
                    this._a3 = fit[3];
            }

            // precision is the number of decimal places, for example 1.234567 at 3 gives 1.235.
            // Math.Round defaults to rounding midpoints to even, so 1.2345 gives 1.234.
            this._a0 = Math.Round(this._a0, precision);
            this._a1 = Math.Round(this._a1, precision);
            this._a2 = Math.Round(this._a2, precision);
            this._a3 = Math.Round(this._a3, precision);
        }

        /// <summary>
        /// Compute a value along a line defined by y0 at x0 and y1 at x1
        /// </summary>
        public static double LinearInterpolation(double x, double x0, double x1,
                                          double y0, double y1)
        {
            // When the x points coincide, this returns the midpoint of the two y values instead of
            // dividing by zero.
            if ((x1 - x0) == 0)
            {
                return (y0 + y1) / 2;
            }
            // For x0 = 0, x1 = 10, y0 = 2, y1 = 4, x = 5 gives 3. An x outside the range
            // extrapolates.
            return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }

        public static double DiscreteInterpolation(double x, double x0, double x1,
                                                double y0, double y1)
        {
            // Step function: y1 from x1 upward and y0 everywhere below it, including below x0.
            if (x >= x1)
                return y1;
            if ((x0 < x) && (x < x1))
                return y0;
            return y0;
        }

        /// <summary>
        /// Solves the polynomial for 'y' given a derivative of a specified order and the other parameters
        /// </summary>
        public static double SolveDerivative(int order, double y, double a0 = 0, double a1 = 0, double a2 = 0, double a3 = 0, double a4 = 0)
        {
            // The order selects which coefficients take part. Any order outside 1 to 4 returns
            // NaN.
            switch (order)
            {
                case 1: return a0;
                case 2: return LinearFormula(y, a1, a2);
                case 3: return QuadraticFormula(y, a1, a2, a3);
                case 4: return CubicFormula(y, a1, a2, a3, a4);   // Un-tested.

                default: return Double.NaN;
            }
        }

        /// <summary>
        /// Solves the polynomial for 'y' given a derivative of a specified order of polynomial and as a function of Coefficient A0.
        /// </summary>
        public double SolveDerivative(int order, double y)
        {
            return SolveDerivative(order, y, this.A0, this.A1, this.A2, this.A3);
        }

        /// <summary>
        /// Solve a polynomial for 'x" given 'y'
        /// </summary>
        public static double Solve(double y, double a0 = 0, double a1 = 0, double a2 = 0, double a3 = 0)
        {
            // Uses the formula for the highest nonzero coefficient. When a1, a2 and a3 are all
            // zero, a0 is returned whatever y is.
            if (0 == a3)
            {
                if (0 == a2)
                {
                    if (0 == a1)
                    {
                        return a0;
                    }
                    return (y - a0) / a1;
                }
                return QuadraticFormula(y, a0, a1, a2);
            }
            return CubicFormula(y, a0, a1, a2, a3);
        }

        /// <summary>
        /// Compute the root of the linear formula (y - a0) / (2 * a1) for a value 'y'
        /// </summary>
        internal static double LinearFormula(double y, double a0, double a1)
        {
            return (y - a0) / (a1 * 2);
        }

        /// <summary>
        /// Compute the secondary root to a quadratic formula for a value 'y'
        /// </summary>
        internal static double QuadraticFormula(double y, double a0, double a1, double a2)
        {
            // Only the root with the minus sign is taken. A negative discriminant gives NaN.
            double x = (-a1 - Math.Sqrt(a1 * a1 - 4 * a2 * (a0 - y))) / (2 * a2);
            return x;
        }


        /// <summary>
        /// Compute both roots to a quadratic formula for a value 'y'
        /// </summary>
        internal static void QuadraticFormulaBothRoots(ref double root1, ref double root2, double y, double a0, double a1, double a2)
        {
            // root1 takes the minus sign and root2 the plus sign, so root1 is the smaller root
            // when a2 is positive.
            root1 = (-a1 - Math.Sqrt(a1 * a1 - 4 * a2 * (a0 - y))) / (2 * a2);
            root2 = (-a1 + Math.Sqrt(a1 * a1 - 4 * a2 * (a0 - y))) / (2 * a2);
        }



        /// <summary>
        /// Compute a root to a cubic formula for a value 'y'.
        /// Un-tested.
        /// </summary>
        internal static double CubicFormula(double y, double a0, double a1, double a2, double a3)
        {
            double p = -a2 / (3 * a3);
            double q = p * p * p + (a2 * a1 - 3 * a3 * (a0 - y)) / (6 * a3 * a3);
            double r = a1 / (3 * a3);

            double x = Math.Pow(q + Math.Sqrt(q * q + Math.Pow((r - p * p), 3)), 1.0 / 3) + Math.Pow(q - Math.Sqrt(q * q + Math.Pow((r - p * p), 3)), 1.0 / 3) + p;
            return x;
        }


        /// <summary>
        /// Computes the polynomial with the given coefficients at x
        /// </summary>
        public static double F(double x,
                                 double a0 = 0, double a1 = 0, double a2 = 0, double a3 = 0)
        {
            // Horner form. For a0 = 1, a1 = 2, a2 = 3, a3 = 0 and x = 2: 1 + 2*(2 + 2*3) = 17.
            return (a0 + x * (a1 + x * (a2 + x * a3)));
        }

        /// <summary>
        /// Computes the first derivative of a polynomial with the given coefficients at x
        /// </summary>
        internal static double Derivative(double x,
                                 double a1 = 0, double a2 = 0, double a3 = 0)
        {
            // For a1 = 2, a2 = 3, a3 = 0 and x = 2: 2 + 2*(6 + 0) = 14.
            return (a1 + x * (2 * a2 + x * (3 * a3)));
        }






        /// <summary>
        /// Computes the roots of a polynomial's derivative for the given coefficients where the slope is zero
        /// </summary>
        internal static void SolveDerivativeForZero(ref double root1, ref double root2, double a1 = 0, double a2 = 0, double a3 = 0)
        {
            // The derivative's coefficients a1, 2*a2 and 3*a3 become the constant, linear and
            // quadratic terms, solved at y = 0.
            QuadraticFormulaBothRoots(ref root1, ref root2, 0, a1, 2 * a2, 3 * a3);
        }


    }
}
