/*
 * Enters an object's monitor and returns a disposable that exits it; null input returns null
 * without locking.
 */
using System;
using System.Threading;
using GalrozaOne.MetaAssembly.Threading;

namespace GalrozaOne.Threading.Lock
{
    public static class MonitorLock
    {
        public static IDisposable? Enter(object? o)
        {
            if (o == null)
                return null;
            Monitor.Enter(o);
            return Disposable.Create(Monitor.Exit, o);
        }
    }
}
