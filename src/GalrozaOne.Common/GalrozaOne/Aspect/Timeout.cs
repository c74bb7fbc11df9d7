using System;
using System.Reflection;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Aspect
{
    /// <summary>
    /// Defines timeout.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class Timeout : Attribute, IMethodAdvice
    {
        /// <summary>
        /// Gets or sets a value indicating whether to throw exception.
        /// </summary>
        /// <value>
        /// <c>true</c> to throw an exception; otherwise, <c>false</c>.
        /// </value>
        public bool ThrowException { get; set; }
        /// <summary>
        /// Gets or sets the delay in seconds.
        /// </summary>
        /// <value>
        /// The delay.
        /// </value>
        public int DelayS { get; set; }

        /// <summary>
        /// Advises the specified method.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <inheritdoc />
        public void Advise(MethodAdviceContext context)
        {
            // Returns normally when the method completes within DelayS seconds; DelayS defaults to
            // 0.
            if (FiberUtility.WaitInterrupt(context.Proceed, DelayS.Seconds()))
                return;
            // Otherwise either throws or returns the return type's default value, so callers
            // cannot tell a timeout from a real default result.
            if (ThrowException)
                throw new TimeoutException($"Method {context.TargetMethod.Name} did not respond in {DelayS}s");
            context.ReturnValue = TypeUtility.Default(((MethodInfo)context.TargetMethod).ReturnType);
        }
    }
}
