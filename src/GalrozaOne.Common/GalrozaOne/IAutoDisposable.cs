using System;

namespace GalrozaOne
{
    /// <summary>
    /// A type marked [LightDispose] implements LightDispose; Dispose calls it once with true, after
    /// suppressing finalization (see GalrozaOne.Aspect.LightDispose).
    /// </summary>
    public interface IAutoDisposable : IDisposable
    {
        void LightDispose(bool disposing);

        void IDisposable.Dispose() => Aspect.LightDispose.DisposeSurrogate(this);
    }
}
