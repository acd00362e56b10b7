/*
 * Computes a dB correction for a trace's noise reading from its detector, averaging type,
 * bandwidths and sweep or span settings. CalcCorrection picks a formula by detector. Peak and
 * negative-peak corrections use per-average-type constants from static tables with a sweep-time or
 * span term. The normal detector averages those two, and quasi-peak uses a fixed step chosen by
 * RBW. These four results are returned negated, and the average, sample and zero-span detectors
 * return constants. All inputs arrive in TraceInfo, and the class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;

namespace Keysight.Physics
{
    public class BandNoise
    {
        /// <summary>
        /// CalcCorrection only reads this object, so one instance can be changed and passed again
        /// between calls.
        /// </summary>
        public class TraceInfo
        {
            public double Rbw { get; set; }
            public double Vbw { get; set; }
            public DetectorMode Detector { get; set; }
            public VBWAverageType AverageType { get; set; }
            public bool IsSweep { get; set; }
            public double SweepTime { get; set; }
            public int AverCountNoLimit { get; set; }
            public double Span { get; set; }
            public int NumPoints { get; set; }

        }

        /// <summary>
        /// Sample and ZeroSpan look up this table by average type, and an average type not in it
        /// throws KeyNotFoundException. The Voltage and Power entries use the constants declared
        /// below, which are const and so are fixed before this initializer runs.
        /// </summary>
        private static Dictionary<VBWAverageType, double> m_CorrectionTable = new Dictionary<VBWAverageType, double>()
            {
                {VBWAverageType.Log, 2.506}, 
                {VBWAverageType.Voltage, EmiAverageCorrection },
                {VBWAverageType.Power, RmsAverageCorrection }
            };
        /// <summary>
        /// aMin is the floor inside the peak log term. With no averaging term, Log gives
        /// 10·log10(ln 1.75381) ≈ 10·log10(0.562) ≈ -2.5 dB.
        /// </summary>
        private static Dictionary<VBWAverageType, double> m_AMinTable = new Dictionary<VBWAverageType, double>()
            {
                {VBWAverageType.Log, 1.75381}, // effectively u_peak
                {VBWAverageType.Voltage, 2.71828},
                {VBWAverageType.Power, 2.19332}
            };
        /// <summary>
        /// bMin appears in 1 - 1/(2(bMin + t)). Every entry is above 0.5, which keeps that term
        /// between 0 and 1, so the outer logs are defined.
        /// </summary>
        private static Dictionary<VBWAverageType, double> m_BMinTable = new Dictionary<VBWAverageType, double>()
            {
                {VBWAverageType.Log, 1.16365},  // effectively u_negpeak
                {VBWAverageType.Voltage, 0.79099},
                {VBWAverageType.Power, 0.919}
            };
        private const double RmsAverageCorrection = 0.0;
        private const double EmiAverageCorrection = 1.049;


        /// <summary>
        /// Any detector not named in the switch returns 0.0.
        /// </summary>
        public double CalcCorrection(TraceInfo traceInfo)
        {
            double retVal = 0.0;

            switch (traceInfo.Detector)
            {
                case DetectorMode.Peak:
                    // Factors of 1 and 1 leave sweep time and span unscaled. The normal detector
                    // passes 2 for one of them.
                    retVal = -CalcPeakDetectorCorrection(traceInfo, 1, 1);
                    break;
                case DetectorMode.NegativePeak:
                    retVal = -CalcNegPeakDetectorCorrection(traceInfo);
                    break;
                case DetectorMode.NormalDetector:
                    retVal = -CalcNormalDetectorCorrection(traceInfo);
                    break;
                case DetectorMode.QuasiPeak:
                    retVal = -CalcQuasiPeakDetectorCorrection(traceInfo);
                    break;
                case DetectorMode.EmiAverage:
                    // EmiAverage and RmsAverage return their constants without negation.
                    retVal = EmiAverageCorrection;
                    break;
                case DetectorMode.RmsAverage:
                    retVal = RmsAverageCorrection;
                    break;
                case DetectorMode.Sample:
                case DetectorMode.ZeroSpan:
                    // For Voltage and Power this yields the same values as the EmiAverage and
                    // RmsAverage cases above.
                    retVal = m_CorrectionTable[traceInfo.AverageType];
                    break;
            }

            return retVal;
        }

        private double CalcPeakDetectorCorrection(TraceInfo traceInfo, int swpTimeFactor, int spanFactor)
        {
            double retVal = 0.0;
            double aMin = m_AMinTable[traceInfo.AverageType];
            // For example, a swept trace with bwx 1000, sweep time 0.1 s, 1 average and 101 points
            // gives 1000·0.1/100 = 1. Log then gives 10·log10(ln 2.75381) ≈ 0.06 dB.
            if (traceInfo.IsSweep)
            {
                double bwx = CalcBWx(traceInfo);
                double swpTimeAvg = swpTimeFactor * traceInfo.SweepTime * traceInfo.AverCountNoLimit;
                // Math.Max(1, NumPoints - 1) keeps the divisor at least 1, so one point or fewer
                // counts as one interval.
                retVal = 10 * Math.Log10(Math.Log(aMin + (bwx * swpTimeAvg / Math.Max(1, traceInfo.NumPoints - 1))));
            }
            else
            {
                // For a non-swept trace, span per point in RBW units, scaled by 1.35 and navg,
                // takes the place of the bandwidth-time product.
                double navg = CalcNavg(traceInfo.Rbw, traceInfo.Vbw);
                double spanAvg = spanFactor * traceInfo.Span;
                retVal = 10 * Math.Log10(Math.Log(aMin + (1.35 * spanAvg * navg / (traceInfo.Rbw * Math.Max(1, traceInfo.NumPoints - 1)))));
            }

            return retVal;
        }

        private double CalcNegPeakDetectorCorrection(TraceInfo traceInfo)
        {
            double retVal = 0.0;
            double bMin = m_BMinTable[traceInfo.AverageType];
            if (traceInfo.IsSweep)
            {
                double bwx = CalcBWx(traceInfo);
                // -ln of a value below 1 is positive, so log10 is defined. A longer averaging time
                // pushes the inner term toward 1 and the correction toward more negative dB.
                retVal = 10 * Math.Log10(-Math.Log(1.0 - (1.0 / (2.0 * (bMin + ((bwx * traceInfo.SweepTime * traceInfo.AverCountNoLimit) / Math.Max(1, traceInfo.NumPoints - 1)))))));
            }
            else
            {
                double rbwx = traceInfo.Rbw;
                double navg = CalcNavg(traceInfo.Rbw, traceInfo.Vbw);
                double span = traceInfo.Span;
                retVal = 10 * Math.Log10(-Math.Log(1.0 - (1.0 / (2.0 * (bMin + ((1.35 * span * navg) / (rbwx * Math.Max(1, traceInfo.NumPoints - 1))))))));
            }
            return retVal;
        }

        /// <summary>
        /// For the peak part, swept traces double the sweep-time factor and non-swept traces double
        /// the span factor. The negative-peak part uses unscaled values.
        /// </summary>
        private double CalcNormalDetectorCorrection(TraceInfo traceInfo)
        {
            double correction = 0.0;
            double peakCorrection = 0.0;
            double negPeakCorrection = CalcNegPeakDetectorCorrection(traceInfo);
            if (traceInfo.IsSweep)
            {
                peakCorrection = CalcPeakDetectorCorrection(traceInfo, 2, 1);
            }
            else
            {
                peakCorrection = CalcPeakDetectorCorrection(traceInfo, 1, 2);
            }

            // The peak and negative-peak corrections are combined in the domain that matches the
            // averaging type: a power mean for Power, a dB mean for Log, and a voltage mean for
            // Voltage.
            if (traceInfo.AverageType == VBWAverageType.Power)
            {
                // For example, peak 3 dB and negative-peak -3 dB average in power as (1.995 +
                // 0.501)/2 = 1.248, which is about 0.96 dB. Log mode gives 0 dB for the same pair.
                correction = 10 * Math.Log10((Math.Pow(10, peakCorrection / 10) + Math.Pow(10, negPeakCorrection / 10)) / 2);
            }
            else if (traceInfo.AverageType == VBWAverageType.Log)
            {
                correction = (peakCorrection + negPeakCorrection) / 2;
            }
            else if (traceInfo.AverageType == VBWAverageType.Voltage)
            {
                correction = 20 * Math.Log10((Math.Pow(10, peakCorrection / 20) + Math.Pow(10, negPeakCorrection / 20)) / 2);
            }
            return correction;
        }

        private double CalcQuasiPeakDetectorCorrection(TraceInfo traceInfo)
        {
            double rbw = traceInfo.Rbw;
            // Picks one of three fixed values by RBW band: below 1410, 1410 through 70700
            // inclusive, and above 70700. For example, an RBW of exactly 70700 gives 5.749.
            if (rbw < 1410)
            {
                return 2.858;
            }
            else if (rbw <= 70700)
            {
                return 5.749;
            }
            else
            {
                return 6.77;
            }
        }

        private double CalcBWx(TraceInfo traceInfo)
        {
            double PEAK_3_6dB_REL_RES_BW = 1.499;
            double rbwx = traceInfo.Rbw;
            double vbwx = traceInfo.Vbw;
            // Adds the reciprocals of the RBW term 2π·1.499·rbw and the video term vbw·π/2 in
            // quadrature, so the smaller of the two bandwidths dominates.
            return 1.0 / Math.Sqrt(1.0 / Math.Pow((2.0 * Math.PI * PEAK_3_6dB_REL_RES_BW * rbwx), 2.0) +
              1.0 / Math.Pow((vbwx * Math.PI / 2.0), 2.0));
        }

        private double CalcNavg(double rbwx, double vbw)
        {
            // The cast truncates, so the result is a whole count. For example, rbw 1000 and vbw
            // 1000 give 1.68, which becomes 1, while vbw 100 gives 5.1, which becomes 5.
            return (int)(1.3 + 0.38 * rbwx / vbw);
        }

    }
}
