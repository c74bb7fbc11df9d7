using System;
using System.Collections.Generic;
using System.Reflection;
using GalrozaOne.Activity;
using GalrozaOne.Aspect;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.MrAdvice.Introduction;
using GalrozaOne.Utility;

namespace GalrozaOne.Threading
{
    /// <summary>
    /// Forks a method invocation.
    /// 
    /// e.g.
    /// 
    /// <![CDATA[ [Fork]
    /// public void DoStuffSlowly()
    /// {
    ///     Thread.Sleep(10000);
    ///     Console.WriteLine("And it's done!");
    /// }
    /// 
    /// DoStuffSlowly();
    /// Console.Writeline("I said it WAS DONE?!");]]>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ForkAttribute : Advice, IMethodAdvice, IMethodInfoAdvice
    {
        private bool killExisting;
        private bool activityKeepAlive;
        private int delay;

        /// <summary>
        /// Gets or sets whether existing forked threads will be killed at new invocation.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [kill existing]; otherwise, <c>false</c>.
        /// </value>
        public bool KillExisting
        {
            get { return killExisting; }
            set { killExisting = value; }
        }

        /// <summary>
        /// Gets or sets whether a fork will keep the activity alive (i.e. prevent monitor to automatically exit).
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automatic exit]; otherwise, <c>false</c>.
        /// </value>
        public bool ActivityKeepAlive
        {
            get { return activityKeepAlive; }
            set { activityKeepAlive = value; }
        }

        /// <summary>
        /// Gets or sets a delay before running the method.
        /// </summary>
        /// <value>
        /// Delay in milliseconds
        /// </value>
        public int Delay { get { return delay; } set { delay = value; } }

        /// <summary>
        /// [internal] Fibers introduced to track, kill children
        /// </summary>
        [NonSerialized]
        public IntroducedField<IDictionary<MethodBase, Fiber>> Fibers;
        /// <summary>
        /// Returns (and possibly creates) a dictionary of fibers.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        private IDictionary<MethodBase, Fiber> GetFibers(AdviceContext context)
        {
            // Fibers are stored per advised instance, so each instance tracks its own forked
            // calls.
            var fibers = Fibers[context];
            if (fibers == null)
                Fibers[context] = fibers = new Dictionary<MethodBase, Fiber>();
            return fibers;
        }

        /// <summary>
        /// Gets the fiber identified by the method in the context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        private Fiber Get(MethodAdviceContext context)
        {
            var fibers = GetFibers(context);
            lock (fibers)
            {
                Fiber fiber;
                // A method with no recorded fiber gives null, which Advise treats as nothing to
                // interrupt.
                fibers.TryGetValue(context.TargetMethod, out fiber);
                return fiber;
            }
        }

        /// <summary>
        /// Sets the fiber associated to the method in the context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="value">The fiber.</param>
        private void Set(MethodAdviceContext context, Fiber value)
        {
            var fibers = GetFibers(context);
            lock (fibers)
            {
                if (value == null)
                {
                    // Passing null clears the entry, so a finished fork is not interrupted by a
                    // later call.
                    fibers.Remove(context.TargetMethod);
                    return;
                }

                fibers[context.TargetMethod] = value;
            }
        }

        /// <summary>
        /// Checks that the advised method can be forked.
        /// </summary>
        /// <param name="context">The method info context.</param>
        void IMethodInfoAdvice.Advise(MethodInfoAdviceContext context)
        {
            var methodInfo = context.TargetMethod as MethodInfo;
            if (methodInfo == null)
                return;
            // A forked call returns before the method has run, so a return value could not reach
            // the caller; this is checked when the method is advised rather than when it is
            // called.
            if (methodInfo.ReturnType != typeof(void))
                throw new InvalidOperationException("Impossible to run asynchronously a non-void method (you MoFo!)");
            // KillExisting stores fibers per instance, so static methods are refused here.
            if (KillExisting && context.TargetMethod.IsStatic)
                throw new InvalidOperationException("The KillExisting property can only work on non-static methods");
        }

        /// <summary>
        /// Advises the method invocation
        /// </summary>
        /// <param name="context">The method invocation context.</param>
        void IMethodAdvice.Advise(MethodAdviceContext context)
        {
            if (KillExisting)
            {
                var existing = Get(context);
                // no need to kill ourselves: we won't anyway
                if (existing != null && !existing.HasExited)
                    existing.Interrupt();
            }
            // Context, delay and keep-alive flag go in as fiber arguments, and the lambda uses
            // only its parameters c, d and a.
            var fiber = Fiber.Start("(run apart) " + context.TargetMethod.Name, new Action<MethodAdviceContext, int, bool>((c, d, a) =>
            {
                // When ActivityKeepAlive is set, the activity lock is held for the whole run,
                // including the delay; otherwise the using statement gets null and does nothing.
                using (a ? ActivityRegistry.Lock() : null)
                {
                    // A delay of zero or less runs the method at once.
                    if (d > 0)
                        Fiber.Sleep(d);
                    c.Proceed();
                }
            }), context, Delay, ActivityKeepAlive);
            // Only with KillExisting is the new fiber recorded, so a later call can interrupt it;
            // its Exit handler removes the entry afterwards.
            if (KillExisting)
            {
                Set(context, fiber);
                fiber.Exit += (s, a) =>
                {
                    var fibers = GetFibers(context);
                    lock (fibers)
                    {
                        Fiber current;
                        // Only the entry still holding this fiber is cleared.
                        if (fibers.TryGetValue(context.TargetMethod, out current) && current == fiber)
                            fibers.Remove(context.TargetMethod);
                    }
                };
            }
        }
    }
}
