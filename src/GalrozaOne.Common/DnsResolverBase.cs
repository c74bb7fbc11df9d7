/*
 * Turns a host name or address text into IP addresses: literal addresses and names that
 * DnsEx.IsLocalHost accepts are answered here, and only other names reach the subclass lookup with
 * its cache time. Lookup failures can be wrapped as socket exceptions carrying the name and cause.
 */
using System;
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Utility;

internal abstract class DnsResolverBase : IDnsResolver
{
    protected abstract IPAddress[] ResolveAddresses(string hostNameOrIPString, TimeSpan cacheTime);

    public virtual IPAddress[] GetHostAddresses(string hostNameOrIPString, TimeSpan cacheTime)
    {
        if (IPAddress.TryParse(hostNameOrIPString, out var ipAddress))
            return [ipAddress];
        if (DnsEx.IsLocalHost(hostNameOrIPString))
            return [.. IPAddressUtility.GetAddresses()];
        return ResolveAddresses(hostNameOrIPString, cacheTime);
    }

    protected static SocketException CreateSocketException(FormattableString socketMessage, string domain, Exception exception)
    {
        return new DnsCustomSocketException(socketMessage.ToString(), domain, exception);
    }

    protected sealed class DnsCustomSocketException : SocketException
    {
        private readonly string _socketMessage;
        private readonly string _domain;
        private readonly Exception _exception;

        /// <summary>
        /// Error code zero is passed to the base, so the overridden Message supplies the text.
        /// </summary>
        public DnsCustomSocketException(string socketMessage, string domain, Exception exception = null) : base(0)
        {
            _socketMessage = socketMessage;
            _domain = domain;
            _exception = exception;
        }

        public override string Message => _socketMessage;

        public string GetHostName() => _domain;

        public Exception GetInnerException() => _exception;

        /// <summary>
        /// Falls back to the base behaviour when no inner exception was stored.
        /// </summary>
        public override Exception GetBaseException() => GetInnerException()?.GetBaseException() ?? base.GetBaseException();
    }
}
