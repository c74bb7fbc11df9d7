using System;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.Activity
{
    /// <summary>
    ///   Define method in a class that prevents ActivityMonitor to update start of last known idle activity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActivityKeepAlive : Attribute, IMethodAdvice
    {
        /// <summary>
        /// Holds the registry lock for the whole call, so the activity counts as recent while the
        /// method runs.
        /// </summary>
        public void Advise(MethodAdviceContext context)
        {
            using (ActivityRegistry.Lock())
                context.Proceed();
        }
    }
}
