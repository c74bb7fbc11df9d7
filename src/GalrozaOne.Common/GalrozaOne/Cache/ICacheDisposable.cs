/*
 * Contract exposing a single DisposeCache method, apart from IDisposable.
 */
namespace GalrozaOne.Cache;

public interface ICacheDisposable
{
    void DisposeCache();
}
