/*
 * Blocks the calling thread for a given number of seconds, sleeping for most of the time and
 * spinning on a DelayTimer for the rest. Long delays are split into chunks no longer than MaxWait.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

using Agilent.Physics.Logging;

namespace Agilent.Physics.Timing
{
    public static class SystemTimer
    {
        public static Boolean Tarry(double delaySeconds)
        {
            if (delaySeconds > 0)
            {
                try
                {
                    double delay = 0;
                    DelayTimer delayTimer = new DelayTimer();

                    do
                    {
                        if (delaySeconds > MaxWait)
                        {
                            delay = MaxWait;
                        }
                        else
                        {
                            delay = delaySeconds;
                        }

                        // The timer is set before sleeping, so the sleep's truncation to whole
                        // milliseconds and any oversleep are not added to the delay. The spin then
                        // covers whatever the sleep left.
                        delayTimer.SetDelay(delay);
                        delaySeconds -= delay;

                        // Only Sleep for delay's > 10 ms
                        // Any less and thread switching overhead outweighs the benefit.
                        if (delay > .010)
                        {
                            Thread.Sleep((int)(delay * 1000.0));
                        }

                        do
                        { } while (!delayTimer.DelayDone());

                    } while (delaySeconds > 0);

                    return (true);
                }
                catch (Exception ex)
                {
                    // Any exception is logged, and the method returns false.
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, ex.Message);
                }

                return (false);
            }

            if (delaySeconds < 0)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Warning, "SystemTimer.Tarry() - Negative delay parameter specified");
                return (false);
            }

            // A zero delay returns true at once.
            return (true);
        }

        private static double MaxWait
        {
            get
            {
                // Keeps a chunk's millisecond count within int range for Thread.Sleep; otherwise
                // the chunk is just under Int32.MaxValue / 1000 seconds.
                if (Int32.MaxValue > 1000.0 * DelayTimer.MaxDelay)
                {
                    return (DelayTimer.MaxDelay);
                }
                else
                {
                    return (Int32.MaxValue / 1000.0 - 1);
                }
            }
        }
    }
}
