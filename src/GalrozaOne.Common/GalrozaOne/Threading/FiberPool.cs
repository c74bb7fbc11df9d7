using GalrozaOne.Http.Thread;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GalrozaOne.Threading
{
    public class FiberPool : IDisposable
    {
        /// <summary>
        /// The maximum threads allowed; null if as much as possible (OutOfMemoryException)
        /// </summary>
        public int? MaxRunners { get; set; }

        /// <summary>
        /// The size of the created threads' stacks (optional)
        /// </summary>
        /// <value>
        /// The size of the stack.
        /// </value>
        public int? StackSize { get; set; }

        /// <summary>
        /// Gets the count of idle runners.
        /// </summary>
        /// <value>
        /// The idle runners count.
        /// </value>
        public int IdleRunnersCount
        {
            get
            {
                lock (SyncRoot)
                    return _idleRunners.Count;

            }
        }

        /// <summary>
        /// Gets the count of busy runners.
        /// </summary>
        /// <value>
        /// The busy runners count.
        /// </value>
        public int ActiveRunnersCount
        {
            get
            {
                lock (SyncRoot)
                    return _activeRunners.Count;

            }
        }

        // milliseconds of wait for a runner to know if it must exit or not
        private int _retainDelayMs;
        /// <summary>
        /// Max delay in empty pool before exit. Real value is twice this value.
        /// </summary>
        /// <value>
        /// The retain delay.
        /// </value>
        public TimeSpan RetainDelay
        {
            // The stored value is half the delay because an idle runner waits twice before
            // exiting; setting 10 s stores 5000 ms, and reading gives 10 s back.
            get { return TimeSpan.FromMilliseconds(_retainDelayMs * 2); }
            // Integer halving drops an odd millisecond: 1001 ms is stored as 500 and read back as
            // 1000 ms.
            set { _retainDelayMs = (int)value.TotalMilliseconds / 2; }
        }

        private readonly object SyncRoot = new object();
        private int _runnerIndex;
        // queue of things to run
        private readonly Queue<PoolAction> _workUnits = new Queue<PoolAction>();
        // idle runners
        private readonly IList<Runner> _idleRunners = new List<Runner>();
        // active runners
        private readonly IList<Runner> _activeRunners = new List<Runner>();
        private readonly IDisposable _timerToCancel;

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            _timerToCancel.Dispose();
        }

        #region Run

        /// <summary>
        /// Runs the action in a thread.
        /// </summary>
        /// <param name="action">The action.</param>
        public void Run(Action action)
        {
            lock (SyncRoot)
            {
                // The action is queued first, so it stays queued when no runner can be had at the
                // limit, and a later runner picks it up.
                _workUnits.Enqueue(action);
                var runner = GetFreeRunner();
                if (runner == null)
                    runner = CreateRunner();
                // At MaxRunners nothing is signalled; the unit waits in the queue.
                if (runner == null) return;
                runner.Signal();
            }
        }

        private Runner GetFreeRunner()
        {
            // Every idle runner tries to keep on
            if (_idleRunners.Count <= 0) return null;
            // Idle runners are inserted at index 0, so the most recently idled one is taken first
            // and the older ones can time out.
            var runner = _idleRunners.Dequeue();
            // Ensure it will be reused immediately
            _activeRunners.AddOnce(runner);
            return runner;
        }

        private Runner CreateRunner()
        {
            // Only active runners count towards the limit; idle ones are reused first by Run.
            if (MaxRunners.HasValue && _activeRunners.Count >= MaxRunners) return null;
            Runner runner = new Runner();
            _activeRunners.Add(runner);
            runner.SetFiber(Fiber.Start<Runner>($"FiberPool runner #{++_runnerIndex}", Run, runner, StackSize, ThreadPriority.Normal));
            // When a fiber exits, the runner must not stay listed anywhere, or it would be
            // signalled with no thread behind it.
            runner.GetFiber().Exit += (s, a) =>
            {
                lock (SyncRoot)
                {
                    if (_activeRunners.Remove(runner))
                        Log9.WriteWarning("Removed fiber from active pool at fiber exit");
                    if (_idleRunners.Remove(runner))
                        Log9.WriteWarning("Removed fiber from available pool at fiber exit");
                }
            };
            return runner;
        }

        /// <summary>
        /// Runs units of work
        /// </summary>
        /// <param name="runner">The runner.</param>
        private void Run(Runner runner)
        {
            try
            {
                for (; ; )
                {
                    // Two waits in a row: a runner exits only after twice the stored delay passes
                    // with no work.
                    var workUnit = GetNextWorkUnit() ?? WaitOutAndGetNextWorkUnit(runner) ?? WaitOutAndGetNextWorkUnit(runner);
                    if (workUnit == null) break;
                    RunNow(workUnit);
                }
            }
            catch (ThreadAbortException)
            {
                // app ends: exit
            }
            catch (Exception e)
            {
                Log9.WriteError("Unhandled exception in FiberPool.WorkUnit: {0}", e);
            }
            // Whatever ends the loop, the runner leaves the active list.
            lock (SyncRoot)
                _activeRunners.Remove(runner);
        }

        private PoolAction GetNextWorkUnit()
        {
            lock (SyncRoot)
                return _workUnits.TryDequeueOrDefault();
        }

        private PoolAction WaitOutAndGetNextWorkUnit(Runner runner)
        {
            lock (SyncRoot)
            {
                // Makes us idle again!
                _activeRunners.Remove(runner);
                // Made idle before waiting so Run can find and signal it during the wait.
                _idleRunners.Insert(0, runner);
            }
            // Wait for something to do this fibers life
            runner.WaitForWork(_retainDelayMs);
            lock (SyncRoot)
            {
                // was there something to do anyway?
                _idleRunners.Remove(runner);
                _activeRunners.Remove(runner);
                PoolAction workUnit = _workUnits.TryDequeueOrDefault();
                // If something arrived at ending time, keep the runner active for it
                if (workUnit != null)
                    _activeRunners.Add(runner);
                return workUnit;
            }
        }

        /// <summary>
        /// Runs a piece of work.
        /// </summary>
        /// <param name="action">The action.</param>
        private void RunNow(PoolAction action)
        {
            // An exception from one action is logged and the runner keeps serving the queue.
            try
            {
                action.Execute();
            }
            catch (ThreadAbortException)
            {
                // app ends: exit
            }
            catch (Exception e)
            {
                Log9.WriteError("Unhandled exception in FiberPool.RunNow: {0}", e);
            }
        }
        #endregion

        #region Cleanup
        private void Cleanup()
        {
            CleanupInner(_activeRunners);
            CleanupInner(_idleRunners);
        }

        private void CleanupInner(IList<Runner> runners)
        {
            // Each list is cleaned under its own lock, so the two passes are not atomic together.
            lock (SyncRoot)
            {
                // are there empty fibers in the pool?
                var emptyRunners = runners.Where(r => r.IsExited()).ToArray();
                if (emptyRunners.Length != 0)
                {
                    Log9.WriteWarning("Removed {0} fiber(s) from pool at cleanup time", emptyRunners.Length);
                    runners.RemoveAll(emptyRunners);
                }
            }
        }
        #endregion

        #region Runner class

        private sealed class Runner
        {
            // fiber running the work units
            private Fiber _fiber;

            // wakes the runner when there is something to do
            private readonly AutoResetEvent _action = new AutoResetEvent(false);

            public Fiber GetFiber()
            {
                return _fiber;
            }

            public void SetFiber(Fiber fiber)
            {
                _fiber = fiber;
            }

            public bool WaitForWork(int wait)
            {
                // Returns true when signalled, false after the timeout; the AutoResetEvent clears
                // itself, so one signal wakes one wait.
                return _action.WaitOne(wait);
            }

            public void Signal()
            {
                _action.Set();
            }

            public bool IsExited()
            {
                try
                {
                    // A runner whose fiber is not yet set throws here and is treated as exited.
                    return GetFiber().HasExited;
                }
                catch (NullReferenceException)
                {
                    // got null => very probably has exited
                    return true;
                }
            }
        }
        #endregion

        #region PoolAction class

        private sealed class PoolAction
        {
            private readonly IThreadContext _threadContext;

            private readonly Action _action;

            public PoolAction(Action action)
            {
                _action = action;
                // The caller's thread context is captured when Run is called, not when the action
                // runs.
                _threadContext = Fiber.Current.ThreadContext;
            }

            public void Execute()
            {
                // Applied before the action so it runs under the context of the code that queued
                // it.
                _threadContext.ApplyToCurrent();
                _action();
            }

            /// <summary>
            /// Lets Run pass a plain Action to the queue; the context is captured at that
            /// conversion.
            /// </summary>
            public static implicit operator PoolAction(Action a)
            {
                return new PoolAction(a);
            }
        }
        #endregion
    }
}
