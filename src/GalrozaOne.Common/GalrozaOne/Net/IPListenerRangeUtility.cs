namespace GalrozaOne.Net
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using Utility;

    /// <summary>
    /// Enumeration of <see cref="IPAddress"/> from a range.
    /// </summary>
    public static class IPListenerRangeUtility
    {
        /// <summary>
        /// Gets the addresses from a range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public static IEnumerable<IPAddress> GetAddresses(this IPListenerRange range)
        {
            // Any and Loopback map directly to wildcard or loopback addresses per supported family
            // instead of scanning interfaces.
            if (range == IPListenerRange.Any)
            {
                // An address family is yielded only when the OS supports it, so a binding is never
                // attempted on an unavailable stack.
                if (OSSupportsIPv4())
                    yield return IPAddress.Any;
                if (OSSupportsIPv6())
                    yield return IPAddress.IPv6Any;
            }
            else if (range == IPListenerRange.Loopback)
            {
                if (OSSupportsIPv4())
                    yield return IPAddress.Loopback;
                if (OSSupportsIPv6())
                    yield return IPAddress.IPv6Loopback;
            }
            else
                foreach (var address in range.GetMatchingAddresses())
                    yield return address;
        }

        /// <summary>
        /// Determines whether IPv4 is supported.
        /// </summary>
        /// <returns></returns>
        private static bool OSSupportsIPv4()
        {
            return Socket.OSSupportsIPv4;
        }

        /// <summary>
        /// Determines whether IPv6 is supported.
        /// </summary>
        /// <returns></returns>
        private static bool OSSupportsIPv6()
        {
            return Socket.OSSupportsIPv6;
        }

        /// <summary>
        /// Gets the local addresses matching the range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        private static IEnumerable<IPAddress> GetMatchingAddresses(this IPListenerRange range)
        {
            // Each local address is checked against the range here as well, on top of the
            // filtering already done in GetAddressesParsed.
            foreach (var address in range.GetAddressesParsed())
                if (IPAddressUtility.GetAddressRange(address).Match(range))
                    yield return address;
        }

        /// <summary>
        /// Gets the addresses.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        private static IEnumerable<IPAddress> GetAddressesParsed(this IPListenerRange range)
        {
            // Local addresses are enumerated each time this sequence is iterated, because the
            // lambda runs lazily.
            return IPAddressUtility.GetAddresses().Where(a => MatchAddress(a, range));
        }

        /// <summary>
        /// Matches the address.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        private static bool MatchAddress(IPAddress address, IPListenerRange range)
        {
            return IPAddressUtility.GetAddressRange(address).Match(range);
        }
    }
}
