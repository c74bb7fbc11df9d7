using System;
using System.Net.Sockets;

sealed partial class CachedDnsResolver
{
    /// <summary>
    /// Waits for an asynchronous operation to complete within the given timeout
    /// </summary>
    /// <typeparam name="TResult">The type of the t result.</typeparam>
    /// <param name="begin">The begin.</param>
    /// <param name="end">The end.</param>
    /// <param name="timeout">The timeout.</param>
    /// <exception cref="SocketException">On timeout or when the operation was disposed</exception>
    private static TResult WaitEnd<TResult>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, TResult> end, TimeSpan timeout)
    {
        // Callback and state are null because completion is observed through the wait handle, not
        // a callback.
        var asyncResult = begin(null, null);
        // On timeout the begun operation is left running and only a SocketException is raised.
        if (asyncResult.AsyncWaitHandle.WaitOne(timeout))
            try
            {
                return end(asyncResult);
            }
            catch (ObjectDisposedException)
            {
                throw new SocketException();
            }

        throw new SocketException();
    }
}

sealed partial class CachedDnsResolver
{
    /// <summary>
    /// Queries the system resolver, waiting at most the given timeout.
    /// </summary>
    private static System.Net.IPAddress[] QueryAddresses(string host, TimeSpan timeout)
        => WaitEnd((callback, state) => System.Net.Dns.BeginGetHostAddresses(host, callback, state), System.Net.Dns.EndGetHostAddresses, timeout);
}
