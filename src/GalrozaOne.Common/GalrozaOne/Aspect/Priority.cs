using System;
using System.Threading;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.Aspect
{
    /// <summary>
    /// Runs the method with the specified thread priority.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class Priority : Advice, IMethodAdvice
    {
        private readonly ThreadPriority _priority;

        /// <summary>
        /// Initializes a new instance of the <see cref="Priority" /> class.
        /// </summary>
        /// <param name="priority">The priority.</param>
        public Priority(ThreadPriority priority)
        {
            _priority = priority;
        }

        /// <summary>
        /// Advises the specified method.
        /// </summary>
        /// <param name="context">Execution context.</param>
        public void Advise(MethodAdviceContext context)
        {
            // The priority belongs to the thread, so it is restored in finally even when the
            // method throws.
            var thread = Thread.CurrentThread;
            var previousThreadPriority = thread.Priority;
            // Pooled threads would otherwise keep the changed priority for later unrelated work.
            thread.Priority = _priority;
            try
            {
                context.Proceed();
            }
            finally
            {
                thread.Priority = previousThreadPriority;
            }
        }
    }
}
