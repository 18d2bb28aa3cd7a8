using System;
using System.Linq;
using Mirovex.Core.Interface.Equations;

namespace Mirovex.Core.Interface.Equations
{
    public static class MotionEquations
    {
        
        /// <summary>
        /// length of the ramp from v initial (uses absolute value of result)
        /// </summary>
        public static double RampLength(double vf, double v0, double a)
        {
            // Zero acceleration or no speed change gives no ramp; the absolute value makes
            // deceleration ramps positive too. Example: vf 10, v0 0, a 5 gives 100/10 = 10.
            if (a == 0 || vf == v0) return 0;
            return Math.Abs((Math.Pow(vf, 2) - Math.Pow(v0, 2)) / (2 * a));
        }

        /// <summary>
        /// Vf = Sqrt(vo^2 + 2ad)
        /// </summary>
        public static Double VFinal(double v0, double a, double d)
        {
            double term = (Math.Pow(v0, 2) + (2 * a * d));
            // A negative term means the speed cannot be reached over d; -1 is returned as the
            // failure flag, so callers must test for it before using the result.
            if (term < 0) return -1;
            return Math.Sqrt(term);
        }
        /// <summary>
        /// calculate the accel required to get to the commanded distance in the commanded time
        /// </summary>
        public static double Accel(double v0, double t, double d)
        {
            // Zero time returns 0 instead of dividing by zero.
            if (t == 0) return 0;
            // From d = v0*t + a*t^2/2. Example: v0 0, t 2, d 4 gives a = 2.
            return 2 * (d - (v0 * t)) / (Math.Pow(t, 2));
        }

        /// <param name="denom">denominator</param>
        /// <param name="nums">numerator(s) as array</param>
        public static double Time(double denom, params double[] nums)
        {
            double calc = 0;
            // A zero denominator forces the count to 0 so the result is 0; any count other than 1
            // or 2 also yields 0.
            int numsLength = denom == 0 ? 0 : nums.Length;
            if (numsLength == 1)
            {
                calc = Math.Abs(nums[0] / denom);
            }
            else if (numsLength == 2)
            {
                // With two numerators the difference is divided, as in (vf - v0) / a or (d - ramp)
                // / v.
                calc = Math.Abs((nums[0] - nums[1]) / denom);
            }

            return calc;
        }

        /// <summary>
        /// calculate time required to reach a certain distance with a particular speed
        /// </summary>
        public static double MoveTime(double speed, double accel, double travel)
        {
            return MoveTime(speed, 0, accel, travel, true);
        }

        public static double MoveTime(double speed, double accel, double decel, double travel)
        {
            // Ramps are measured from and to zero speed, so this overload assumes the move starts
            // and ends at rest.
            double accLength = RampLength(speed, 0, accel);
            double declLength = RampLength(speed, 0, decel);
            double calc = 0;

            // If the two ramps do not fit, the triangular profile of the three-argument overload
            // is used instead, which always takes accel for both halves.
            if (accLength + declLength > travel)
            {
                //speed is unreachable
                calc = MoveTime(speed, accel, travel);
            }
            else
            {
                // Trapezoid: ramp up time, then cruise time over the remaining distance, then ramp
                // down time.
                calc = Time(accel, speed) + Time(speed, (travel - accLength - declLength)) + Time(decel, speed);
            }
            return calc;
        }

        public static double MoveTime(double vFinal, double vInit, double accel, double travel, bool updown = false)
        {
            double vActual;
            return  MoveTime(vFinal, vInit, accel, travel, out vActual, updown);
        }

        /// <summary>
        /// calculate time required to move to a position with an initial velocity
        /// </summary>
        /// <param name="vFinal">Targeted Final velocity, position to check if we reach based on ramp + remained</param>
        /// <param name="vInit">Initial Velocity</param>
        /// <param name="accel">acceleration magnitude to use</param>
        /// <param name="travel">travel distance, mm</param>
        /// <param name="vActual">velocity that getting calculted from solver (if applicable)</param>
        /// <returns>time in ms to move a distance if possible</returns>
        public static double MoveTime(double vFinal, double vInit, double accel, double travel, out double vActual, bool updown = false)
        {
            vActual = vFinal;
            double time, ramp = 0;
            // With no acceleration the speed cannot change, so the move runs at vInit throughout.
            if (accel == 0) vActual = vFinal = vInit;
            // An up-down move is symmetric, so half the distance is solved and the time doubled
            // afterwards.
            if (updown) travel /= 2;
            ramp = RampLength(vFinal, vInit, accel);
            if (ramp > travel)
            {
                /// We do not have enough space to get to V final
                /// Need to recalc, should be able to get to in a limited time
                /// going towards the target 
                /// 
                if ((vFinal < vInit) ^ accel < 0)
                {
                    accel *= -1;
                }

                vActual = VFinal(vInit, accel, travel);
                time = Time(accel, vActual, vInit);
            }
            else
            {
                // Time to change speed plus time to cover what is left at vFinal. When vFinal is 0
                // the second term is 0, because Time treats a zero denominator as 0.
                time = Time(accel, vFinal, vInit) + Time(vFinal, travel, ramp); //How long it takes to change speed + distance remaining
            }
            if (updown) time *= 2;

            return time;
        }

        public static double EndMoveTime(double vFinal, double vInit, double accel, double travel)
        {
            double vActual;
            return EndMoveTime(vFinal, vInit, accel, travel, out vActual);
        }

        public static double EndMoveTime(double vFinal, double vInit, double accel, double dis, out double vActual)
        {
            vActual = vFinal;
            double time = 0;
            // Both ramps use the magnitude, so a negative accel from the caller has no effect on
            // direction.
            double decel = accel = Math.Abs(accel);

            double RampDown = RampLength(vFinal, 0, decel);
            // When the travel exceeds the stop ramp, the move splits into a run toward vFinal
            // followed by a stop from the speed reached.
            if (RampDown < dis)
            {
                // Split Profile, Part One moving at speed to beginning of ramp down
                dis -= RampDown;
                // dis has already been shortened by the stop ramp, so only the first part is
                // solved here.
                time = MoveTime(vFinal, vInit, accel, dis, out vActual);
                if (vActual != vFinal)
                {
                    // our new vFinal is lower than that of the ramp down vel
                    decel = RampLength(vActual, 0, RampDown);
                }
                // add time for second half of profile
                time += Time(decel, vActual);
            }
            else
            {
                // Ramp Down Required Only
                decel = RampLength(vInit, 0, dis);
                // Here decel comes from RampLength with dis in the acceleration slot, which works
                // out to vInit^2 / (2*dis), the deceleration that stops in dis.
                time = Time(decel, vInit);
            }


            return time;
        }


        /// <summary>
        /// Calculates acceleration given a requested movement (distance), an initial velocity and a time
        /// </summary>
        /// <param name="travel">Distance to cover</param>
        /// <param name="time">Length of time for the move in MS</param>
        /// <param name="vReach">V Final, Reachable within the time specified</param>
        /// <param name="v0">Initial Velocity Default: 0</param>
        public static double SolveAcceleration(double travel, double time, out double vReach, double v0 = 0, bool updown = false)
        {
            double accel = 0;

            if (updown)
            {
                // Symmetric up-down moves are solved on one half of both time and distance.
                time /= 2;
                travel /= 2;
            }
            accel = Accel(v0, time, travel);
            // vReach is -1 when the computed acceleration cannot reach travel from v0.
            vReach = VFinal(v0, accel, travel);

            return accel;
        }

        /// <summary>
        /// solve for the velocity in the quadratic equation: using members of motion profile  
        /// velocity = acceleration * time - |sqrt(velocity^2 + 2 * acceleration * distance)|
        /// there are two solutions, thus two velocities to be solved.  There is only one solution
        /// that is valid for the move, the sign and profile must be accounted in this calculation
        /// </summary>
        /// <returns>velocity based on values passed in</returns>
        public static double SolveNonContinuousVelocity(double accel, double travel, double time)
        {
            double[] roots;
            double[] coefficients = new double[3];

            // Only the magnitude is used; the direction is decided by root verification.
            if (accel < 0) accel *= -1;
            // create the coefficients for the quadratic equation

            /// if we are not continuous velocity things get much simpler
            /// start from 0 velocity and declelerate to 0 velocity, we will 
            /// charcterize the curve with v0 = 0
            coefficients[0] = 1;
            // Coefficients of v^2 - a*t*v + a*d = 0, for a rest-to-rest move that peaks at v.
            coefficients[1] = -accel * time;
            coefficients[2] = (travel) * accel;

            // solve the equation 
            roots = Equations.Quadratic(coefficients);

            // at this point we have found the roots to the quadratic, so must
            // verify if the root is what we are looking for

            return getAndVerifyVelocity(roots, 0, accel, travel / 2, false);
        }

        /// <summary>
        /// solve for the velocity in the quadratic equation: using members of motion profile  
        /// velocity = acceleration * time - |sqrt(velocity^2 + 2 * acceleration * distance)|
        /// there are two solutions, thus two velocities to be solved.  There is only one solution
        /// that is valid for the move, the sign and profile must be accounted in this calculation
        /// </summary>
        /// <returns>velocity based on values passed in</returns>
        public static double SolveContinuousVelocity(double v0, double accel, double travel, double time)
        {
            double velocity = -1;
            double[] roots;
            double[] coefficients = new double[3]; ;
            // create the coefficients for the quadratic equation
            if (accel < 0) accel *= -1;

            /// the first solution for velocity is based on the the ramp down velocity i.e. -1 * acceleration
            /// thus in the first iteration we will set the -1(*^accceleration) into the quad equation otherwise we will 
            /// set accceleration into the equation.
            coefficients[0] = 0.5;
            // First try: ramp up from v0, which gives 0.5v^2 - (a*t + v0)v + (a*d + 0.5*v0^2) = 0.
            coefficients[1] = -1 * ((accel * time) + v0);
            coefficients[2] = ((travel) * accel + (.5 * Math.Pow(v0, 2)));

            // solve the equation 
            roots = Equations.Quadratic(coefficients);

            // at this point we have found the roots to the quadratic, so must
            // verify if the root is what we are looking for
            velocity = getAndVerifyVelocity(roots, v0, accel, travel);

            /// if the velocity calculated is not -1 we are  done we have found a valid velocity
            /// or we are in the second iteration thus we will return.  For all other solutions we 
            /// will re-calculate with ramp down speed
            if (velocity != -1 || v0 == 0) return velocity;

            /// Calculate the alternative (descent) ramp for the travel
            /// if the original initial velocity is 0 we can return, there is no alternative
            if (v0 == 0) return velocity;

            /// solution 1 didn't work, recalulate and find solution 2 
            /// 0.5(v-v0)^2 = a * d
            coefficients[1] = (accel * time) - v0;
            // Second try, used only when v0 is nonzero: ramp down from v0, checked with a negative
            // accel.
            coefficients[2] = -1 * (travel) * accel + (.5 * Math.Pow(v0, 2));

            // solve the equation 
            roots = Equations.Quadratic(coefficients);

            // at this point we have found the roots to the quadratic, so must
            // verify if the root is what we are looking for
            velocity = getAndVerifyVelocity(roots, v0, -accel, travel);

            return velocity;
        }

        /// <summary>
        /// solve for the velocity in the quadratic equation: using members of motion profile  
        /// velocity = acceleration * time - |sqrt(velocity^2 + 2 * acceleration * distance)|
        /// there are two solutions, thus two velocities to be solved.  There is only one solution
        /// that is valid for the move, the sign and profile must be accounted in this calculation
        /// </summary>
        /// <returns>velocity based on values passed in</returns>
        public static double SolveEndOfProfileVelocity(double v0, double accel, double travel, double time)
        {
            double velocity = -1;
            double[] roots;

            double[] coefficients = new double[3]; ;
            if (accel < 0) accel *= -1;
            // create the coefficients for the quadratic equation
            /// the velocity is calculated by 
            /// velocity = ((travel) * accel - (.5 * Math.Pow(v0, 2))) / ((time * accel) - v0);
            /// 
            /// We want to tack the end between ramp preventing a ramp down...
            /// Instead we just want a small transition period where the initial final velocity is
            /// zero
            double den = (time * accel) - v0;
            // A zero denominator leaves velocity at -1, so the quadratic fallback below handles
            // it.
            if (den != 0)
            {
                velocity = ((travel) * accel - (.5 * Math.Pow(v0, 2))) / den;
                // The end speed must lie between 0 and v0; anything else is rejected as having no
                // solution.
                if (velocity < 0 || velocity > v0)
                {
                    // no solution
                    velocity = -1;
                }

            }

            if (velocity == -1)
            {
                //temporarily setting up quadratic in case we need to calculate it for this end move
                coefficients[0] = 1;
                coefficients[1] = -((accel * time) + v0);
                coefficients[2] = ((travel) * accel + (.5 * Math.Pow(v0, 2)));
                roots = Equations.Quadratic(coefficients);
                // The ramp length is not checked here because the travel check below covers it.
                velocity = getAndVerifyVelocity(roots, v0, accel, travel, true);
            }

            if (velocity == -1)
            {
                return velocity;
            }

            /// At this point check to see if we have limited travel ie. if we are not going to full speed then 
            /// we must full acceleration and full deceleration profiles into the travel must accommodate both given our velocity profile limits
            /// going in.

            double RampUP = RampLength(velocity, 0, accel);
            double Ramp = RampLength(velocity, v0, accel);

            // Both the ramp up from rest and the change from v0 must fit inside the travel, or the
            // result is -1.
            if (RampUP > travel || Ramp > travel - RampUP)
            {
                velocity = -1;
            }

            return velocity;
        }

        /// <summary>
        /// getAndVerifyVelocity -- this function will determine the valid response from the two 
        /// velocities returned from the quadratic equation.
        /// </summary>
        private static double getAndVerifyVelocity(double[] roots, double v0, double accel, double maxTravel, bool IgnoreRamp = false)
        {
            double velocity = -1;

            // The first root that passes both checks wins, so the order of roots decides ties.
            int count = roots.Count();

            /// if the count is 0 the equation did not have 2 solutions, wwe return -1 to flag error
            if (count == 0) return velocity;

            for (int i = 0; i < count; ++i)
            {
                double v = roots[i];
                bool feasibleRamp = IgnoreRamp || RampLength(v, v0, accel) <= maxTravel;
                // A speed at or below v0 needs accel at or below 0, and a higher speed needs a
                // positive accel.
                bool correctSign = (((v <= v0) == (accel <= 0)));

                if (feasibleRamp && correctSign)
                {
                    //sign/direction matches requirement, 
                    velocity = v; break;
                }
            }

            return velocity;
        }
    }
}
