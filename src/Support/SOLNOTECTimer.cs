/*
 * Wraps a thread-pool timer so a callback runs once or repeatedly, with exceptions passed to
 * onException instead of escaping.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Runs a callback after a delay in seconds (at once when immediate), again every delay when
    /// repeat, until disposed.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        public Action<string, Exception> onException;

        private readonly Action callback;
        private readonly Timer timer;
        private volatile bool disposed;

        public SOLNOTECTimer(Action callback, double seconds, bool repeat, bool immediate)
        {
            this.callback = callback;
            TimeSpan delay = TimeSpan.FromSeconds(seconds);
            // For example, seconds 5 with immediate true and repeat true runs at once and then
            // every 5 s; with repeat false the infinite period means a single run.
            timer = new Timer(run, null, immediate ? TimeSpan.Zero : delay, repeat ? delay : Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
            // The flag is set before disposing so that a tick already queued returns without
            // calling back.
            disposed = true;
            timer.Dispose();
        }

        private void run(object state)
        {
            if (disposed) return;
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                // If onException is unset, the exception is dropped.
                onException?.Invoke("SOLNOTECTimer", ex);
            }
        }
    }
}
