using System;
using Agilent.Physics;

namespace Keysight.Physics
{
    public class AutoExcursionThreshold
    {
        protected const double HalfPi = Math.PI/2.0;
        protected BandNoise m_bandNoise;

        private static double m_root2 = Math.Sqrt(2.0);


        public AutoExcursionThreshold()
        {
            m_bandNoise = new BandNoise();
        }

        /// <summary>
        /// Returns the excursion threshold for one trace setup. An nAvg of zero or less is treated
        /// as 1 so that the square-root denominators stay at or above 1. A detector that is not
        /// handled here, for example EmiAverage, throws ArgumentException.
        /// </summary>
        public double AutoExcursion(double rbw, double vbw, double span, VBWAverageType a, int nAvg, DetectorMode det,
            double sweepTime, int numPoints, ImageProtectedTraceMode writeMode, bool isSweep)
        {
            nAvg = Math.Max(1, nAvg);

            switch (det)
            {
                case DetectorMode.Sample:
                case DetectorMode.SampleBlank:
                    // SampleBlank is treated as Sample. This also selects the worst-case branch
                    // below when there is no sweep.
                    return AutoExcursionSampleAvgDet(rbw, vbw, span, a, nAvg, DetectorMode.Sample, sweepTime, numPoints, writeMode, isSweep);
                case DetectorMode.NegativePeak:
                    return AutoExcursionNegPeak(rbw, vbw, span, a, nAvg, sweepTime, numPoints, writeMode, isSweep);
                case DetectorMode.NormalDetector:
                    return AutoExcursionNormalDet(rbw, vbw, span, a, nAvg, sweepTime, numPoints, writeMode, isSweep);
                case DetectorMode.Peak:
                case DetectorMode.RmsCispr:
                case DetectorMode.EmiPeak:
                    return AutoExcursionPeakDet(rbw, vbw, span, a, nAvg, sweepTime, numPoints,
                                writeMode, isSweep);
                case DetectorMode.QuasiPeak:
                    return 1.0;
                case DetectorMode.RmsAverage:
                    return 1.0;
                case DetectorMode.ZeroSpan:
                    return AutoExcursionSampleAvgDet(rbw, vbw, span, a, nAvg, DetectorMode.ZeroSpan, sweepTime, numPoints,
                       writeMode, isSweep);
            }
            throw new ArgumentException();
        }

        #region Sample, Normal
        /// <summary>
        /// Threshold is 3·√2·sigma. For example, sigma = 1 dB gives about 4.24 dB.
        /// </summary>
        protected double AutoExcursionSampleAvgDet(double rbw, double vbw, double span, VBWAverageType a, int nAvg,
            DetectorMode det, double sweepTime, int numPoints,  ImageProtectedTraceMode writeMode, bool isSweep)
        {
            double s;
            if (det == DetectorMode.Sample && !isSweep)
            {
                // Rohde & Schwarz uses worst case assumptions in order to accelerate 
                // these calculations.  Basically, if the RBW is much smaller than the 
                // span, then the averaged detector sigma is very close to that of a 
                // the peak detector sigma.
                double worstCaseSigma = AvgTypeSigma(a) * Math.Sqrt(2.0 / (1.0 + span / rbw / (numPoints - 1)));

                double simpleSigma = SingleTraceSigma(rbw, vbw, a, DetectorMode.ZeroSpan, sweepTime, numPoints);
                s = Math.Min(worstCaseSigma, simpleSigma) / DenomCalc(nAvg, writeMode);
            }
            else
            {
                s = AveragedSigma(rbw, vbw, a, nAvg, det, sweepTime, numPoints, writeMode);
            }
            return 3.0 * m_root2 * s;   // Always using 99.97% confidence level.
        }

        /// <summary>
        /// In swept mode the effective video bandwidth combines the bin rate and the VBW in
        /// quadrature. The result is 8·sigma, scaled down by the averaging denominator. Without a
        /// sweep, only span, RBW and point count matter, and nAvg has no effect.
        /// </summary>
        protected double AutoExcursionPeakDet(double rbw, double vbw, double span, VBWAverageType a, int nAvg, double sweepTime, int numPoints,
            ImageProtectedTraceMode writeMode, bool isSweep)
        {
            if (isSweep)
            {
                // Requires numPoints > 1. With one point this divides by zero and gives an
                // infinite bandwidth.
                double windowTime = sweepTime / (numPoints - 1);
                double swpEquivBw = 1.0 / windowTime;
                double detBw = vbw;
                double eCombinedVideoBandwidth = 1.0 / Math.Sqrt((1.0 / (swpEquivBw * swpEquivBw)) + (1.0 / (detBw * detBw)));
                double eEnv = EnvelopeBandwidth(rbw);
                double sigma = AvgTypeSigma(a) / Math.Sqrt(1.0 + (eEnv / eCombinedVideoBandwidth));
                return 8 * sigma / DenomCalc(nAvg, writeMode);
            }
            else
            {
                double dtsc = 1.83;  // Decay to stop condition
                // phi is the bin width in units of the RBW decay-to-stop. For example, span 1 MHz,
                // 1001 points and RBW 1.83 kHz gives phi = 1 and a threshold of 3·2^0.25 ≈ 3.57.
                double phi = span / (numPoints - 1) / (rbw / dtsc);
                return 3.0 * Math.Sqrt(Math.Sqrt(1 + phi));  // Same sigma for quad/lin
            }
        }

        protected double AutoExcursionNegPeak(double rbw, double vbw, double span, VBWAverageType a, int nAvg, double sweepTime, int numPoints,
            ImageProtectedTraceMode writeMode, bool isSweep)
        {
            // These numbers fall straight out of the theory in SeAN in the Oct 9th 2013 threshold document.
            // The EMI 3-sigma actually causes flat 3-sigma since CalcCorrection for EMI doesn't depend on nAvg
            return DeltaExcursionCalc(rbw, vbw, span, sweepTime, a, nAvg, numPoints, isSweep, 1.0);
        }

        protected double AutoExcursionNormalDet(double rbw, double vbw, double span, VBWAverageType a, int nAvg, double sweepTime, int numPoints,
            ImageProtectedTraceMode writeMode, bool isSweep)
        {
            // DeltaExcursionCalc equals (PeakCorrection_at_N_avgs - NegPeakCorrection) based on theory in SeAN Oct 9 2013 threshold document
            // The *1.5 factor generates the curious result that normal detector at nAvg avgs is 
            // the same as the negative peak threshold scaled by 3 / (1+3*sigma_det(1)).
            // This is critical for the RBW-varying behavior of the normal detector to look correct. 
            return DeltaExcursionCalc(rbw, vbw, span, sweepTime, a, nAvg, numPoints, isSweep, 1.5);
        }
        #endregion

        #region Calculation helpers
        /// <summary>
        /// Single-trace sigma for each VBW averaging type. Any other value throws
        /// ArgumentException.
        /// </summary>
        protected static double AvgTypeSigma(VBWAverageType avgType)
        {
            switch (avgType)
            {
                case VBWAverageType.Log:
                    return 5.56;
                case VBWAverageType.Voltage:
                    return 4.4;
                case VBWAverageType.Power:
                    return 4.9;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Sample uses the bin rate (points - 1)/sweepTime. Every other detector uses the
        /// equivalent noise bandwidth of a one-pole VBW filter, which is π/2 times the VBW.
        /// </summary>
        protected static double DetectionBandwidth(double vbw, DetectorMode det, double sweepTime, int numPoints)
        {
            if (det == DetectorMode.Sample)
            {
                return 1.0 / (sweepTime / (numPoints - 1));
            }
            else
            {
                return HalfPi * vbw; // 1-pole
            }
        }


        protected static double SingleTraceSigma(double rbw, double vbw, VBWAverageType a, DetectorMode det, double sweepTime, int numPoints)
        {
            double sigma = AvgTypeSigma(a);
            double eEnv = EnvelopeBandwidth(rbw);
            double detectionBw = DetectionBandwidth(vbw, det, sweepTime, numPoints);
            double value = sigma / Math.Sqrt(1.0 + (eEnv / detectionBw));
            return value;
        }

        /// <summary>
        /// Sigma reduction from averaging for each trace mode. For example, nAvg = 16 gives 4 for
        /// SampleAverage, 2 for SampleAverage2 and about 1.41 for SampleAverage4. Other modes
        /// throw.
        /// </summary>
        private static double DenomCalc(int nAvg, ImageProtectedTraceMode ttype)
        {
            switch (ttype)
            {
                case ImageProtectedTraceMode.FIRmsThreeFourthSampleAverage:
                    return 1;
                case ImageProtectedTraceMode.SampleAverage:
                    return Math.Sqrt(nAvg);
                case ImageProtectedTraceMode.SampleAverage2:
                    // ASSUMPTION:  This corresponds to multiple internal averages of 
                    // sqrt(SampleAverage) each type of average is in GEN-18036 charts
                    return Math.Sqrt(Math.Sqrt(nAvg));
                case ImageProtectedTraceMode.SampleAverage4:
                    return Math.Sqrt( Math.Sqrt( Math.Sqrt(nAvg) ) );
                default:
                    throw new ArgumentException();

            }
        }

        protected static double AveragedSigma(double rbw, double vbw, VBWAverageType a, int nAvg, DetectorMode det, double sweepTime, int numPoints,
            ImageProtectedTraceMode ttype)
        {
            double single = SingleTraceSigma(rbw, vbw, a, det, sweepTime, numPoints);
            double denom = DenomCalc(nAvg, ttype);
            return single / denom;
        }

        protected static double EnvelopeBandwidth(double rbw)
        {
            return 0.53 * rbw;
        }
        #endregion

        /// <summary>
        /// Returns (peak correction - negative-peak correction) × deltaMultiplier: how far the peak
        /// detector reads above the negative peak. CalcCorrection returns both corrections negated,
        /// so its negative-peak value comes first. Both calls use the same TraceInfo, and only the
        /// detector changes between them.
        /// </summary>
        private double DeltaExcursionCalc(double rbw, double vbw, double span, double sweepTime, VBWAverageType a, int nAvg, int numPoints, bool isSweep, 
            double deltaMultiplier)
        {
            BandNoise.TraceInfo traceInfo = new BandNoise.TraceInfo();
            traceInfo.Rbw = rbw;
            traceInfo.Vbw = vbw;
            traceInfo.Detector = DetectorMode.Peak;  // To be consistent w/ MeasUI
            traceInfo.AverageType = a;
            traceInfo.IsSweep = isSweep;
            traceInfo.SweepTime = sweepTime;
            traceInfo.AverCountNoLimit = nAvg;
            traceInfo.Span = span;
            traceInfo.NumPoints = numPoints;
            double peakN = m_bandNoise.CalcCorrection(traceInfo);

            traceInfo.Detector = DetectorMode.NegativePeak;
            double negPeak = m_bandNoise.CalcCorrection(traceInfo);
            return (negPeak - peakN) * deltaMultiplier;
        }
    }
}
