/*
 * Resolves a host name by asking several resolvers in array order under one shared time budget,
 * and returns the first answer that comes back without a socket error.
 */
using System;
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Net.Name;

/// <summary>
/// Resolves names by trying each resolver in turn until one succeeds or time runs out
/// </summary>
internal sealed class FallbackDnsResolver : DnsResolverBase
{
    private readonly IDnsResolver[] _resolvers;

    public FallbackDnsResolver(params IDnsResolver[] resolvers)
    {
        _resolvers = resolvers;
    }

    protected override IPAddress[] ResolveAddresses(string hostName, TimeSpan timeout)
    {
        // The deadline is fixed once, so each resolver gets only the time left. With 5 s and a
        // first resolver failing after 3 s, the second gets about 2 s.
        var deadline = GalrozaOne.Time.Now.DateTimeUtc + timeout;
        foreach (var resolver in _resolvers)
        {
            try
            {
                var remaining = deadline - GalrozaOne.Time.Now.DateTimeUtc;
                if (remaining < TimeSpan.Zero)
                    throw CreateSocketException($"Timeout while trying to resolve {hostName}", hostName, null);
                return resolver.GetHostAddresses(hostName, remaining);
            }
            catch (SocketException)
            {
            }
        }

        // Reached when the array is empty or every resolver threw SocketException, including the
        // timeout thrown above, since the catch also swallows that.
        throw CreateSocketException($"Can’t resolve {hostName}", hostName, null);
    }
}
