using System;
using GalrozaOne.Aspect;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Disposable class, automatically disposing given object
    /// </summary>
    [LightDispose]
    public class Disposable : IAutoDisposable, IDisposable
    {
        /// <summary>
        /// Callback run on disposal; it is not checked for null, so a null callback fails only when
        /// disposed.
        /// </summary>
        private readonly Action _disposer;

        private Disposable(Action disposer)
        {
            _disposer = disposer;
        }


        /// <summary>
        /// Called through the LightDispose aspect rather than directly; the disposing flag is
        /// ignored and the callback runs in both cases.
        /// </summary>
        void IAutoDisposable.LightDispose(bool disposing)
        {
            _disposer();
        }

        /// <summary>
        /// Creates a disposable.
        /// </summary>
        /// <param name="disposer">The disposer callback.</param>
        /// <returns>a disposable IDisposable object to be called by using( ) { }</returns>
        public static IDisposable Create(Action disposer)
        {
            return new Disposable(disposer);
        }

        /// <summary>
        /// Creates a disposable.
        /// </summary>
        /// <typeparam name="TArg1">The type of the first argument.</typeparam>
        /// <param name="disposer">The disposer callback.</param>
        /// <param name="arg1">The first argument.</param>
        /// <returns>a disposable IDisposable object to be called by using( ) { }</returns>
        public static IDisposable Create<TArg1>(Action<TArg1> disposer, TArg1 arg1)
        {
            // Captures arg1 at creation time, so the callback receives the value as it was when
            // Create was called.
            return Create(() => disposer(arg1));
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Disposal is routed through LightDispose so the aspect decides when LightDispose on
            // this instance is invoked.
            LightDispose.DisposeSurrogate(this);
        }
    }
}
