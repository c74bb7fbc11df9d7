namespace GalrozaOne.IO.Limit
{
    using System;
    using System.Collections.Immutable;
    
    /// <summary>
    /// Extensions for use <see cref="ILimit"/>
    /// </summary>
    /// <remarks>
    /// Originally, this class was made for throttling (that's why it exposes <see cref="Process{TResult}(ValueTuple{ILimit,ILimit,ILimit},Func{TResult},long,long,long)"/>) but it works with other <see cref="ILimit"/> too.
    /// Each <see cref="ILimit"/> may be everything, such as throttle, congestion control, etc.
    /// </remarks>
    public static class ThrottleExtensions
    {
        /// <summary>
        /// Processes a function with two limits.
        /// See <see cref="ILimit.Process{T}"/>
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="t">The limits.</param>
        /// <param name="func">The function to process.</param>
        /// <param name="q1">The quantity for first limit.</param>
        /// <param name="q2">The quantity for second limit.</param>
        /// <returns></returns>
        public static TResult Process<TResult>(this (ILimit, ILimit) t, Func<TResult> func, long q1, long q2)
            => t.Item1.Process(() => t.Item2.Process(func, q2), q1);

        /// <summary>
        /// Processes a function with three limits.
        /// See <see cref="ILimit.Process{T}"/>
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="t">The limits.</param>
        /// <param name="func">The function to process.</param>
        /// <param name="q1">The quantity for first limit.</param>
        /// <param name="q2">The quantity for second limit.</param>
        /// <param name="q3">The quantity for third limit.</param>
        /// <returns></returns>
        public static TResult Process<TResult>(this (ILimit, ILimit, ILimit) t, Func<TResult> func, long q1, long q2, long q3)
            => t.Item1.Process(() => t.Item2.Process(() => t.Item3.Process(func, q3), q2), q1);

        /// <summary>
        /// Processes a function on multiple limits.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="throttles">The limits.</param>
        /// <param name="func">The function to process.</param>
        /// <param name="q">The quantities.</param>
        /// <returns>Function result (we need it because the downstream thread quota wait occurs later in process.</returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static TResult Process<TResult>(this ImmutableArray<ILimit> throttles, Func<TResult> func, params long[] q)
        {
            // Checked first because the recursion peels one limit and one quantity together; a
            // mismatch would desynchronise them or index past the end. An empty quantity array
            // with an empty limit array passes here.
            if (q.Length != throttles.Length)
                throw new InvalidOperationException($"{throttles.Length} have to handle {q.Length} quantities");
            // Recursion base case: with no limits left, the function runs directly, so an empty
            // array means unlimited processing.
            if (throttles.Length == 0)
                return func();
            // The first limit wraps the rest, so limits are entered outermost first and each sees
            // only its own quantity. For example, limits A, B with quantities 10, 20 run A(10)
            // around B(20) around func. The result is threaded back out through every limit.
            return throttles[0].Process(() => throttles.Slice(1, throttles.Length - 1).Process(func, q[1..]), q[0]);
        }
    }
}
