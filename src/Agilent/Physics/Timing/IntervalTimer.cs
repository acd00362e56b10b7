using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using System.Linq;

namespace Agilent.Physics.Timing
{
    /// <summary>
    /// Produces periodic ticks on a background thread. m_IntervalCount holds the ticks no Wait has
    /// taken yet and is guarded by m_Lock. m_Signal wakes waiters when the count grows.
    /// </summary>
    public class IntervalTimer : IDisposable
    {
        #region Constructors
        public IntervalTimer(double millisecondInterval)
        {
            m_MillisecondInterval = millisecondInterval;
            m_Enabled = false;
            m_IntervalCount = 0;
            m_Lock = new object();
            m_Signal = new AutoResetEvent(false);
            m_Disposed = false;
            m_stopWatch = new Stopwatch();
        }

        ~IntervalTimer()
        {
            Dispose(false);
        }

        #endregion

        #region Public Functions

        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                // The stopwatch starts on every true assignment, even when the timer is already
                // enabled.
                if (value)
                {
                    m_stopWatch.Start();
                }
                if (value != m_Enabled)
                {
                    m_Enabled = value;
                    if (m_Enabled)
                    {
                        m_TimerThread = new Thread(TimerLoop);
                        m_TimerThread.Priority = ThreadPriority.AboveNormal;
                        // A background thread does not keep the process alive.
                        m_TimerThread.IsBackground = true; // can be destroyed
                        m_StartTime = System.DateTime.Now;
                        m_TickCount = 0;
                        m_Exiting = false;
                        m_TimerThread.Start();
                    }
                    else
                    {
                        // The tick thread is stopped before this returns, so no tick arrives once
                        // the timer is disabled.
                        Monitor.Enter(m_Lock);
                        m_Exiting = true;
                        Monitor.Exit(m_Lock);
                        m_TimerThread.Join();
                    }
                }
            }
        }

        private void TimerLoop()
        {
            while (!m_Exiting)
            {
                m_TickCount += 1;

                // Tick n is due at start + n × interval, so one late tick does not shift later
                // ones. With a 100 ms interval, tick 3 is due at 300 ms.
                DateTime targetTime = m_StartTime.AddMilliseconds(m_TickCount * m_MillisecondInterval);

                // A tick that is already overdue is signalled at once, so missed ticks arrive back
                // to back until the schedule catches up.
                if (targetTime < DateTime.Now)
                {
                    // Happens when debugging, or when doing something else intensive.
                    SignalNewInterval();
                }
                else
                {
                    TimeSpan delta = targetTime.Subtract(DateTime.Now);
                    DelayTimer timer = new DelayTimer(delta.TotalMilliseconds * 0.001);
                    while (!m_Exiting && !timer.DelayDone())
                    {
                        double delay = timer.TimeLeft();
                        if (delay > 0.015)
                        {
                            // When more than 15 ms remain, it sleeps all but 10 ms and then spins
                            // for the rest. For example, with 40 ms left it sleeps 30 ms and then
                            // spins.
                            Thread.Sleep((int)((delay - 0.010) * 1000.0));
                        }
                             
                    }

                    SignalNewInterval();
                }
            }
        }

        private void SignalNewInterval()
        {
            // The count is raised before Set and under the lock, so a waiter that wakes sees the
            // new tick. A thread that is being stopped signals nothing. The lock block gives the
            // lock back when Dispose aborts this thread while it holds it.
            lock (m_Lock)
            {
                if (!m_Exiting)
                {
                    m_IntervalCount += 1;
                    m_Signal.Set();
                }
            }
        }

        private void IntervalTimeOut(object src, ElapsedEventArgs args)
        {
            // threadtimer interval timeout

            Monitor.Enter(m_Lock);

            Trace.WriteLine(string.Format("Interval timer {0:d}", m_stopWatch.ElapsedMilliseconds));

            m_IntervalCount += 1;
            m_Signal.Set();
            Monitor.Exit(m_Lock);
        }

        public void Wait()
        {
            // Decrements the interval counter and checks to see if it is decremented past the baseline (in the case of
            // an inadvertent extra interval event, or if the main thread blocked and is eating up many interval events).

            // In other words, it allows the method being run to catch up in the event that it has missed a few event ticks.
            // Primary users of this function are Instrument Servers that are trying to poll status but risk stalling the
            // process if they're wait times are too long and poll intervals missed.

            // It does present the risk that it will take several intervals one after the other if a significant delay is
            // in progress. Doing so then can start scheduling various processes back to back to back in an effort to catch
            // up, which may not be optimal if they pertain to I/O work that locks up communications.

            // Truthfully the interval timer isn't THE best approach to use for the instrument server polling in the first
            // place, but was used because it appeared best at the time.
            Monitor.Enter(m_Lock);
            // The count is checked again after each wake, because one Set can stand for several
            // ticks or be taken by another waiter.
            while (m_IntervalCount == 0)
            {
                // The lock is released while blocked so the timer thread can add ticks.
                Monitor.Exit(m_Lock);
                
                try
                {
                    m_Signal.WaitOne();
                }
                catch
                {
                    // It bombs if the signal is Disposed, however it doesn't seem to matter
                    return;
                }

                Monitor.Enter(m_Lock);
            }

            // Each call takes exactly one tick, so after missed ticks the next calls return
            // without blocking.
            m_IntervalCount -= 1;
            Monitor.Exit(m_Lock);
        }

        public bool Wait(int millisecondsTimeOut)
        {
            bool retVal = true;

            Monitor.Enter(m_Lock);
            while (m_IntervalCount == 0 && retVal)
            {
                Monitor.Exit(m_Lock); // WaitOne() will completely block if you spam the static assembly delay (i.e. SAAPart2(920).InternalParts.RFFE.ForceStaticTune)
                try
                {
                    retVal = m_Signal.WaitOne(millisecondsTimeOut);
                }
                catch
                {
                    // It bombs if the signal is Disposed, however it doesn't seem to matter
                    return false;
                }
                Monitor.Enter(m_Lock);
            }

            // Only a successful wait takes a tick.
            if (retVal)
            {
                m_IntervalCount -= 1;
            }
            Monitor.Exit(m_Lock);

            return retVal;
        }

        public bool Wait(double minWait, int millisecondsTimeOut, bool clear = false)
        {
            bool retVal = true;

            // The minimum wait is timed from entry, so time spent waiting for the tick counts
            // toward it. With minWait 0.05 s and a tick after 0.03 s, about 0.02 s more is spent
            // here.
            DelayTimer timer = new DelayTimer(minWait);

            Monitor.Enter(m_Lock);
            while (m_IntervalCount == 0 && retVal)
            {
                Monitor.Exit(m_Lock); // WaitOne() will completely block if you spam the static assembly delay (i.e. SAAPart2(920).InternalParts.RFFE.ForceStaticTune)
                try
                {
                    retVal = m_Signal.WaitOne(millisecondsTimeOut);
                }
                catch
                {
                    // It bombs if the signal is Disposed, however it doesn't seem to matter
                    return false;
                }
                Monitor.Enter(m_Lock);
            }

            if (retVal)
            {
                if (clear)
                {
                    // clear drops all pending ticks instead of just one.
                    m_IntervalCount = 0;
                }
                else
                {
                    m_IntervalCount -= 1;
                }

                // The lock is still held here, so the timer thread's next signal waits until the
                // minimum wait ends.
                while (!timer.DelayDone())
                {
                    if (timer.TimeLeft() > 0.015)
                    {
                        Thread.Sleep((int)(timer.TimeLeft() * 1000.0));
                    }
                }
            }
            Monitor.Exit(m_Lock);

            return retVal;
        }

        public bool Wait(double minWait, int millisecondsTimeOut, System.Threading.WaitHandle abortEvent, bool clear = false)
        {
            bool result = true;

            DelayTimer timer = new DelayTimer(minWait);
            // In WaitAny, index 0 is a tick and index 1 is abort. This order must match the switch
            // below.
            WaitHandle[] tokens = new WaitHandle[] { m_Signal, abortEvent };

            Monitor.Enter(m_Lock);
            while (m_IntervalCount == 0 && result)
            {
                Monitor.Exit(m_Lock); // WaitOne() will completely block if you spam the static assembly delay (i.e. SAAPart2(920).InternalParts.RFFE.ForceStaticTune)
                try
                {
                    switch (WaitHandle.WaitAny(tokens, millisecondsTimeOut))
                    {
                        case 0: result = true; break;
                        // Abort and timeout return before a tick is taken, and the lock is already
                        // released.
                        case 1: return false;
                        case WaitHandle.WaitTimeout: return false;
                    }
                }
                catch
                {
                    // It bombs if the signal is Disposed, however it doesn't seem to matter
                    result = false;
                }
                Monitor.Enter(m_Lock);
            }

            if (result)
            {
                if (clear)
                {
                    m_IntervalCount = 0;
                }
                else
                {
                    m_IntervalCount -= 1;
                }
                while (!timer.DelayDone())
                {
                    if (timer.TimeLeft() > 0.015)
                    {
                        // The abort event is checked while the minimum wait runs. An abort returns
                        // false even though the tick has already been taken.
                        if (abortEvent.WaitOne((int)(timer.TimeLeft() * 1000.0)))
                        {
                            result = false;
                            break;
                        }
                    }
                    else
                    {
                        if (abortEvent.WaitOne(0))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            Monitor.Exit(m_Lock);

            return result;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                // m_Exiting ends the loop. Only an explicit Dispose aborts and joins the thread
                // and closes the signal; the finalizer path leaves both alone.
                m_Exiting = true;
                if (disposing && m_TimerThread != null)
                {
                    m_TimerThread.Abort();
                    m_TimerThread.Join();
                }
                if (disposing)
                {
                    // A blocked waiter is woken, and gets the lock only once the signal is
                    // closed, so its next wait fails and it returns.
                    lock (m_Lock)
                    {
                        m_Signal.Set();
                        m_Signal.Close();
                    }
                }
                m_Disposed = true;
            }
        }

        #endregion

        #region Private Members
        private AutoResetEvent m_Signal;
        private Thread m_TimerThread;
        private Stopwatch m_stopWatch;
        private DateTime m_StartTime;
        private double m_MillisecondInterval;

        private uint m_IntervalCount;

        private object m_Lock;
        private bool m_Disposed;

        private ulong m_TickCount;

        private bool m_Enabled;
        private bool m_Exiting;

        #endregion
    }
}
