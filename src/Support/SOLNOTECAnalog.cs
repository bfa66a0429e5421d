/*
 * Holds a 16-bit analog value between Min and Max and changes it in three ways: press-and-hold
 * stepping, timed ramps or direct updates. onAnalog subscribers are notified of each change. Raise
 * and Lower take one step at once. While held, they keep stepping from a System.Timers.Timer,
 * first after startTimer milliseconds and then every incrementTimer milliseconds. Ramp steps
 * toward a target over about two seconds. Value and timer changes happen under valueLock. Stopping
 * a timer bumps a generation number so that stale timer callbacks do nothing. Notifications go out
 * outside the lock, one thread at a time, with the newest value, and a version counter skips
 * values already reported.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECAnalog : IDisposable
    {
        /// <summary>
        /// The subscriber list behind onAnalog. raiseChanged reads it without a lock, and add and
        /// remove swap it with CompareExchange.
        /// </summary>
        private SOLNOTECAnalogChanged analogChanged;
        public Action<string, Exception> onException;

        /// <summary>
        /// These are fixed points of the 0 to 65535 scale used by ToCrestron and FromCrestron,
        /// where one percent is 658 units.
        /// </summary>
        public const ushort Crestron0Percent = 0;
        public const ushort Crestron1Percent = 658;
        public const ushort Crestron99Percent = 65142;
        public const ushort Crestron100Percent = 65535;

        private ushort minValue;
        private ushort maxValue;
        private ushort incrementInterval;
        private ushort startInterval;
        private ushort currentValue;
        private readonly object valueLock = new object();
        private System.Timers.Timer stepTimer;

        /// <summary>
        /// Bumped by each stopTimer call. Timer callbacks capture the value when they are created
        /// and return if it has changed, so a tick already queued when its timer was stopped or
        /// replaced has no effect.
        /// </summary>
        private int timerGeneration;
        /// <summary>
        /// Bumped by every setValue call, including one that sets the same value.
        /// </summary>
        private int valueVersion;

        /// <summary>
        /// The last valueVersion handed to subscribers. When it equals valueVersion there is
        /// nothing new to report.
        /// </summary>
        private int raisedVersion;
        /// <summary>
        /// Set to 1 while a thread is invoking subscribers and 0 otherwise, claimed with
        /// CompareExchange.
        /// </summary>
        private int raising;

        public SOLNOTECAnalog()
        {
            Min = 0;
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }

        public event SOLNOTECAnalogChanged onAnalog
        {
            add
            {
                SOLNOTECAnalogChanged prev, comp;
                // Retries until no other add or remove has replaced the list between the read and
                // the swap, so concurrent subscriptions are not lost.
                do
                {
                    prev = analogChanged;
                    comp = (SOLNOTECAnalogChanged)Delegate.Combine(prev, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref analogChanged, comp, prev) != prev);
            }
            remove
            {
                SOLNOTECAnalogChanged prev, comp;
                do
                {
                    prev = analogChanged;
                    comp = (SOLNOTECAnalogChanged)Delegate.Remove(prev, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref analogChanged, comp, prev) != prev);
            }
        }

        public ushort Min
        {
            get { return minValue; }
            set { minValue = value; }
        }

        public ushort Max
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        public ushort incrementTimer
        {
            get { return incrementInterval; }
            set { incrementInterval = value; }
        }

        public ushort startTimer
        {
            get { return startInterval; }
            set { startInterval = value; }
        }

        public ushort uShortValue
        {
            // The setter writes the value directly without bumping valueVersion, so no
            // notification follows.
            get { lock (valueLock) return currentValue; }
            set { lock (valueLock) currentValue = value; }
        }

        public override string ToString()
        {
            return string.Format(aa.hm(-825084604), base.ToString(), uShortValue);
        }

        /// <summary>
        /// A press starts stepping up. A release stops any timer and leaves the value where it got
        /// to.
        /// </summary>
        public void Raise(bool press)
        {
            if (press)
                startStepping(true);
            else
                Stop();
        }

        public void Lower(bool press)
        {
            if (press)
                startStepping(false);
            else
                Stop();
        }

        /// <summary>
        /// Counts as a change even when analog equals the current value, so subscribers are
        /// notified again.
        /// </summary>
        public void updateAnalog(ushort analog)
        {
            lock (valueLock) setValue(analog);
            raiseChanged();
        }

        public void Stop()
        {
            lock (valueLock) stopTimer();
        }

        /// <summary>
        /// Only stops the timer. Subscribers stay attached.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        public void Ramp(ushort target)
        {
            bool unchanged;
            lock (valueLock)
            {
                stopTimer();

                ushort start = this.currentValue;
                if (target == start)
                {
                    setValue(target);
                    unchanged = true;
                }
                else
                {
                    unchanged = false;
                    // Spreads the change over about 2000 ms at one unit per tick. For example, 0
                    // to 10 takes 10 ticks of 200 ms.
                    double interval = 2000.0 / Math.Abs(target - start);
                    int step = 1;
                    // Ticks faster than 150 ms are replaced by bigger steps. For example, 0 to 100
                    // gives 20 ms, so step = Round(7.5) + 1 = 9 at 150 ms, and the value reaches
                    // 100 on the 12th tick, about 1.8 s.
                    if (interval < 150.0)
                    {
                        step = ((int)Math.Round(150.0 / interval)) + 1;
                        interval = 150.0;
                    }
                    bool inc = target > start;
                    int generation = timerGeneration;

                    this.stepTimer = new System.Timers.Timer(interval) { AutoReset = true };
                    this.stepTimer.Elapsed += (s, e) =>
                    {
                        lock (valueLock)
                        {
                            if (generation != timerGeneration) return;

                            int gap = Math.Abs(target - currentValue);
                            // When the remaining gap fits in one step, the value lands exactly on
                            // the target and the timer stops, so the ramp never passes it.
                            if (gap <= step)
                            {
                                setValue(target);
                                stopTimer();
                            }
                            else
                                setValue((ushort)(inc ? currentValue + step : currentValue - step));
                        }
                        raiseChanged();
                    };
                    this.stepTimer.Start();
                }
            }
            // Even with no movement, one notification is still sent.
            if (unchanged)
                raiseChanged();
        }

        /// <summary>
        /// Clamps to 0..100, then multiplies by 658. For example, 50 gives 32900, and 100 gives
        /// 65535 rather than 65800.
        /// </summary>
        public static ushort ToCrestron(int percentage)
        {
            if (percentage <= 0)
                return Crestron0Percent;
            if (percentage >= 100)
                return Crestron100Percent;
            return (ushort)(percentage * Crestron1Percent);
        }

        /// <summary>
        /// Rounds level/658 to the nearest whole percent. For example, 32900 gives 50 and 65142
        /// gives 99. 65535 is mapped straight to 100.
        /// </summary>
        public static ushort FromCrestron(ushort level)
        {
            if (level == Crestron100Percent)
                return 100;
            return (ushort)((level / (float)Crestron1Percent) + 0.5f);
        }

        /// <summary>
        /// Maps value linearly from the input range to the output range and truncates toward zero.
        /// For example, Scale(50, 0, 100, 0, 1000) gives 500. An empty input range returns outLow
        /// instead of dividing by zero.
        /// </summary>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
        {
            if (inHigh == inLow) return outLow;
            return (short)(((value - inLow) / (float)(inHigh - inLow)) * (outHigh - outLow) + outLow);
        }

        /// <summary>
        /// Returns the argument plus one unless it has already reached Max. Neither the stored
        /// value nor any timer is touched.
        /// </summary>
        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage < Max) percentage++;
            return percentage;
        }

        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage > Min) percentage--;
            return percentage;
        }

        /// <summary>
        /// Takes one step at once. A one-shot timer is started only if the value can still move,
        /// and it fires after startTimer ms, with a minimum of 1.
        /// </summary>
        private void startStepping(bool up)
        {
            lock (valueLock)
            {
                stopTimer();
                if (step(up))
                {
                    int generation = timerGeneration;

                    this.stepTimer = new System.Timers.Timer(Math.Max((int)startTimer, 1)) { AutoReset = false };
                    stepTimer.Elapsed += (s, e) =>
                    {
                        lock (valueLock)
                        {
                            if (generation != timerGeneration) return;

                            // Each further step re-arms the timer with incrementTimer ms, where 0
                            // becomes 1. Once step reports the limit, the interval is not set
                            // again and stepping ends.
                            if (step(up))
                                stepTimer.Interval = incrementTimer == 0 ? 1 : incrementTimer;
                        }
                        raiseChanged();
                    };
                    stepTimer.Start();
                }
            }
            // The notification for the first step goes out after the lock is released.
            raiseChanged();
        }

        /// <summary>
        /// The caller must hold valueLock. Moves one unit, clamped to Min..Max, and returns whether
        /// another step the same way is still possible. For example, with Max 100 and value 99
        /// going up, it gives 100 and returns false.
        /// </summary>
        private bool step(bool up)
        {
            ushort current = currentValue;
            ushort next;
            if (up)
                next = (current < Max) ? (ushort)(current + 1) : Max;
            else
                next = (current > Min) ? (ushort)(current - 1) : Min;

            setValue(next);

            return up ? next < Max : next > Min;
        }

        /// <summary>
        /// The caller must hold valueLock.
        /// </summary>
        private void setValue(ushort value)
        {
            currentValue = value;
            valueVersion++;
        }

        /// <summary>
        /// The caller must hold valueLock. The generation is bumped even when there is no timer,
        /// which invalidates any callback created earlier.
        /// </summary>
        private void stopTimer()
        {
            timerGeneration++;
            if (stepTimer == null) return;
            stepTimer.Stop();
            stepTimer.Dispose();
            stepTimer = null;
        }

        private void raiseChanged()
        {
            while (true)
            {
                // If another thread is already notifying, this call returns. That thread's loop
                // picks up the newer version.
                if (System.Threading.Interlocked.CompareExchange(ref raising, 1, 0) != 0)
                    return;
                try
                {
                    while (true)
                    {
                        ushort value;
                        lock (valueLock)
                        {
                            // Stops once the last reported version matches. Each version is
                            // therefore reported at most once, and intermediate values can be
                            // skipped.
                            if (valueVersion == raisedVersion)
                                break;

                            raisedVersion = valueVersion;
                            value = currentValue;
                        }

                        try
                        {
                            // Handlers run outside valueLock, so a handler that reads or sets the
                            // value does not block on a lock this thread holds.
                            analogChanged?.Invoke(value);
                        }
                        catch (Exception ex)
                        {
                            onException?.Invoke(aa.hm(-825084588), ex);
                        }
                    }
                }
                finally
                {
                    System.Threading.Volatile.Write(ref raising, 0);
                }

                // Rechecks after clearing the flag. A thread that bumped the version and gave up
                // while the flag was set would otherwise leave its value unreported.
                lock (valueLock)
                {
                    if (valueVersion == raisedVersion)
                        return;
                }
            }
        }
    }
}
