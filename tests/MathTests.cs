/*
 * Checks the numeric helpers on hand-worked cases. These cover least-squares line and polynomial
 * fits with detrending, parabola fitting and peak finding, Lagrange interpolation, the downhill
 * simplex minimiser with limits and a stop callback, integer logarithms, and small integer and
 * interpolation functions. Expected values are either traced by hand or compared with Math
 * functions within stated tolerances. The segment test draws arrays from MemoryManager and clears
 * every thread segment in finally, so the segments are cleared even when an assertion fails.
 * Tolerance lets Assert.Equal compare whole sequences element by element.
 */
using System;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.AdvancedMath;
using Agilent.Physics.BasicMath;
using Xunit;

public class MathTests
{
    [Fact]
    public void LinearFitOverIndicesAndDetrend()
    {
        double[] y = { 9, 1, 3, 5, 9 };
        double slope, offset;
        // With 1 and 3 the fit uses y[1..3] = 1, 3, 5 against x = 0, 1, 2, counted from the first
        // element used. That gives slope 2 and offset 1, and the 9s outside are ignored.
        PolynomialFit.LinearFit(out slope, out offset, y, 1, 3);
        Assert.Equal(2, slope, 12);
        Assert.Equal(1, offset, 12);

        double[] bump = { 7, 0, 1, 0 };
        PolynomialFit.Detrend(bump, 1, 3);
        Assert.Equal(new[] { 7, -1.0 / 3, 2.0 / 3, -1.0 / 3 }, bump, new Tolerance(1e-12));
    }

    [Fact]
    public void LinearFitAndPolynomialFitAreLeastSquares()
    {
        double slope, offset;
        // By hand: mean x is 1.5 and mean y is 2.75. Σ(x−1.5)(y−2.75) = 5.5 and Σ(x−1.5)² = 5, so
        // slope = 1.1 and offset = 2.75 − 1.1·1.5 = 1.1.
        PolynomialFit.LinearFit(out slope, out offset, new double[] { 0, 1, 2, 3 }, new double[] { 1, 3, 2, 5 });
        Assert.Equal(1.1, slope, 10);
        Assert.Equal(1.1, offset, 10);

        // Only each segment's window is read: x gives 0..3 and y gives 1, 3, 5, 7, so the -5
        // entries outside never count.
        var x = new ArraySegment<double>(new double[] { -5, 0, 1, 2, 3 }, 1, 4);
        var y = new ArraySegment<double>(new double[] { -5, -5, 1, 3, 5, 7 }, 2, 4);
        PolynomialFit.LinearFit(out slope, out offset, x, y);
        Assert.Equal(2, slope, 10);
        Assert.Equal(1, offset, 10);

        double[] xs = { 0, 1, 2, 3, 4 };
        double[] ys = Array.ConvertAll(xs, v => 1 - 2 * v + 0.5 * v * v);
        // The data lie exactly on 1 − 2x + 0.5x², and Fit returns the coefficients lowest order
        // first.
        Assert.Equal(new[] { 1, -2, 0.5 }, PolynomialFit.Fit(2, xs, ys), new Tolerance(1e-9));
    }

    [Fact]
    public void ParabolaPeakAndLagrange()
    {
        double a, b, c;
        // The three values fit samples at x = -1, 0, 1. From c = 3 and a ± b + 3 = 1 follow a = -2
        // and b = 0.
        PolynomialFit.ParabolicFit(1, 3, 1, out a, out b, out c);
        Assert.Equal(new[] { -2.0, 0, 3 }, new[] { a, b, c });
        // From 1, 4, 3 the curvature is (1+3)/2 − 4 = -2 and the slope term is 1, so the peak lies
        // at 1/(2·2) = 0.25 from the middle sample. The collinear 1, 2, 3 has no curvature and
        // throws DivideByZeroException.
        Assert.Equal(0.25, PolynomialFit.FindParabolicPeak(1, 4, 3));
        Assert.Throws<DivideByZeroException>(() => PolynomialFit.FindParabolicPeak(1, 2, 3));

        // The parabola through (0,0), (1,1) and (2,4) is x², so extrapolating to 3 gives 9.
        // Unequal lengths or a null y array throw ArgumentException.
        Assert.Equal(9, PolynomialFit.SecondOrderLagrangeInterpolation(new double[] { 0, 1, 2 }, new double[] { 0, 1, 4 }, 3), 12);
        Assert.Throws<ArgumentException>(() => PolynomialFit.SecondOrderLagrangeInterpolation(new double[] { 0, 1 }, new double[] { 0, 1, 4 }, 3));
        Assert.Throws<ArgumentException>(() => PolynomialFit.SecondOrderLagrangeInterpolation(new double[] { 0, 1, 2 }, null, 3));
    }

    [Fact]
    public void LeastSquaresFitOnManagedSegments()
    {
        try
        {
            ArraySegmentEx<double> x = MemoryManager.GetSegmentDouble(10);
            ArraySegmentEx<double> y = MemoryManager.GetSegmentDouble(12);
            for (int i = 0; i < 10; i++)
            {
                // A managed segment is a window into InnerArray that starts at InnerLowerBound, so
                // writes are offset by it.
                x.InnerArray()[x.InnerLowerBound + i] = i;
                // y is read from start 2 on.
                y.InnerArray()[y.InnerLowerBound + 2 + i] = 2 + 3 * i - 0.5 * i * i + 0.25 * Math.Pow(i, 4);
            }
            // Five coefficients, lowest order first, recover the quartic written into y, including
            // its zero cubic term.
            Assert.Equal(new[] { 2, 3, -0.5, 0, 0.25 }, PolynomialFit.LeastSquaresFit(x, y, 5, 2), new Tolerance(1e-6));

            // Every x the same: the normal equations are singular and the fit falls back to x/1.
            ArraySegmentEx<double> flat = MemoryManager.GetSegmentDouble(4);
            for (int i = 0; i < 4; i++)
            {
                flat.InnerArray()[flat.InnerLowerBound + i] = 1;
            }
            Assert.Equal(new double[] { 0, 1, 0 }, PolynomialFit.LeastSquaresFit(flat, flat, 3));
        }
        finally
        {
            MemoryManager.ClearAllThreadSegments();
        }
    }

    [Fact]
    public void DownhillSimplexFindsMinima()
    {
        // A narrow valley needs the contraction to step towards the worst vertex.
        DownhillSimplex.Point p = DownhillSimplex.FindMinimum((a, b) => (a - 1) * (a - 1) + 1000 * (b - 2) * (b - 2), 0, 1, 0, 1);
        Assert.Equal(1, p[0], 5);
        Assert.Equal(2, p[1], 5);

        // Rosenbrock's curved valley, started from its usual point (-1.2, 1) with a step of 0.5
        // for each coordinate; three decimal places are checked here.
        p = DownhillSimplex.FindMinimum((a, b) => 100 * Math.Pow(b - a * a, 2) + Math.Pow(1 - a, 2), -1.2, 0.5, 1, 0.5);
        Assert.Equal(1, p[0], 3);
        Assert.Equal(1, p[1], 3);

        // The limits keep every evaluated point inside them, and the minimum sits on the edge.
        double lowestA = double.MaxValue, highestA = double.MinValue;
        p = DownhillSimplex.FindMinimum((a, b) => { lowestA = Math.Min(lowestA, a); highestA = Math.Max(highestA, a); return (a - 3) * (a - 3) + b * b; },
            new DownhillSimplex.Variable(1, 0.5, 0, 2), new DownhillSimplex.Variable(1, 0.5));
        // (a − 3)² is lowest at 3, so with a limited to 0..2 the minimum is the upper edge, 2.
        Assert.Equal(2, p[0], 4);
        Assert.True(lowestA >= 0 && highestA <= 2);
        p = DownhillSimplex.FindMinimum((a, b, c) => (a - 5) * (a - 5) + (b + 1) * (b + 1) + (c - 0.5) * (c - 0.5),
            new DownhillSimplex.Variable(1, 0.3, 0, 2), new DownhillSimplex.Variable(0, 1), new DownhillSimplex.Variable(2, 0.5, 1, 3));
        // a is held at its upper limit 2, and b is free and reaches -1. c's best value, 0.5, lies
        // below its lower limit, so c stops at 1.
        Assert.Equal(new double[] { 2, -1, 1 }, new[] { p[0], p[1], p[2] }, new Tolerance(1e-4));

        int steps = 0;
        // The callback runs once per step and ends the search when it returns true, here on the
        // fifth call.
        DownhillSimplex.FindMinimum((a, b) => a * a + b * b, s => ++steps == 5, 10, 1, 10, 1);
        Assert.Equal(5, steps);
        // Stopped after one step, it still returns the lowest vertex: the expanded point 0.
        Assert.Equal(0, DownhillSimplex.FindMinimum(pt => pt[0] * pt[0], s => true, new[] { new DownhillSimplex.Variable(2, 1) })[0]);
    }

    [Fact]
    public void DownhillSimplexOverloadsMapEveryArgument()
    {
        Func<double, double, double> sq = (v, m) => (v - m) * (v - m);
        DownhillSimplex.Variable v0 = new DownhillSimplex.Variable(0, 1);
        // Each overload gets a target of i + 1 for coordinate i, so a dropped or swapped argument
        // moves some coordinate off its value.
        DownhillSimplex.Point[] found =
        {
            DownhillSimplex.FindMinimum((a, b, c) => sq(a, 1) + sq(b, 2) + sq(c, 3), 0, 1, 0, 1, 0, 1),
            DownhillSimplex.FindMinimum((a, b, c) => sq(a, 1) + sq(b, 2) + sq(c, 3), v0, v0, v0),
            DownhillSimplex.FindMinimum((a, b, c, d) => sq(a, 1) + sq(b, 2) + sq(c, 3) + sq(d, 4), 0, 1, 0, 1, 0, 1, 0, 1),
            DownhillSimplex.FindMinimum((a, b, c, d) => sq(a, 1) + sq(b, 2) + sq(c, 3) + sq(d, 4), v0, v0, v0, v0),
            DownhillSimplex.FindMinimum((a, b, c, d, e) => sq(a, 1) + sq(b, 2) + sq(c, 3) + sq(d, 4) + sq(e, 5), 0, 1, 0, 1, 0, 1, 0, 1, 0, 1),
            DownhillSimplex.FindMinimum((a, b, c, d, e) => sq(a, 1) + sq(b, 2) + sq(c, 3) + sq(d, 4) + sq(e, 5), v0, v0, v0, v0, v0),
            DownhillSimplex.FindMinimum((a, b, c, d, e, f) => sq(a, 1) + sq(b, 2) + sq(c, 3) + sq(d, 4) + sq(e, 5) + sq(f, 6), 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1),
            DownhillSimplex.FindMinimum((a, b, c, d, e, f) => sq(a, 1) + sq(b, 2) + sq(c, 3) + sq(d, 4) + sq(e, 5) + sq(f, 6), v0, v0, v0, v0, v0, v0),
            DownhillSimplex.FindMinimum(pt => sq(pt[0], 1) + sq(pt[1], 2), new[] { v0, v0 })
        };
        foreach (DownhillSimplex.Point p in found)
        {
            for (int i = 0; i < p.Length; i++)
            {
                Assert.Equal(i + 1, p[i], 3);
            }
        }

        // The total sum of squares is taken about the mean: for 1, 2, 3 the mean 2 leaves 1 + 0 +
        // 1 = 2, and an empty array gives 0.
        Assert.Equal(2, DownhillSimplex.CalculateTotalSumOfSquares(new double[] { 1, 2, 3 }));
        Assert.Equal(0, DownhillSimplex.CalculateTotalSumOfSquares(new double[0]));
    }

    [Fact]
    public void IntLogFollowsLog10()
    {
        // 16383 and 16384 sit on either side of 2^14, and the maximum values test the top of each
        // range. Log10_20 may stray twenty times as far as Log10.
        foreach (uint v in new uint[] { 1, 7, 1000, 16383, 16384, 123456789, uint.MaxValue })
        {
            Assert.InRange(IntLog.Log10(v) - Math.Log10(v), -1e-4, 1e-4);
            Assert.InRange(IntLog.Log10_20(v) - 20 * Math.Log10(v), -2e-3, 2e-3);
        }
        foreach (ulong v in new ulong[] { 1, 300, 1UL << 40, 999999999999999999, ulong.MaxValue })
        {
            Assert.InRange(IntLog.Log10(v) - Math.Log10(v), -1e-4, 1e-4);
            Assert.InRange(IntLog.Log10_20(v) - 20 * Math.Log10(v), -2e-3, 2e-3);
        }
        // Zero gives 0 rather than the negative infinity of Math.Log10.
        Assert.Equal(0, IntLog.Log10(0u));
        Assert.Equal(0, IntLog.Log10_20(0UL));
    }

    [Fact]
    public void MathFunctionsRules()
    {
        // 10 lies midway between 8 and 12 and rounds up to 12. An exact multiple stays as it is,
        // and a multiple of 0 gives 0.
        Assert.Equal(12u, MathFunctions.RoundToNearestMultiple(10, 4));
        Assert.Equal(8u, MathFunctions.RoundToNearestMultiple(8, 4));
        Assert.Equal(0u, MathFunctions.RoundToNearestMultiple(8, 0));
        Assert.Equal(1024, MathFunctions.FastPow(2, 10));
        Assert.Equal(-243, MathFunctions.FastPow(-3, 5));
        Assert.Equal(1, MathFunctions.FastPow(5, -2));
        Assert.Equal(3, MathFunctions.logTwo(8), 12);
        Assert.Equal(2, MathFunctions.Bound(1, 2, 5));
        Assert.Equal(5, MathFunctions.Bound(9, 2, 5));
        Assert.Equal(3.5, MathFunctions.Bound(3.5, 2.0, 5.0));
        Assert.Equal(6, MathFunctions.GCD(12, 18));
        Assert.Equal(7, MathFunctions.GCD(7, 0));
        // Sinc(0.5) = 2/π means Sinc(x) is sin(πx)/(πx), with the limit 1 at zero.
        Assert.Equal(1, MathFunctions.Sinc(0));
        Assert.Equal(2 / Math.PI, MathFunctions.Sinc(0.5), 12);
        // The arguments run xa, ya, xb, yb, x: the line through (0,0) and (2,4) gives 2 at x = 1.
        Assert.Equal(2, MathFunctions.LinearInterpolate(0, 0, 2, 4, 1), 12);
        // Equal x values: xa is moved by 0.01 so that the slope stays finite.
        Assert.Equal(2, MathFunctions.LinearInterpolate(1, 1, 1, 2, 1), 12);
    }
}

/// <summary>
/// Compares doubles within an absolute tolerance for sequence assertions. GetHashCode is 0 for
/// every value, because values counted as equal must hash alike.
/// </summary>
class Tolerance : System.Collections.Generic.IEqualityComparer<double>
{
    private readonly double m_Tolerance;
    public Tolerance(double tolerance) { m_Tolerance = tolerance; }
    public bool Equals(double a, double b) { return Math.Abs(a - b) <= m_Tolerance; }
    public int GetHashCode(double a) { return 0; }
}
