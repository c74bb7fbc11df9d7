/*
 * Records when activity last happened and how many callers hold it open. HasRecent is true while
 * any Lock is held; otherwise it compares idle time with the timeout. Releasing a Lock, as
 * ActivityKeepAlive does after a call, restarts idle time from that moment.
 */
using System;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Time;

namespace GalrozaOne.Activity
{
    public static class ActivityRegistry
    {
        private static int _disableCount;
        private static DateTime _activityTimeUtc = Now.DateTimeUtc;
        private static TimeSpan Idle => Now.DateTimeUtc - _activityTimeUtc;
        private static bool IsLocked => _disableCount > 0;
        public static bool HasRecent(TimeSpan timeout)
        {
            if (IsLocked)
                return true;
            // Example: last touch 40s ago gives true with a 60s timeout and false with 30s.
            return Idle < timeout;
        }
        public static void Touch()
        {
            _activityTimeUtc = Now.DateTimeUtc;
        }
        public static IDisposable Lock()
        {
            System.Threading.Interlocked.Increment(ref _disableCount);
            return Disposable.Create(() =>
            {
                Touch();
                System.Threading.Interlocked.Decrement(ref _disableCount);
            });
        }
    }
}
