/*
 * Mutable value pair of X and Y coordinates, set together by the constructor.
 */
namespace Mirovex.Core.Interface.Equations
{
    public struct Point2D
    {
        public double X;
        public double Y;

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
