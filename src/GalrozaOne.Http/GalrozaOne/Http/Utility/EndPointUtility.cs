/*
 * Converts between "host:port" text, IP and DNS endpoints, and display strings. Text is split into
 * a host and an optional port, and the host becomes an IPEndPoint when it parses as an IP literal,
 * otherwise a DnsEndPoint. A DnsEndPoint can be resolved to an IPEndPoint through a
 * caller-supplied or fallback resolver, which prefers IPv4. IPv4-mapped IPv6 addresses are
 * unwrapped to plain IPv4 for display.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace GalrozaOne.Http.Utility
{
    public static class EndPointUtility
    {
        public static EndPoint CreateEndPoint(string host, int port)
        {
            if (IPAddress.TryParse(host, out var ipAddress))
                return new IPEndPoint(ipAddress, port);
            return new DnsEndPoint(host, port);
        }

        public static EndPoint ToEndPoint(this string hostAndPort, int defaultPort)
        {
            var (host, port) = GetHostAndPort(hostAndPort);
            return CreateEndPoint(host, port ?? defaultPort);
        }

        /// <summary>
        /// Anything that is not an IPEndPoint is cast to DnsEndPoint, so other EndPoint types throw
        /// InvalidCastException.
        /// </summary>
        public static int GetPort(this EndPoint endPoint)
        {
            if (endPoint is IPEndPoint ipEndPoint)
                return ipEndPoint.Port;
            return ((DnsEndPoint)endPoint).Port;
        }

        public static (string host, int? port) GetHostAndPort(string hostAndPort)
        {
            // A '[' marks a bracketed IPv6 literal. Any other colon is treated as the host/port
            // separator, so an unbracketed IPv6 literal takes the hostname path.
            if (hostAndPort.Contains(':'))
            {
                if (hostAndPort.Contains('['))
                    return GetHostAndPortIPv6(hostAndPort);
                return GetHostAndPortHostname(hostAndPort);
            }
            return (hostAndPort, null);
        }

        private static (string host, int? port) GetHostAndPortHostname(string hostAndPort)
        {
            // This splits at the first colon only. int.Parse throws FormatException for a
            // non-numeric or empty port, such as "host:".
            var parts = hostAndPort.Split(new[] { ':' }, 2);
            return (parts[0], int.Parse(parts[1]));
        }

        private static (string host, int? port) GetHostAndPortIPv6(string hostAndPort)
        {
            // in this situation, it may end with ']'
            if (hostAndPort.IndexOf(']') == hostAndPort.Length - 1)
                return (hostAndPort, null);
            // Splitting at the last colon keeps the brackets in the host, so "[::1]:8080" gives
            // host "[::1]" and port 8080.
            var host = hostAndPort.Substring(0, hostAndPort.LastIndexOf(':'));
            var portString = hostAndPort.Substring(hostAndPort.LastIndexOf(':') + 1);
            return (host, int.Parse(portString));
        }

        public static string GetHost(this EndPoint endPoint)
        {
            if (endPoint is IPEndPoint ipEndPoint)
                return ipEndPoint.Address.ToString();
            var dnsEp = (DnsEndPoint)endPoint;
            return dnsEp.Host;
        }

        public static IPEndPoint ResolveToIPEndPoint(this EndPoint endPoint, Func<string, IPAddress[]>? nameResolution = null)
        {
            if (endPoint is IPEndPoint ep)
                return ep;
            var dnsEp = (DnsEndPoint)endPoint;
            // The resolver the caller passes is used when given; otherwise
            // HttpClientParameters.NameResolutionFallback is used.
            var addressList = (nameResolution ?? HttpClientParameters.NameResolutionFallback)(dnsEp.Host);
            // select one IPv4 first, or else IPv6
            var address = addressList.FirstOrDefault(e => e.AddressFamily == AddressFamily.InterNetwork) ??
                          addressList.FirstOrDefault(e => e.AddressFamily == AddressFamily.InterNetworkV6);
            // This case is reached when no IPv4 or IPv6 address was returned, including an empty
            // list.
            if (address == null)
            {
                Console.WriteLine($"********************* Unable to resolve with method {nameResolution}, got {addressList.Length} answers, throwing exception");
                throw new SocketException();
            }
            return new IPEndPoint(address, dnsEp.Port);
        }

        private static bool IsIPv4MappedToIPv6(byte[] address)
        {
            // This matches the ::ffff:a.b.c.d layout, with ten zero bytes followed by two 0xFF
            // bytes. It indexes up to byte 11, so it expects the 16-byte IPv6 array.
            return address[0] == 0 && address[1] == 0 && (address[2] == 0 && address[3] == 0) && ((address[4] == 0 && address[5] == 0 && (address[6] == 0 && address[7] == 0) && (address[8] == 0 && address[9] == 0 && (address[10] == byte.MaxValue)) && address[11] == byte.MaxValue));
        }

        public static IPAddress? AsIPv4(this IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
                return address;
            if (address.AddressFamily != AddressFamily.InterNetworkV6)
                return null;
            var addressBytes = address.GetAddressBytes();
            if (IsIPv4MappedToIPv6(addressBytes))
                return new IPAddress(addressBytes.Skip(12).ToArray());
            return null;
        }

        public static IPEndPoint? AsIPv4EndPoint(this IPEndPoint ipEndPoint)
        {
            if (ipEndPoint.AddressFamily == AddressFamily.InterNetwork) 
                return ipEndPoint;
            var ipV4 = ipEndPoint.Address.AsIPv4();
            // An IPv6 address that is not mapped is returned unchanged with its port.
            if(ipV4 == null)
                return ipEndPoint;
            return new IPEndPoint(ipV4, ipEndPoint.Port);
        }

        public static string ToDisplayString(this IPEndPoint ipEndPoint)
        {
            return (ipEndPoint.AsIPv4EndPoint() ?? ipEndPoint).ToString();
        }


        public static string ToDisplayString(this EndPoint endPoint)
        {
            if (endPoint is IPEndPoint ipEndPoint)
                return ToDisplayString(ipEndPoint);
            // A DnsEndPoint falls back to its own ToString.
            return endPoint.ToString();
        }
    }
}
