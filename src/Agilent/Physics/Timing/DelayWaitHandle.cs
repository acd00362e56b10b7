/*
 * Wraps an event so that any wait succeeds at once after a delay has run out. Until then, each
 * WaitOne overload passes the wait, with its own timeout, to a child handle when one was given, or
 * else to this handle's own auto-reset event.
 */
using System;
using System.Threading;

namespace Agilent.Physics.Timing
{
    public class DelayWaitHandle : EventWaitHandle
    {
        public DelayWaitHandle(bool initialStateIn, double delayTimeIn) :
            base(initialStateIn, EventResetMode.AutoReset)
        {
            // initialStateIn sets the own event, which a successful wait then resets.
            m_DelayTimer = new DelayTimer(delayTimeIn);
        }

        // The probe takes an auto-reset child's signal, and waits go to the child, so a signal
        // found is set on the child again.
        public DelayWaitHandle(double delayTimeIn, EventWaitHandle childHandle) :
            base(childHandle.WaitOne(0) && childHandle.Set(), EventResetMode.AutoReset)
        {
            m_DelayTimer = new DelayTimer(delayTimeIn);
            m_ChildHandle = childHandle;
        }

        public int TimeRemainingMs
        {
            // Truncates toward zero, so 0.0125 s gives 12.
            get { return (unchecked((int)(m_DelayTimer.TimeLeft() * 1000.0))); }
        }

        public bool Expired
        {
            get { return m_DelayTimer.DelayDone(); }
        }

        public override bool WaitOne(int millisecondsTimeout)
        {
            // A finished delay returns true without waiting or consuming any signal.
            if (m_DelayTimer.DelayDone())
            {
                return (true);
            }

            // Once a child is given, the handle's own event is never waited on.
            if (m_ChildHandle != null)
            {
                return (m_ChildHandle.WaitOne(millisecondsTimeout));
            }
            else
            {
                return (base.WaitOne(millisecondsTimeout));
            }
        }

        public override bool WaitOne(TimeSpan timeout)
        {
            if (m_DelayTimer.DelayDone())
            {
                return (true);
            }

            if (m_ChildHandle != null)
            {
                return (m_ChildHandle.WaitOne(timeout));
            }
            else
            {
                return (base.WaitOne(timeout));
            }
        }

        public override bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            if (m_DelayTimer.DelayDone())
            {
                return (true);
            }

            if (m_ChildHandle != null)
            {
                return (m_ChildHandle.WaitOne(millisecondsTimeout, exitContext));
            }
            else
            {
                return (base.WaitOne(millisecondsTimeout, exitContext));
            }
        }

        public override bool WaitOne(TimeSpan timeout, bool exitContext)
        {
            if (m_DelayTimer.DelayDone())
            {
                return (true);
            }

            if (m_ChildHandle != null)
            {
                return (m_ChildHandle.WaitOne(timeout, exitContext));
            }
            else
            {
                return (base.WaitOne(timeout, exitContext));
            }
        }

        private DelayTimer m_DelayTimer;
        private EventWaitHandle m_ChildHandle;
    }
}
