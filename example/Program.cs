/*
 * Runs each library feature once and prints its result: a least-squares quadratic through five
 * points, the minimum of a two-variable bowl found by the simplex search, the band-noise
 * correction for a peak-detected trace, and a MAT-file holding the fit coefficients and the
 * resolution bandwidth, whose size is read back after Close.
 */
using System;
using System.IO;
using Agilent.Physics.AdvancedMath;
using Agilent.Physics.Logging;
using Keysight.Physics;

// A caller of the library: a polynomial fit, a minimum, a band-noise correction and a MAT-file.
class Program
{
    static void Main()
    {
        double[] x = { 0, 1, 2, 3, 4 };
        double[] y = { 1.0, 0.4, 0.9, 2.6, 4.9 };
        double[] c = PolynomialFit.Fit(2, x, y);
        Console.WriteLine("Fit coefficients (1, x, x^2): {0:F3}, {1:F3}, {2:F3}", c[0], c[1], c[2]);

        // The function is zero at (1, -2) and positive everywhere else, so that is the point the
        // search should report.
        DownhillSimplex.Point minimum = DownhillSimplex.FindMinimum((a, b) => (a - 1) * (a - 1) + 10 * (b + 2) * (b + 2), 0, 1, 0, 1);
        Console.WriteLine("Minimum at ({0:F4}, {1:F4})", minimum[0], minimum[1]);

        var trace = new BandNoise.TraceInfo
        {
            Rbw = 1e3, Vbw = 1e3, Span = 1e6, NumPoints = 1001, SweepTime = 0.01, AverCountNoLimit = 1,
            Detector = DetectorMode.Peak, AverageType = VBWAverageType.Log, IsSweep = true
        };
        Console.WriteLine("Peak detector band-noise correction: {0:F3} dB", new BandNoise().CalcCorrection(trace));

        string path = Path.Combine(Path.GetTempPath(), "example.mat");
        var maker = new MatlabFileMaker();
        maker.Open(path);
        maker.WriteArrayDouble("fit", c);
        maker.WriteDouble("rbw", trace.Rbw);
        maker.Close();
        Console.WriteLine("Wrote {0} ({1} bytes)", path, new FileInfo(path).Length);
    }
}
