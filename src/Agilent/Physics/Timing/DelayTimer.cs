/*
 * Tracks a one-shot deadline as a start count and a target performance-counter count, with equal
 * counts meaning no delay is pending. SetDelay sets both from the current count. DelayDone and
 * TimeLeft compare the current count against them and clear the delay once it has passed, so later
 * calls return at once. A target below the start marks a deadline past the counter's wraparound,
 * which the checks treat separately.
 */
using System;

using Agilent.Physics.Logging;

using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Agilent.Physics.Timing
{
    public class DelayTimer
    {
        #region Private Members

        private ulong m_StartCount;
        private ulong m_TargetCount;

        #endregion

        #region Public Properties

        /// <summary>
        /// MinDelay is one count; MaxDelay is the full ulong count range converted to seconds.
        /// </summary>
        public static double MinDelay
        {
            get { return CountToTime(1); }
        }

        public static double MaxDelay
        {
            get { return CountToTime(UInt64.MaxValue); }
        }

        #endregion

        #region Constructors

        public DelayTimer()
        {
            m_StartCount = m_TargetCount = 0;
        }

        public DelayTimer(double delay)
        {
            this.SetDelay(delay);
        }

        #endregion

        #region Functions
        public void SetDelay(double delay)
        {
            // The start count is read before clamping, and ulong addition wraps, so a target past
            // the counter's top ends up below the start. Example: a frequency of 10,000,000 and
            // 0.0015 s give 15,000 counts. A delay under one count leaves target equal to start,
            // which counts as already done.
            m_StartCount = (ulong)TimeBase.TimeBaseCount;

            if (delay < 0.0)
            {
                PhysicsTrace.Trace(TraceEventType.Warning, "DelayTimer.SetDelay() - Delay parameter cannot be negative. Delay will be set to 0.");

                delay = 0.0;
            }
            else if (delay > MaxDelay)
            {
                delay = MaxDelay;
            }

            m_TargetCount = this.m_StartCount + TimeToCount(delay);
        }

        public void ExtendDelay(double increment)
        {
            // The extension is added to the time remaining now, and the delay restarts from the
            // current count; a total of zero or less clears it.
            double newTimeLeft = increment + this.TimeLeft();

            if (newTimeLeft > 0.0)
            {
                this.SetDelay(newTimeLeft);
            }
            else
            {
                this.ClearDelay();
            }
        }

        public bool DelayDone()
        {
            bool delayInactive = true;

            if (m_TargetCount != m_StartCount)
            {
                ulong currentCount = (ulong)TimeBase.TimeBaseCount;

                // With a wrapped target, a count above the start means the counter has not wrapped
                // yet. After wrapping, the delay is done once the count reaches the target.
                if (m_TargetCount < m_StartCount) // Count rolled over
                {
                    if (currentCount > m_StartCount)
                    {
                        delayInactive = false;
                    }
                    else if (currentCount >= m_TargetCount)
                    {
                        delayInactive = true;
                        this.ClearDelay();
                    }
                    else
                    {
                        delayInactive = false;
                    }
                }
                else
                {
                    // A count below the start is taken as the counter having wrapped, which ends
                    // the delay.
                    if ((currentCount >= m_TargetCount) || (currentCount < m_StartCount))
                    {
                        delayInactive = true;
                        this.ClearDelay();
                    }
                    else
                    {
                        delayInactive = false;
                    }
                }
            }
            else
            {
                delayInactive = true;
            }

            return (delayInactive);
        }

        public double TimeLeft()
        {
            ulong countsLeft = 0;

            // Uses the same cases as DelayDone and also clears a finished delay, so reading it
            // changes state.
            if (m_TargetCount != m_StartCount)
            {
                ulong currentCount = (ulong)TimeBase.TimeBaseCount;

                if( m_TargetCount < m_StartCount ) // count has rolled over
                {
                    if( currentCount > m_StartCount )
                    {
                        // Counts up to the top of the range plus the counts after wrapping.
                        countsLeft = (UInt64.MaxValue - currentCount) + m_TargetCount;
                    }
                    else if( currentCount >= m_TargetCount )
                    {
                        this.ClearDelay();
                        countsLeft = 0u;
                    }
                    else
                    {
                        countsLeft = m_TargetCount - currentCount;
                    }
                }
                else
                {
                    if ((currentCount >= m_TargetCount) || (currentCount < m_StartCount))
                    {
                        this.ClearDelay();
                        countsLeft = 0;
                    }

                    else
                    {
                        countsLeft = m_TargetCount - currentCount;
                    }
                }
            }
            else
            {
                countsLeft = 0u;
            }
            return CountToTime(countsLeft);
        }
        #endregion

        #region Static Functions

        private static double CountToTime(ulong count)
        {
            return (double)count / TimeBase.TimeBaseFreq;
        }

        private static ulong TimeToCount(double seconds)
        {
            // Floor drops partial counts, so the delay is never longer than asked.
            return (ulong)Math.Floor(seconds * TimeBase.TimeBaseFreq);
        }

        #endregion

        #region Private Functions

        private void ClearDelay()
        {
            // Setting start equal to target marks the timer inactive.
            m_StartCount = m_TargetCount;
        }

        #endregion
    }
}
