/*
 * Measures elapsed seconds between Start and Stop from performance counter readings, subtracting
 * the cost of one counter read. That cost is measured once, on the first construction, and shared
 * by all instances.
 */
using System;
using System.Runtime.CompilerServices;

namespace Agilent.Physics.Timing
{
    public class CodeTimer
    {
        #region private members
        private const int NUM_AVERAGES = 10;
        private static bool m_Initialized;
        private static long m_Overhead;

        private long m_Start;
        private long m_Stop;
        #endregion

        #region Constructors
        public CodeTimer()
        {
            if (!m_Initialized)
            {
                // Averages ten back-to-back reads; the integer division drops the fraction.
                for (int x = 0; x < NUM_AVERAGES; ++x)
                {
                    m_Start = TimeBase.TimeBaseCount;
                    m_Stop = TimeBase.TimeBaseCount;
                    m_Overhead += (m_Stop - m_Start);                    
                }
                m_Overhead /= NUM_AVERAGES;
                m_Initialized = true;
            }
            m_Start = m_Stop = 0;
        }
        #endregion

        #region Public Functions
        public void Start()
        {
           m_Start = TimeBase.TimeBaseCount;
        }

        public double Stop()
        {
            double delta = 0;
            m_Stop = TimeBase.TimeBaseCount;
            // Example: a frequency of 10,000,000, 10,050 counts elapsed and an overhead of 50 give
            // 0.001 s; anything under the overhead gives 0.
            if ((m_Stop - m_Start) < m_Overhead)
            {
                // this happens the first loop after initialized, which occurs because the jit
                // has not properly allocated for the timing function
                delta = 0;
            }
            else
            {
                delta = (double)((m_Stop - m_Start - m_Overhead)) / TimeBase.TimeBaseFreq;
            }
            return delta;
        }

        public double TimeAction(string title, Action action)
        {
            Start();
            action();
            return Stop();
        }
        #endregion
   }
}
