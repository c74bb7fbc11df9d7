/*
 * Exception contract exposing a Uri, which may be null.
 */
namespace GalrozaOne.Exceptions;

public interface IUriHolderException
{
    Uri? Uri { get; }
}
