using GalrozaOne.Aspect;
using GalrozaOne.Utility;
using System;
using System.Diagnostics.CodeAnalysis;

namespace GalrozaOne.Threading
{
    /// <summary>
    /// If the fiber has a .Dispose() call, it can be terminated. Dispose will be called (in <see cref="MrAdvice"/> style).
    /// 
    /// As lightapsulate is inherited by aspects, conflict may arise while both are used.
    /// </summary>
    [LightDispose]
    public class FiberEnder : IAutoDisposable, System.IDisposable
    {
        // tells the runner it must end
        private readonly System.Threading.ManualResetEventSlim _mustEnd = new System.Threading.ManualResetEventSlim(false);

        // light dispose has returned (ie. was it done in time)
        private readonly System.Threading.ManualResetEventSlim _ended = new System.Threading.ManualResetEventSlim(false);

        private Fiber _runner;

        /// <summary>
        /// Tells the caller to stop, when is possible. Caller must periodically test this if it wants to exit nicely.
        /// </summary>
        /// <param name="wait">The wait.</param>
        /// <returns></returns>
        public bool MustEnd(TimeSpan wait)
        {
            // Remembers the fiber that polls, so LightDispose knows whom to wait for.
            _runner = Fiber.Current;
            try
            {
                if (_mustEnd.Wait(wait))
                {
                    // Tells LightDispose that the runner saw the request and is leaving.
                    _ended.Set();
                    return true;
                }
                else
                    return false;
            }
            catch (ObjectDisposedException)
            {
                // Events are only disposed after the end request was raised.
                return true;
            }
        }

        /// <summary>
        /// Implementing class Dispose method.
        /// </summary>
        /// <param name="disposing">true if it is end of object, false if this is only a <see cref="IDisposable"/> call.</param>
        public void LightDispose(bool disposing)
        {
            // The signal is raised before waiting, otherwise the runner would never see it and the
            // wait would last the full hour.
            _mustEnd.Set();
            // if there is a runner and we're not in it,
            if (_runner != null && _runner != Fiber.Current)
            {
                // wait
                if (!_runner.HasExited)
                    _ended.Wait(1.Hours());
            }
            // Both events are disposed even if the hour-long wait timed out.
            _mustEnd.Dispose();
            _ended.Dispose();
        }

        /// <summary>
        /// Disposes this instance through the light dispose surrogate.
        /// </summary>
        public void Dispose()
        {
            this.DisposeSurrogate();
        }
    }
}
