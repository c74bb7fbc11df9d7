/*
 * Weaves the marked class so that Dispose, and the finalizer outside a test environment, both end
 * in the target's IAutoDisposable.LightDispose. An explicit Dispose passes true and the finalizer
 * passes false.
 */
using System;
using GalrozaOne.Information.Platform;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.MrAdvice.Advice.Builder;

namespace GalrozaOne.Aspect
{
    /// <summary>
    ///   LightDispose is a cheaper way to Dispose an instance, by defining a
    ///   LightDispose method.
    ///   In addition, Dispose and Finalize are defined.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LightDispose : Attribute, ITypeWeavingAdvice
    {
        public void Advise(WeavingContext context)
        {
            var disposeMethod = typeof(IDisposable).GetMethod(nameof(IDisposable.Dispose));
            context.TypeWeaver.After(disposeMethod, DisposeSurrogate, WeaverAddFlags.OnSuccess);
            // In a test environment the finalizer is not hooked, so only an explicit Dispose
            // reaches LightDispose.
            if (!PlatformProvider.TestEnvironment)
                context.TypeWeaver.AfterFinalizer(FinalizeSurrogate, WeaverAddFlags.OnSuccess);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the target does not implement IAutoDisposable.
        /// </summary>
        private static void Dispose(object target, bool isDisposing)
        {
            ((IAutoDisposable)target).LightDispose(isDisposing);
        }

        public static void DisposeSurrogate(object target)
        {
            // Suppressing finalization first keeps the finalizer surrogate from calling
            // LightDispose(false) on an already disposed object.
            GC.SuppressFinalize(target);
            Dispose(target, true);
        }

        public static void FinalizeSurrogate(object target)
        {
            Dispose(target, false);
        }
    }
}
