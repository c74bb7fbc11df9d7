using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GalrozaOne.Net.Utility;

/// <summary>
/// IP address helpers: local addresses, interfaces and address ranges.
/// </summary>
public static class IPAddressUtility
{
    /// <summary>
    /// Gets the addresses of the local network interfaces.
    /// </summary>
    public static IEnumerable<IPAddress> GetAddresses()
        => NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(i => i.GetIPProperties().UnicastAddresses)
            .Select(a => a.Address);

    /// <summary>
    /// Finds the local network interface holding the address.
    /// </summary>
    /// <param name="ipAddress">The IP address.</param>
    public static NetworkInterface? FindInterface(IPAddress ipAddress)
        => NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(i => i.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ipAddress)));

    /// <summary>
    /// Gets the range of the address: loopback, intranet (private, link-local, unique local) or internet;
    /// <see cref="IPAddressRange.NotValid"/> for unspecified or broadcast addresses.
    /// </summary>
    /// <param name="address">The address.</param>
    public static IPAddressRange GetAddressRange(this IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
            address = address.MapToIPv4();
        if (address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any) || address.Equals(IPAddress.Broadcast) || address.Equals(IPAddress.IPv6None))
            return IPAddressRange.NotValid;
        if (IPAddress.IsLoopback(address))
            return IPAddressRange.Loopback;
        if (address.AddressFamily == AddressFamily.InterNetworkV6)
            return address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6UniqueLocal ? IPAddressRange.Intranet : IPAddressRange.Internet;
        var b = address.GetAddressBytes();
        var isPrivate = b[0] == 10
                        || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
                        || (b[0] == 192 && b[1] == 168)
                        || (b[0] == 169 && b[1] == 254)
                        || (b[0] == 100 && b[1] >= 64 && b[1] <= 127);
        return isPrivate ? IPAddressRange.Intranet : IPAddressRange.Internet;
    }

    /// <summary>
    /// Determines whether the address is an IPv4 or IPv6 one.
    /// </summary>
    public static bool IsIPv4orIPv6(this IPAddress address)
        => address.AddressFamily is AddressFamily.InterNetwork or AddressFamily.InterNetworkV6;

    /// <summary>
    /// Gets the address as displayed (IPv4-mapped IPv6 addresses as IPv4).
    /// </summary>
    public static string ToDisplayString(this IPAddress address)
        => (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();

    /// <summary>
    /// Gets the address in its own family: an IPv4-mapped IPv6 address as IPv4, any other as is.
    /// </summary>
    public static IPAddress AsIPv4v6(this IPAddress address)
        => address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;

    /// <summary>
    /// Gets how far apart two addresses of one family are: their bits XORed, read from the first byte on (at most
    /// 7 bytes, so the distance stays below 2^56); addresses of one network are nearer than those of two.
    /// </summary>
    public static long GetRawDistance(IPAddress address1, IPAddress address2)
    {
        var bytes1 = address1.GetAddressBytes();
        var bytes2 = address2.GetAddressBytes();
        long distance = 0;
        for (var index = 0; index < Math.Min(7, Math.Min(bytes1.Length, bytes2.Length)); index++)
            distance = (distance << 8) | (byte)(bytes1[index] ^ bytes2[index]);
        return distance;
    }
}
