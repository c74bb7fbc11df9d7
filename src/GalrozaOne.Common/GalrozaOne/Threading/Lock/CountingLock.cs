using System;
using System.Threading;
using GalrozaOne.MetaAssembly.Threading;

namespace GalrozaOne.Threading.Lock
{
    /// <summary>
    /// Counting lock limits concurrency of a set of jobs.
    /// For instance, you can decide to have not more that 5 threads extracting tar archives at a time.
    /// </summary>
    /// <remarks>
    /// https://msdn.microsoft.com/en-us/library/dd997371%28v=vs.110%29.aspx
    /// </remarks>
    /// <seealso cref="GalrozaOne.Threading.ILock" />
    public class CountingLock : ILock
    {
        private readonly int maximumConcurrency;
        private int currentConcurrency;
        private readonly AutoResetEvent @event = new AutoResetEvent(false);
        private readonly object locker = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="CountingLock"/> class.
        /// </summary>
        /// <param name="maximumConcurrency">The maximum concurrency limit.</param>
        public CountingLock(int maximumConcurrency)
        {
            this.maximumConcurrency = maximumConcurrency;
        }

        /// <summary>
        /// Enters the lock.
        /// </summary>
        /// <returns></returns>
        public IDisposable Enter()
        {
            while (true)
            {
                lock (locker)
                {
                    // The check and the increment happen under one lock, so the count never goes
                    // above maximumConcurrency; with a limit of zero or less, Enter never returns.
                    if (currentConcurrency < maximumConcurrency)
                    {
                        currentConcurrency++;
                        // Each slot is given back by disposing the returned object; disposing it
                        // twice frees two slots.
                        return Disposable.Create(LockDispose);
                    }
                }
                // The one-second timeout keeps waiters polling: the auto-reset event wakes only
                // one waiter per Set, and a Set made before a thread starts waiting is used by
                // whichever waiter comes first.
                @event.WaitOne(1000);
            }
        }

        /// <summary>
        /// Dispose function for the <see cref="Enter"/> disposable object.
        /// </summary>
        private void LockDispose()
        {
            lock (locker)
            {
                currentConcurrency--;
                @event.Set();
            }
        }
    }
}
