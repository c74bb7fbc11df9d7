/*
 * Contract for streams exposing ActualDispose as a disposal step separate from the usual one.
 */
namespace GalrozaOne.IO;

public interface IRetainedStream
{
    void ActualDispose();
}
