/*
 * Exception contract that returns a Log9Entry from the one given to WithValues.
 */
namespace GalrozaOne.Exceptions;

public interface ILog9Exception
{
    Log.Log9Entry WithValues(Log.Log9Entry log9Entry);
}
