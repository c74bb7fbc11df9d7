/*
 * Runs a delegate and turns I/O, socket, disposal, invalid-operation and aggregate failures into
 * HttpTransportException, while any other exception is rethrown unchanged. The callback, when
 * given, sees the same exception that is about to be thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using GalrozaOne.Http.Exceptions;

internal static class ExceptionGuard
{
    public static TResult Execute<TResult>(Func<TResult> func, Action<Exception> onException)
    {
        try
        {
            return func();
        }
        catch (Exception exception)
        {
            var transportException = ConvertException(exception);
            if (transportException == null)
            {
                onException?.Invoke(exception);
                // A bare rethrow keeps the original exception and its stack trace for unmapped
                // types.
                throw;
            }
            onException?.Invoke(transportException);
            throw transportException;
        }
    }

    private static Exception ConvertException(Exception exception)
    {
        if (exception is IOException)
            return new HttpTransportException("I/O error", exception, false);
        if (exception is SocketException)
            return new HttpTransportException("Connection error", exception, false);
        if (exception is ObjectDisposedException)
            return new HttpTransportException("Underlying socket was closed", exception, false);
        if (exception is InvalidOperationException)
            return new HttpTransportException("SSL authentication error", exception, false);
        // Only the first inner exception is examined, recursively; if it maps to nothing, null
        // comes back and the aggregate itself is rethrown.
        if (exception is AggregateException aggregateException)
            return ConvertException(aggregateException.InnerExceptions.First());
        return null;
    }
}
