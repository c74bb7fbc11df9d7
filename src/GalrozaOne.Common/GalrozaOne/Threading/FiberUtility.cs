using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Utility;

namespace GalrozaOne.Threading
{
    public static class FiberUtility
    {
        public static IEnumerable<TResult> SelectParallel<TSource, TResult>(this IEnumerable<TSource> enumerable, Func<TSource, TResult> selector, int maxThreads)
        {
            // The enumerator is shared by all workers, so MoveNext and Current are read together
            // under its lock; the selector then runs outside it, so items are handled
            // concurrently.
            var sourceEnumerator = enumerable.GetEnumerator();
            var results = new List<TResult>();
            var fibers = new List<Fiber>();

            // each worker pulls items from the shared source until it is exhausted
            void Process(int unused)
            {
                while (true)
                {
                    TSource item;
                    lock (sourceEnumerator)
                    {
                        if (!sourceEnumerator.MoveNext())
                            break;
                        item = sourceEnumerator.Current;
                    }
                    var result = selector(item);
                    lock (results)
                        results.Add(result);
                }
            }

            // With maxThreads of zero or less, no worker starts, the fibers list is empty on the
            // first check, and the sequence ends with no items.
            for (var threadIndex = 0; threadIndex < maxThreads; threadIndex++)
            {
                var fiber = Fiber.Start("//#" + (threadIndex + 1), Process, UnitsUtility.KiB(16));
                fibers.Add(fiber);
                fiber.Exit += delegate
                {
                    lock (fibers)
                        fibers.Remove(fiber);
                };
            }

            while (true)
            {
                lock (results)
                {
                    // Results are yielded in completion order, not source order, and the results
                    // lock is held while the consumer handles each yielded value, so workers block
                    // on Add until the batch is drained.
                    foreach (var result in results)
                        yield return result;
                    results.Clear();
                }

                // Fibers remove themselves on Exit, so an empty list means every worker has
                // finished and no more results can be added.
                lock (fibers)
                {
                    if (!fibers.Any())
                    {
                        // Picks up results a worker added between the drain above and its exit, so
                        // nothing is lost when the last worker finishes in that gap.
                        foreach (var result in results)
                            yield return result;
                        yield break;
                    }
                }

                // Polls every millisecond rather than waiting on a signal, so results arrive in
                // batches of whatever finished since the last pass.
                Fiber.Sleep(1);
            }
        }

        // Return the results that satisfy this condition.
        public static IEnumerable<TItem> WhereParallel<TItem>(this IEnumerable<TItem> items,
               Func<TItem, bool> where, int maxThreads)
        {
            // Project each element into a tuple that
            // stores both the element and its Boolean value.
            IEnumerable<Tuple<TItem, bool>> tuples =
               items.SelectParallel((TItem item) =>
                    Tuple.Create(item, where(item)),
                 maxThreads);

            // Filter based on the Boolean, and then
            // Project back into a sequence of T elements.
            return tuples.Where(t => t.Item2).Select(t => t.Item1);
        }

        #region Sleep on nullable
        /// <summary>
        /// Sleeps the specified amount of time if available.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        public static void Sleep(this TimeSpan? timeSpan)
        {
            // A null span means no wait at all, so callers can pass an optional delay straight
            // through.
            if (timeSpan.HasValue)
                Fiber.Sleep(timeSpan.Value);
        }

        /// <summary>
        /// Sleeps the specified amount of time if available.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        public static void Sleep(this TimeSpan timeSpan)
        {
            Fiber.Sleep(timeSpan);
        }
        #endregion

        public static System.Threading.Tasks.Task SleepAsync(this TimeSpan timeSpan) =>
            System.Threading.Tasks.Task.Delay(timeSpan);

        /// <summary>
        /// Waits the specified amount of time for completion, then interrupts.
        /// </summary>
        /// <param name="fiber">The fiber.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns><c>false</c> if interrupted, <c>true</c> if normally completed</returns>
        public static bool WaitInterrupt(this Fiber fiber, TimeSpan timeout)
        {
            // if completed on timeout, return that
            if (fiber.Wait(timeout))
                return true;

            // otherwise interrupt and return false
            fiber.Interrupt();
            // The fiber has only been asked to stop; it may still be running when this returns.
            return false;
        }

        /// <summary>
        /// Waits the interrupt.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public static bool WaitInterrupt(Action action, TimeSpan timeout)
        {
            // The fiber name gets a new Guid so that concurrent calls never share a name.
            return Fiber.Start($"WaitInterrupt-{Guid.NewGuid()}", action).WaitInterrupt(timeout);
        }

        /// <summary>
        /// Executes the action on each item of the items, with parallelism.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="action">The action, invoked on each item.</param>
        /// <param name="maximumThreadsCount">The maximum threads count (<c>null</c> means automatic).</param>
        public static void ParallelForEach<TItem>(this IEnumerable<TItem> items, Action<TItem> action, int? maximumThreadsCount = null)
        {
            Fiber.ForEach(items, action, FiberParallelMode.Parallel, maximumThreadsCount);
        }

        /// <summary>
        /// Executes the action on each item of the items, and collects integer result, with parallelism.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="func">The function, invoked on each item.</param>
        /// <param name="maximumThreadsCount">The maximum threads count (<c>null</c> means automatic).</param>
        public static int ParallelSum<TItem>(this IEnumerable<TItem> items, Func<TItem, int> func, int? maximumThreadsCount = null)
        {
            var result = 0;
            // Workers add concurrently, so Interlocked.Add keeps the total exact; like any int
            // sum, it can overflow.
            Fiber.ForEach(items, item => System.Threading.Interlocked.Add(ref result, func(item)), FiberParallelMode.Parallel, maximumThreadsCount);
            return result;
        }
    }
}
