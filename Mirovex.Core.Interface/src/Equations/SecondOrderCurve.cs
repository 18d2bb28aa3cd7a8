/*
 * Finds a minimum or maximum in sampled Y data and refines it with a polynomial fit. FitCurveMin
 * and FitCurveMax scan for the extreme sample and the first and last index of that extreme value.
 * They then call the private FitCurve on a window around that run, which uses Data.Polynomial and
 * writes its results into the public properties. Every fit overwrites those properties, so an
 * instance holds only the latest result. When a fit is rejected, the caller puts the position of
 * the middle extreme sample and the sampled extreme value into FitXValue and FitYValue, and the
 * method still returns false.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Equations
{
    [Serializable]
    [DataContract]
    public class SecondOrderCurve
    {
        [DataMember]
        public Double[] FitX { get; set; }
        [DataMember]
        public Double[] FitY { get; set; }
        [DataMember]
        public Double FitXValue { get; set; }
        [DataMember]
        public Double FitYValue { get; set; }
        [DataMember]
        public Double AsymmetryFactor { get; set; }
        [DataMember]
        public Double RmsVariance { get; set; }

        /// <summary>
        /// FitX and FitY start empty and the fit values start as NaN, so results read before any
        /// fit hold no number; AsymmetryFactor and RmsVariance stay 0 until FitCurve resets them.
        /// </summary>
        public SecondOrderCurve()
        {
            FitX = new Double[0];
            FitY = new Double[0];
            FitXValue = Double.NaN;
            FitYValue = Double.NaN;
        }

        /// <summary>
        /// The window reaches length/2 samples past the extreme run on each side and is clamped to
        /// the array. Example: length 10, startIndex 20, endIndex 22 and 100 samples give startX
        /// 15, endX 27 and fitLength 13; with startIndex 3 the test 3 &gt; 5 fails and startX stays
        /// 0. inX is read at the same indices as inY, so it must be at least as long.
        /// </summary>
        private bool FitCurve(Double[] inX, Double[] inY, int startIndex, int endIndex, int length, Double asymmetryOffset, bool findMin)
        {
            bool isValidFit;

            int startX = 0;
            int endX = inY.GetLength(0) - 1;
            // These are reset first so that a rejected fit carries no asymmetry or RMS value over
            // from an earlier call.
            AsymmetryFactor = Double.NaN;
            RmsVariance = Double.NaN;

            if (startIndex > length / 2)
            {
                startX = startIndex - length / 2;
            }

            if (endX > endIndex + length / 2)
            {
                endX = endIndex + length / 2;
            }

            int fitLength = endX - startX + 1;
            Double[] x = new Double[fitLength];
            Double[] y = new Double[fitLength];

            // FitY is sized like FitX but is filled only on an accepted fit; otherwise it stays
            // all zeros.
            FitX = new Double[fitLength];
            FitY = new Double[fitLength];

            for (int i = 0; i < fitLength; i++)
            {
                x[i] = inX[startX];
                y[i] = inY[startX];
                FitX[i] = x[i];
                startX++;
            }

            Data.Polynomial polynomial = new Data.Polynomial();
            polynomial.ComputeCoefficients(2, 10, x, y);

            // The value from SolveDerivative is taken as the X of the extremum; exactly 0 or NaN
            // counts as no fit.
            FitXValue = polynomial.SolveDerivative(2, 0);

            isValidFit = FitXValue != 0 && !Double.IsNaN(FitXValue);
            if (isValidFit)
            {
                // now check that it's a minimum or maximum.
                // the sign of the quadratic coefficient tells us that.
                if (findMin)
                {
                    isValidFit = (polynomial.A2 > 0.0);
                }
                else
                {
                    isValidFit = (polynomial.A2 < 0.0);
                }
            }
            if (isValidFit)
            {
                FitYValue = polynomial.F(FitXValue);

                Double sum = 0;
                for (int i = 0; i < fitLength; i++)
                {
                    FitY[i] = polynomial.F(x[i]);
                    Double variance = FitY[i] - y[i];
                    sum += variance * variance;
                }

                // Root of the mean squared residual over the window; for example, residuals 1, -1
                // and 2 give sqrt(6 / 3) ≈ 1.41.
                RmsVariance = Math.Sqrt(sum / (double)fitLength);

                // A zero offset leaves AsymmetryFactor at NaN, and FitCurveMin always passes zero.
                if (asymmetryOffset != 0)
                {
                    // A second, cubic fit over the same window is evaluated at equal distances on
                    // either side of FitXValue.
                    Data.Polynomial cubicPolynomial = new Data.Polynomial();
                    cubicPolynomial.ComputeCoefficients(3, 10, x, y);
                    Double lowerValue = cubicPolynomial.F(FitXValue - asymmetryOffset);
                    Double upperValue = cubicPolynomial.F(FitXValue + asymmetryOffset);
                    if ((upperValue + lowerValue) != 0)
                    {
                        // The difference of the two sides over their mean: upper 6 and lower 4
                        // give 2 * 2 / 10 = 0.4. A zero sum skips this step and leaves NaN.
                        AsymmetryFactor = 2.0 * (upperValue - lowerValue) / (upperValue + lowerValue);
                    }
                }
            }
            else
            {
                FitXValue = Double.NaN;
                FitYValue = Double.NaN;
            }

            return isValidFit;
        }

        /// <summary>   
        /// Fits a segment of data to a Second Order Polynomial to find the minimum.
        /// </summary>
        public bool FitCurveMin(Double[] inX, Double[] inY, int length, out int firstMinIndex, out int lastMinIndex)
        {
            // Zero samples are skipped, so the search finds the smallest nonzero Y, and equal
            // minima extend lastMinIndex. Example: inY {0, 5, 3, 3, 4, 3} gives firstMinIndex 2
            // and lastMinIndex 5. Empty or all-zero input returns false and does not touch the fit
            // properties.
            bool result = false;

            firstMinIndex = -1;
            lastMinIndex = -1;

            for (int i = 0; i < inY.GetLength(0); i++)
            {
                if (inY[i] != 0)
                {
                    // Since the data changes behavior (now that it is quantized), it's better to
                    // fit the curve around the centroid of the minimum index area.
                    if ((firstMinIndex == -1) || inY[firstMinIndex] > inY[i])
                    {
                        firstMinIndex = i;
                        lastMinIndex = i;
                        result = true;
                    }
                    else if (inY[firstMinIndex] == inY[i])
                    {
                        lastMinIndex = i;
                    }
                }
            }
            if (result)
            {
                result = FitCurve(inX, inY, firstMinIndex, lastMinIndex, length, 0, true);

                if (result == false)
                {
                    // The middle of the minimum run: indices 2 to 5 give inX[3]. FitYValue becomes
                    // the sampled minimum.
                    FitXValue = inX[(firstMinIndex + lastMinIndex) / 2];
                    FitYValue = inY[firstMinIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same search and fit but drops the indices.
        /// </summary>
        public bool FitCurveMin(Double[] inX, Double[] inY, int length)
        {
            return FitCurveMin(inX, inY, length, out _, out _);
        }

        /// <summary>                    
        /// Fits a segment of data to a Second Order Polynomial to find the maximum.
        /// </summary>
        public bool FitCurveMax(Double[] inX, Double[] inY, int length, Double asymmetryOffset, out int firstMaxIndex, out int lastMaxIndex)
        {
            // There is no zero filter here. The first sample always seeds the maximum, so any
            // non-empty input reaches FitCurve, and only an empty array returns false.
            bool result = false;

            firstMaxIndex = -1;
            lastMaxIndex = -1;

            for (int i = 0; i < inY.GetLength(0); i++)
            {
                if ((firstMaxIndex == -1) || (inY[firstMaxIndex] < inY[i]))
                {
                    firstMaxIndex = i;
                    lastMaxIndex = i;
                    result = true;
                }
                else if (inY[firstMaxIndex] == inY[i])
                {
                    lastMaxIndex = i;
                }
            }

            if (result)
            {
                // asymmetryOffset is passed through here, so only the maximum search can set
                // AsymmetryFactor.
                result = FitCurve(inX, inY, firstMaxIndex, lastMaxIndex, length, asymmetryOffset, false);

                // See comment in FitCurveMin     
                if (result == false)
                {
                    FitXValue = inX[(firstMaxIndex + lastMaxIndex) / 2];
                    FitYValue = inY[firstMaxIndex];
                }
            }

            return result;
        }

        public bool FitCurveMax(Double[] inX, Double[] inY, int length, Double asymmetryOffset)
        {
            return FitCurveMax(inX, inY, length, asymmetryOffset, out _, out _);
        }
    }
}
