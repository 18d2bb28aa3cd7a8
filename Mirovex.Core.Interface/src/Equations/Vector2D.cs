using System;

namespace Mirovex.Core.Interface.Equations
{
    /// <summary>
    /// Immutable; Mag is computed once at construction and stays consistent with X and Y.
    /// </summary>
    public struct Vector2D
    {
        public double X { get; }
        public double Y { get; }
        public double Mag { get; }

        public Vector2D(double x, double y)
        {
            X = x; Y = y; Mag = MagnitudeOf(x, y);
        }

        /// <summary>
        /// Points from p1 to p2, so (1,1)→(4,5) gives (3,4) with Mag 5.
        /// </summary>
        public Vector2D(Point2D p1, Point2D p2)
            : this(p2.X - p1.X, p2.Y - p1.Y)
        {
        }

        /// <summary>
        /// Subtract two vectors.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public Vector2D Subtract(Vector2D v)
        {
            return Difference(this, v);
        }

        /// <summary>
        /// Decomposes the vector into its x and y components.
        /// </summary>
        /// <param name="mag"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector2D Decompose(double mag, double angle)
        {
            var x = mag * Math.Cos(angle);
            var y = mag * Math.Sin(angle);

            return new Vector2D(x, y);
        }

        /// <summary>
        /// Subtract two vectors.
        /// </summary>
        /// <param name="v2"></param>
        /// <param name="v1"></param>
        /// <returns></returns>
        public static Vector2D Difference(Vector2D v2, Vector2D v1)
        {
            var x = v2.X - v1.X;
            var y = v2.Y - v1.Y;

            return new Vector2D(x, y);
        }

        /// <summary>
        /// Subtract two vectors, and return the absolute value of the difference.
        /// </summary>
        /// <param name="v2"></param>
        /// <param name="v1"></param>
        /// <returns></returns>
        public static Vector2D AbsDifference(Vector2D v2, Vector2D v1)
        {
            var x = Math.Abs(v2.X - v1.X);
            var y = Math.Abs(v2.Y - v1.Y);

            return new Vector2D(x, y);
        }

        /// <summary>
        /// Returns the magnitude of the 2-dimensional vector given by coordinates.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double MagnitudeOf(double x, double y)
        {
            return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
        }

        /// <summary>
        /// Returns the angle of the vector. [-pi, pi]
        /// </summary>
        /// <param name="vector"></param>
        public static double AngleOf(Vector2D vector)
        {
            return AngleOf(vector.X, vector.Y);
        }

        /// <summary>
        /// Returns the angle of the vector given by coordinates. [-pi, pi]
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double AngleOf(double x, double y)
        {
            return Math.Atan2(y, x);
        }
    }
}
