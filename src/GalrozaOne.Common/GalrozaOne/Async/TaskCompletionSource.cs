using System;
using System.Threading.Tasks;

namespace GalrozaOne.Async
{
    /// <summary>
    /// Completion source whose result type is known only at run time.
    /// </summary>
    public abstract class TaskCompletionSource
    {
        public abstract Task Task { get; }

        public abstract void SetResult(object result);

        public abstract void SetException(Exception exception);

        /// <summary>
        /// Creates a completion source whose task is a Task&lt;resultType&gt;; a void result gives a
        /// Task&lt;object&gt;.
        /// </summary>
        public static TaskCompletionSource Create(Type resultType)
        {
            if (resultType == null || resultType == typeof(void))
                resultType = typeof(object);
            return (TaskCompletionSource)Activator.CreateInstance(typeof(TypedTaskCompletionSource<>).MakeGenericType(resultType));
        }
    }
}
