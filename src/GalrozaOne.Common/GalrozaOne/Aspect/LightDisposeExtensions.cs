namespace GalrozaOne.Aspect
{
    /// <summary>
    /// Dispose through <see cref="LightDispose"/>, for types that write their own Dispose.
    /// </summary>
    public static class LightDisposeExtensions
    {
        /// <summary>
        /// Suppresses finalization and calls <see cref="IAutoDisposable.LightDispose"/> with <c>true</c>.
        /// </summary>
        public static void DisposeSurrogate(this IAutoDisposable target) => LightDispose.DisposeSurrogate(target);
    }
}
