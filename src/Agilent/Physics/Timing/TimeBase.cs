/*
 * Exposes the Windows performance counter through the Kernel32 functions QueryPerformanceCounter
 * and QueryPerformanceFrequency. It provides a raw count and the counts per second used to turn
 * counts into seconds.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.Physics.Timing
{
    public static class TimeBase
    {
        #region DllImports
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);
        #endregion

        #region Constructors

        static TimeBase()
        {
            m_TimeBaseCount = m_TimeBaseFreq = 0;
        }
        #endregion

        #region Properties

        public static long TimeBaseCount
        {
            get
            {
                // Each read goes into a local, so threads reading at once each get their own count.
                // The return value of the call is ignored.
                long count;
                QueryPerformanceCounter(out count);
                return count;
            }
        }

        public static long TimeBaseFreq
        {
            get
            {
                #region Kernel dll import and property values
                // The frequency is read on first use and cached, since it stays fixed while the
                // system runs.
                if(!m_Initialized)
                {
                    QueryPerformanceFrequency(out m_TimeBaseFreq);
                    m_Initialized = true;
                }
                #endregion

                return m_TimeBaseFreq;
            }
        }

        #endregion
        #region Private Members
        // TimeBase
        private static Int64 m_TimeBaseCount;
        /// <summary>
        /// Counts per second; it stays 0 until TimeBaseFreq is first read.
        /// </summary>
        private static Int64 m_TimeBaseFreq;

        private static bool m_Initialized;
        #endregion

    }
}
