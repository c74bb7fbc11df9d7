/*
 * List that disposes every element, in list order, when it is disposed through the LightDispose
 * surrogate.
 */
using GalrozaOne.Aspect;

namespace GalrozaOne.Collections;

[LightDispose]
public class DisposableList<T> : List<T>, IAutoDisposable where T : IDisposable
{
    public void LightDispose(bool disposing)
    {
        ForEach(d => d.Dispose());
    }

    public void Dispose()
    {
        GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
}
