/*
 * Exercises the timing library's counter, stopwatch-style timer, delay timers, wait handles,
 * interval timer, nested segment timer and calibration-file time conversion, each in its own xunit
 * fact. Elapsed times are checked against a Stopwatch through Seconds, with ranges wide enough for
 * scheduler jitter. Waits that could hang run through Within, which fails the test if they take
 * more than five seconds. The segment-timer test resets and enables static state and turns it off
 * in a finally block, so later tests do not keep recording.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agilent.Physics.Timing;
using Xunit;

public class TimingTests
{
    private static double Seconds(Action action)
    {
        Stopwatch watch = Stopwatch.StartNew();
        action();
        return watch.Elapsed.TotalSeconds;
    }

    [Fact]
    public void TimeBaseAndCodeTimerMeasureSeconds()
    {
        long start = TimeBase.TimeBaseCount;
        double elapsed = Seconds(() => Thread.Sleep(100));
        // Raw counts become seconds by dividing by the frequency; with a frequency of 10,000,000
        // per second, a 100 ms sleep gives about 1,000,000 counts, which is 0.1 s.
        double counted = (TimeBase.TimeBaseCount - start) / (double)TimeBase.TimeBaseFreq;
        // The lower bound allows 10% under the Stopwatch reading and the upper bound adds 0.1 s of
        // slack.
        Assert.InRange(counted, elapsed * 0.9, elapsed + 0.1);

        // Two threads reading at once each get their own count, which never goes back.
        Func<bool> rising = () => { long last = 0; for (int i = 0; i < 1000000; i++) { long now = TimeBase.TimeBaseCount; if (now < last) return false; last = now; } return true; };
        Task<bool> other = Task.Run(rising);
        Assert.True(rising() && other.Result);

        var timer = new CodeTimer();
        // TimeAction returns the action's duration in seconds, so a 50 ms sleep must report at
        // least 0.045.
        Assert.InRange(timer.TimeAction("sleep", () => Thread.Sleep(50)), 0.045, 2);
        timer.Start();
        // Stop called right after Start is expected to report almost no time.
        Assert.InRange(timer.Stop(), 0, 0.05);
    }

    [Fact]
    public void DelayTimerSetExtendAndExpire()
    {
        var delay = new DelayTimer(0.3);
        Assert.False(delay.DelayDone());
        // The time already spent since construction is why the range starts below 0.3.
        Assert.InRange(delay.TimeLeft(), 0.1, 0.3);
        delay.ExtendDelay(1);
        Assert.InRange(delay.TimeLeft(), 1.1, 1.3);
        // Extending by a negative amount moves the deadline into the past, so the timer is done
        // and TimeLeft is clamped to zero rather than going negative.
        delay.ExtendDelay(-5);
        Assert.True(delay.DelayDone());
        Assert.Equal(0, delay.TimeLeft());

        delay.SetDelay(0.05);
        Thread.Sleep(100);
        Assert.True(delay.DelayDone());
        Assert.Equal(0, delay.TimeLeft());

        delay.SetDelay(-1);
        Assert.True(delay.DelayDone());
        // A timer built without a delay is expected to count as already done.
        Assert.True(new DelayTimer().DelayDone());
        Assert.True(DelayTimer.MinDelay > 0 && DelayTimer.MaxDelay > 1e6);
    }

    [Fact]
    public void TarryWaitsTheGivenTime()
    {
        Assert.InRange(Seconds(() => Assert.True(SystemTimer.Tarry(0.05))), 0.05, 2);
        Assert.InRange(Seconds(() => Assert.True(SystemTimer.Tarry(0.002))), 0.002, 1);
        Assert.True(SystemTimer.Tarry(0));
        // A negative delay is refused with false; zero is accepted at once.
        Assert.False(SystemTimer.Tarry(-1));

        // A delay past what one Sleep takes is waited in chunks, not refused at once.
        var tarry = new Thread(() => SystemTimer.Tarry(3.0e6));
        tarry.Start();
        Assert.False(tarry.Join(300));
        tarry.Abort();
    }

    [Fact]
    public void DelayWaitHandleOwnEventAndChild()
    {
        var handle = new DelayWaitHandle(false, 0.3);
        Assert.False(handle.WaitOne(0));
        // TimeRemainingMs counts down in milliseconds from the 0.3 s given to the constructor.
        Assert.InRange(handle.TimeRemainingMs, 100, 300);
        handle.Set();
        Assert.True(handle.WaitOne(TimeSpan.Zero));
        // The earlier wait used up the Set signal, so the handle behaves like an auto-reset event
        // until the delay runs out.
        Assert.False(handle.WaitOne(0, false));
        Thread.Sleep(350);
        Assert.True(handle.Expired);
        // Once expired, every wait succeeds again, whatever the event's state.
        Assert.True(handle.WaitOne(0));
        Assert.True(handle.WaitOne(TimeSpan.Zero, false));

        var child = new ManualResetEvent(false);
        var parent = new DelayWaitHandle(0.3, child);
        Assert.False(parent.WaitOne(0));
        child.Set();
        Assert.True(parent.WaitOne(0));
        child.Reset();
        Thread.Sleep(350);
        // After the delay runs out, the parent signals even though its child was reset.
        Assert.True(parent.WaitOne(0));

        // An auto-reset child that is already signalled keeps its signal for the first wait.
        var signalled = new DelayWaitHandle(0.3, new AutoResetEvent(true));
        Assert.True(signalled.WaitOne(0));
        // The first wait consumed the auto-reset child's signal, so the second finds none.
        Assert.False(signalled.WaitOne(0));
    }

    private static T Within<T>(Func<T> wait)
    {
        Task<T> task = Task.Run(wait);
        // Keeps a wait that never returns from hanging the test run.
        Assert.True(task.Wait(5000), "the wait did not return");
        return task.Result;
    }

    [Fact]
    public void IntervalTimerTicksAndWaits()
    {
        var abort = new ManualResetEvent(false);
        using (var timer = new IntervalTimer(20))
        {
            // Not enabled: no tick comes, so the timed waits give up.
            Assert.False(Within(() => timer.Wait(50)));
            Assert.False(Within(() => timer.Wait(0.0, 50)));
            Assert.False(Within(() => timer.Wait(0.0, 50, abort)));
            abort.Set();
            // A set abort event makes the wait return false before its 5000 ms timeout.
            Assert.False(Within(() => timer.Wait(0.0, 5000, abort)));
            abort.Reset();

            timer.Enabled = true;
            Assert.True(timer.Enabled);
            Assert.InRange(Seconds(() => Within(() => { timer.Wait(); return true; })), 0, 1);
            Assert.True(Within(() => timer.Wait(1000)));
            // The first argument is a minimum wait in seconds, so even with ticks due the call
            // takes at least 0.1 s.
            Assert.InRange(Seconds(() => Assert.True(Within(() => timer.Wait(0.1, 1000)))), 0.1, 2);

            // An abort during the minimum wait ends it with false.
            Task.Delay(50).ContinueWith(t => abort.Set());
            // The abort fires about 50 ms into a 2 s minimum wait, so the call ends well before 2
            // s.
            Assert.InRange(Seconds(() => Assert.False(Within(() => timer.Wait(2.0, 1000, abort)))), 0.03, 1.9);
        }

        // Missed ticks pile up: a wait takes one of them, and clear takes them all.
        abort.Reset();
        using (var slow = new IntervalTimer(200))
        {
            slow.Enabled = true;
            // After 500 ms at a 200 ms period, about two ticks are pending.
            Thread.Sleep(500);
            Assert.True(slow.Wait(0.0, 10));
            // Passing true takes one tick and clears the rest, so the next wait times out.
            Assert.True(slow.Wait(0.0, 10, true));
            Assert.False(slow.Wait(10));
            Thread.Sleep(300);
            Assert.True(slow.Wait(0.0, 10, abort, true));
            Assert.False(slow.Wait(0.0, 10, abort));
        }

        // Disabled, no tick comes; enabled again, one thread ticks from the new start.
        using (var timer = new IntervalTimer(100))
        {
            timer.Enabled = true;
            timer.Wait();
            timer.Wait();
            timer.Enabled = false;
            Assert.False(timer.Wait(300));
            timer.Enabled = true;
            Thread.Sleep(350);
            int ticks = 0;
            while (timer.Wait(0))
            {
                ticks++;
            }
            // About three ticks fit in 350 ms at a 100 ms period; the range allows for scheduling.
            Assert.InRange(ticks, 2, 4);
        }

        // Dispose ends a wait that no tick would end.
        var idle = new IntervalTimer(100);
        Task waiting = Task.Run(() => idle.Wait());
        Thread.Sleep(100);
        idle.Dispose();
        Assert.True(waiting.Wait(5000));
    }

    [Fact]
    public void CallStackTimerNestsAndPrintsSegments()
    {
        // Segment data is static, so earlier runs are cleared before measuring.
        CallStackTimer.Reset();
        CallStackTimer.Enabled = true;
        try
        {
            using (new CallStackSegment("outer"))
            {
                CallStackTimer.TimeSegment("inner", () => Thread.Sleep(30));
                using (new CallStackSegment("inner"))
                {
                    Thread.Sleep(10);
                }
                Thread.Sleep(20);
            }

            double[] inner = CallStackTimer.GetSegmentDurations("inner");
            double outer = CallStackTimer.GetSegmentDurations("outer").Single();
            // Both TimeSegment and CallStackSegment record under "inner", giving two entries.
            Assert.Equal(2, inner.Length);
            Assert.InRange(inner[0], 0.025, 1);
            // The outer segment also holds the 20 ms sleep after the inner ones, less 5 ms of
            // slack.
            Assert.InRange(outer, inner.Sum() + 0.015, 2);

            using (var collector = new TraceCollector(SourceLevels.Information))
            {
                CallStackTimer.PrintTimingTrace();
                string[] lines = collector.Events.Select(e => e.Value).ToArray();
                // One line for outer, one for each inner entry, and an Other line for the outer
                // time not spent in inner segments.
                Assert.Equal(4, lines.Length);
                Assert.StartsWith("outer ", lines[0]);
                // Durations are printed in milliseconds with three decimals, so 0.0612 s shows as
                // 61.200 ms.
                Assert.EndsWith(string.Format("{0:F3} ms", outer * 1000), lines[0]);
                Assert.StartsWith("│ inner", lines[1]);
                Assert.EndsWith(string.Format("{0:F3} ms", inner[0] * 1000), lines[1]);
                Assert.StartsWith("│ inner", lines[2]);
                Assert.StartsWith("└ Other", lines[3]);
                Assert.EndsWith(string.Format("{0:F3} ms", (outer - inner.Sum()) * 1000), lines[3]);
            }
            // Printing the trace clears the recorded durations.
            Assert.Empty(CallStackTimer.GetSegmentDurations("outer"));
        }
        finally
        {
            CallStackTimer.Enabled = false;
        }
    }

    [Fact]
    public void CalFileTimeRoundTripsEverySecondOfADay()
    {
        DateTime day = new DateTime(2024, 3, 5);
        // Converts and back-converts each of the 86,400 seconds in a day.
        for (int second = 0; second < 86400; second++)
        {
            DateTime time = day.AddSeconds(second);
            Assert.Equal(time, CalFileTimeConverter.CalFileEntryToDateTime(CalFileTimeConverter.FormatDateTimeForCalFiles(time)));
        }
        // The format is the date digits before the point and hours, minutes and seconds after it,
        // so one second past midnight becomes .000001.
        Assert.Equal(20100101.000001, CalFileTimeConverter.FormatDateTimeForCalFiles(new DateTime(2010, 1, 1, 0, 0, 1)), 9);
        Assert.Equal(new DateTime(2000, 1, 1), CalFileTimeConverter.CalFileEntryToDateTime(0));
        // The test expects a year before 2000 to come back as 2000, with month, day and time kept.
        Assert.Equal(new DateTime(2000, 2, 3, 4, 5, 6), CalFileTimeConverter.CalFileEntryToDateTime(19990203.040506));
        Assert.Equal(new DateTime(2000, 1, 1, 12, 1, 0), CalFileTimeConverter.CalFileEntryToDateTime(20230231.1));
    }
}
