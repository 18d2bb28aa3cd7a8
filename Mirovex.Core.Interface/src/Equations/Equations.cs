using System.Collections.Generic;
using System.Linq;
using System;

namespace Mirovex.Core.Interface.Equations
{
    public static class Equations
    {
        ///<summary>
        /// Returns the real roots of a quadratic equation, if they exist. If no real roots exist, this function
        /// returns an empty array. Values are given in positive time.
        ///</summary>
        ///<param name="vars">[a, b, c] from aX^2 + bX + c = 0. For equation of the form A + BX^2 = 0, give input as [B, 0, A].</param>
        ///<returns>An array of the real roots of the given function.</returns>
        public static double[] Quadratic(double[] vars)
        {
            double[] output = new double[0];
            // Only the first three elements are used; null input throws.
            if (vars.Count() < 3) return output;
            
            double a = vars[0]; double b = vars[1]; double c = vars[2];
            
            // This is now a linear equation (since ax^2 = 0), on the form bx = -c -> x = -c/b.
            if (a == 0) 
            {
                if (b == 0) 
                    return c == 0 ? new double[] { 0 } : output;
                double root = -c / b;
                if (root < 0) return output;
                return new double[] { root };
            }    

            List<double> times = new List<double>(2);
            double discriminant = Math.Pow(b, 2) - 4 * a * c;

            // A negative discriminant means both roots are imaginary
            if (discriminant < 0) return output;  
                
            // For a > 0, root1 ≤ root2; for a < 0 the order flips, which the reordering below
            // corrects.
            double root1 = (-b - Math.Sqrt(discriminant)) / (2 * a);
            double root2 = (-b + Math.Sqrt(discriminant)) / (2 * a);

            // Time must be positive
            if (root1 >= 0) times.Add(root1); 
            if (root2 >= 0) times.Add(root2);  

            // Make sure we add in order
            if (times.Any())
            {
                if (times.Count == 2 && root2 < root1)
                {
                    times.Reverse();
                }
                
                output = times.ToArray();
            }

            return output;
        }
    }
}
