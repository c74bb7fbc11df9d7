namespace GalrozaOne.Utility;

/// <summary>
/// Turns an expected exception into a value.
/// </summary>
public static class ExceptionCatch
{
    /// <summary>
    /// Runs <paramref name="func"/>; when it throws <typeparamref name="TException"/>, gives <paramref name="defaultValue"/>.
    /// </summary>
    public static TResult AsDefault<TException, TResult>(Func<TResult> func, TResult defaultValue = default!)
        where TException : Exception
    {
        try
        {
            return func();
        }
        catch (TException)
        {
            return defaultValue;
        }
    }
}
