/*
 * Fits lines and polynomials to sampled data and locates the peak of a three-point parabola. Most
 * fits build a design matrix and multiply Mapack's Inverse by the y column, while LeastSquaresFit
 * forms the normal equations from power sums and calls Solve. The index-based LinearFit reports
 * its results per sample index, which Detrend subtracts in place. The parabola helpers assume
 * samples at x = -1, 0 and 1.
 */
using System;
using Mapack;
using Agilent.Common.MemoryManager;

namespace Agilent.Physics.AdvancedMath
{
    /// <summary>
    /// Performs Polynomial fits and other related actions
    /// </summary>
    public static class PolynomialFit
    {
        /// <summary>
        /// Performs a linear fit and sets values
        /// </summary>
        /// <param name="slope">Computed as unit of e / ( k - 1 )</param>
        /// <param name="offset">Y Offset</param>
        /// <param name="yIn">Y Values</param>
        public static void LinearFit(out double slope, out double offset, double[] yIn, int arrayOffset, int length)
        {
            // Maps the samples onto x from -1 to 1, whose sum is zero, so slope is just sxy / sx2.
            // The offset, the mean less one slope, is the fit at x = -1, which is index 0. Scaling
            // by step then gives slope per index. Example: y = 1, 2, 3 gives step 1, sx2 2, sxy 2,
            // slope 1 and offset 1, so the line is 1 + i. length must be at least 2 for step to be
            // finite.
            double step = 2.0 / (length - 1);
            double x = -1.0;

            double sy = 0.0;
            double sxy = 0.0;
            double sx2 = 0.0;

            for (int i = 0; i < length; i++)
            {
                double y = yIn[i + arrayOffset];

                sy += y;
                sx2 += x * x;
                sxy += x * y;
                x += step;
            }
            slope = sxy / sx2;
            offset = sy / length - slope;

            slope = slope * step;
        }

        /// <summary>
        /// Subtracts the fitted line offset + i * slope from each sample, with i counting from
        /// arrayOffset, so a straight line leaves all zeros.
        /// </summary>
        public static void Detrend(double[] yIn, int arrayOffset, int length)
        {
            double slope;
            double offset;

            LinearFit(out slope, out offset, yIn, arrayOffset, length);
            for (int i = 0; i < length; i++)
            {
                yIn[i + arrayOffset] = yIn[i + arrayOffset] - (i * slope + offset);
            }
        }

        public static void LinearFit(out double slope, out double offset, double[] xIn, double[] yIn)
        {
            // Column 0 holds x and column 1 a constant 1, so row 0 of the result is the slope and
            // row 1 the intercept.
            var x = new Matrix(xIn.Length, 2);
            var y = new Matrix(yIn.Length, 1);

            for (int i = 0; i < xIn.Length; ++i)
            {
                x[i, 0] = xIn[i];
                x[i, 1] = 1;
                y[i, 0] = yIn[i];
            }

            var result = x.Inverse * y;

            slope = result[0, 0];
            offset = result[1, 0];
        }

        /// <summary>
        /// Same fit, reading Count values from each segment's Offset; the loop runs over xIn.Count
        /// for both segments.
        /// </summary>
        public static void LinearFit(out double slope, out double offset,
                ArraySegment<double> xIn, ArraySegment<double> yIn)
        {
            var x = new Matrix(xIn.Count, 2);
            var y = new Matrix(yIn.Count, 1);

            for (int i = 0; i < xIn.Count; ++i)
            {
                x[i, 0] = xIn.Array[i + xIn.Offset];
                x[i, 1] = 1;
                y[i, 0] = yIn.Array[i + yIn.Offset];
            }

            var result = x.Inverse * y;

            slope = result[0, 0];
            offset = result[1, 0];
        }


        public static double[] Fit(int order, double[] xIn, double[] yIn)
        {
            // Column k holds x to the power k, so the returned coefficients run from the constant
            // term upward; order 2 and x = 2 give the row 1, 2, 4.
            var x = new Matrix(xIn.Length, order + 1);
            var y = new Matrix(yIn.Length, 1);
            
            for (int i = 0; i < xIn.Length; ++i)
            {
                x[i, 0] = 1.0;
                double xVal = xIn[i];
                double xPow = 1.0;
                for (int order_counter = 1; order_counter <= order; order_counter++)
                {
                    xPow *= xVal;
                    x[i,order_counter] = xPow;
                }
                y[i, 0] = yIn[i];
            }

            var result = x.Inverse * y;
            double[] resultValues = new double[order + 1];
            for (int i = 0; i <= order; ++i)
            {
                resultValues[i] = result[i, 0];
            }

            return resultValues;

        } // public static double[] Fit

        public static void ParabolicFit(double y0, double y1, double y2, out double a, out double b, out double c)
        {
            // Fits a x^2 + b x + c through (-1, y0), (0, y1) and (1, y2); for example 1, 2, 1
            // gives a = -1, b = 0, c = 2.
            c = y1;
            b = 0.5 * (y2 - y0);
            a = 0.5 * (y0 + y2) - y1;
        }

        public static double FindParabolicPeak(double y0, double y1, double y2)
        {
            double a, b, c;
            ParabolicFit(y0, y1, y2, out a, out b, out c);
            // double.Epsilon is the smallest positive double, so only zero or subnormal curvature
            // throws. The result is the vertex offset from the middle sample: 1, 3, 2 gives -0.5 /
            // -3, about 0.167.
            if (Math.Abs(a) < double.Epsilon)
            {
                throw new DivideByZeroException("y0, y1, and y2 are colinear.");
            }
            return (-b / (2 * a));
        }

        public static double[] LeastSquaresFit(Common.MemoryManager.ArraySegmentEx<double> x, Common.MemoryManager.ArraySegmentEx<double> y, int terms)
        {
            return (LeastSquaresFit(x, y, terms, 0));
        }

        public static double[] LeastSquaresFit(Common.MemoryManager.ArraySegmentEx<double> x, Common.MemoryManager.ArraySegmentEx<double> y, int terms, int start)
        {
            // Solves the normal equations, where matrix[p, i] is the sum of x^(p + i) and
            // resultOfMult[p] is the sum of y x^p. This gives coefficients from the constant term
            // upward. start shifts only where y is read.
            var matrix = new Matrix(terms, terms);
            var resultOfMult = new Matrix(terms, 1);

            double[] sums = new double[2 * terms];
            double[] c = new double[terms];

            double[] xLocalRef = x.InnerArray();
            int x_lower_local = x.InnerLowerBound;
            double[] yLocalRef = y.InnerArray();
            int y_lower_local = y.InnerLowerBound + start;

            // Calc SUMx^k
            for (int index = 0; index < x.Length; index++)
            {
                double val = 1.0;
                // sums[k] collects the sum of x^k for k from 1 to 2 * terms - 1; x = 1, 2 with
                // terms 2 gives 3, 5, 9, and sums[0] becomes the point count afterwards.
                for (int i = 1; i < 2 * terms; i++)
                {
                    val *= xLocalRef[x_lower_local + index];
                    sums[i] += val;
                }
            }

            sums[0] = x.Length;

            // Calc matrix
            for (int powIndex = 0; powIndex < terms; ++powIndex)
            {
                for (int i = 0; i < terms; ++i)
                {
                    matrix[powIndex, i] = sums[powIndex + i];
                }

                for (int index = 0; index < x.Length; index++)
                {
                    switch (powIndex)
                    {
                        case 0:
                            resultOfMult[powIndex, 0] += yLocalRef[y_lower_local + index];
                            break;
                        case 1:
                            resultOfMult[powIndex, 0] += yLocalRef[y_lower_local + index] * xLocalRef[x_lower_local + index];
                            break;
                        case 2:
                            resultOfMult[powIndex, 0] += yLocalRef[y_lower_local + index] * xLocalRef[x_lower_local + index] * xLocalRef[x_lower_local + index];
                            break;
                        case 3:
                            resultOfMult[powIndex, 0] += yLocalRef[y_lower_local + index] * xLocalRef[x_lower_local + index] * xLocalRef[x_lower_local + index] * xLocalRef[x_lower_local + index];
                            break;
                        default:
                            resultOfMult[powIndex, 0] += yLocalRef[y_lower_local + index] * BasicMath.MathFunctions.FastPow(xLocalRef[x_lower_local + index], powIndex);
                            break;
                    }
                }
            }
            try
            {
                // Solve for C
                Matrix result = matrix.Solve(resultOfMult);

                for (int i = 0; i < terms; i++)
                {
                    c[i] = result[i, 0];
                }
            }
            catch
            {
                // If we hang in solving the matrix caused by overflow or division to 0... force our values.
                for (int i = 0; i < terms; i++)
                {
                    // Any exception from Solve leaves the coefficients of the line y = x.
                    c[i] = 0;
                }
                c[1] = 1;   // Set to a default x/1 and not 0 in 0/0.
            }
            return c;
        }

        public static double SecondOrderLagrangeInterpolation(double[] xPoints, double[] yPoints, double x)
        {
            if ((xPoints == null) || (yPoints == null) 
            || (xPoints.Length != 3) || (yPoints.Length != 3))
                throw new ArgumentException("Interpolation array null or wrong length");

            // Lagrange form: each y is weighted by a quadratic that is 1 at its own x and 0 at the
            // other two, and equal x values divide by zero. Points (0, 0), (1, 1), (2, 4) at x = 3
            // give weights 1, -3, 3 and the value 9.
            return ((x - xPoints[1]) * (x - xPoints[2]) / ((xPoints[0] - xPoints[1]) * (xPoints[0] - xPoints[2])) * yPoints[0]
                 + (x - xPoints[0]) * (x - xPoints[2]) / ((xPoints[1] - xPoints[0]) * (xPoints[1] - xPoints[2])) * yPoints[1]
                 + (x - xPoints[0]) * (x - xPoints[1]) / ((xPoints[2] - xPoints[0]) * (xPoints[2] - xPoints[1])) * yPoints[2]);
        }

    } // public static class PolynomialFit
} // namespace Agilent.Physics.AdvancedMath
