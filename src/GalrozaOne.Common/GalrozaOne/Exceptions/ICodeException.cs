/*
 * Exception contract exposing an ExceptionCode through a read-only Code property.
 */
namespace GalrozaOne.Exceptions;

public interface ICodeException
{
    ExceptionCode Code { get; }
}
