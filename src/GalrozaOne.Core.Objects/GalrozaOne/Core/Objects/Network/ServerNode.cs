using GalrozaOne.IO;
using GalrozaOne.Net.Name;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Network;

/// <summary>
/// Equality compares Host without regard to case, plus Port and TransportSecurity. Affinity is not
/// part of it, so nodes that differ only in affinity are equal.
/// </summary>
[DataContract(Name = "ServerNode")]
[DebuggerDisplay("{Host}:{Port}/{TransportSecurity}, {Affinity}")]
public class ServerNode : IEquatable<ServerNode>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServerNode" /> class.
    /// </summary>
    /// <param name="hostName">The host name.</param>
    /// <param name="affinity">The affinity.</param>
    public ServerNode(string hostName, int affinity)
    {
        (Host, Port) = hostName.SplitHostPort();
        // TransportSecurity stays null here. Only the HostPortTransport constructor sets it.
        Affinity = affinity;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerNode" /> class.
    /// </summary>
    /// <param name="hostPortTransport">The host port transport.</param>
    /// <param name="affinity">The affinity.</param>
    public ServerNode(HostPortTransport hostPortTransport, int affinity)
    {
        Host = hostPortTransport.Host;
        Port = hostPortTransport.Port;
        TransportSecurity = hostPortTransport.Transport;
        Affinity = affinity;
    }

    /// <summary>
    /// Tabs and spaces both separate host from affinity. With RemoveEmptyEntries a run of them
    /// counts as one, so "backup1:9000 \t 5" splits into "backup1:9000" and "5".
    /// </summary>
    private static readonly char[] line_separator_pattern = ['\t', ' '];

    /// <summary>
    /// Gets the host name.
    /// </summary>
    /// <value>The host name.</value>
    [DataMember(Name = "Host")]
    public string Host { get; init; }

    /// <summary>
    /// Gets the nice host name.
    /// </summary>
    public string NiceHost => GetNiceServerName(Host);

    /// <summary>
    /// Gets the host name.
    /// </summary>
    /// <value>The host name.</value>
    public string HostName => Port is null ? Host : $"{Host}:{Port}";

    /// <summary>
    /// Gets the host port.
    /// </summary>
    /// <value>The host port.</value>
    [DataMember(Name = "Port", EmitDefaultValue = false)]
    public int? Port { get; init; }

    /// <summary>
    /// Gets the transport.
    /// </summary>
    /// <value>The transport.</value>
    [DataMember(Name = "Transport", EmitDefaultValue = false)]
    public TransportSecurity? TransportSecurity { get; init; }

    /// <summary>
    /// Gets the affinity.
    /// </summary>
    /// <value>The affinity.</value>
    [DataMember(Name = "Affinity")]
    public int Affinity { get; init; }

    /// <summary>
    /// Creates a server node from the server line.
    /// </summary>
    /// <param name="line">The line.</param>
    /// <returns>SErver node</returns>
    public static ServerNode FromServerLine(string? line)
    {
        // Null input yields a null node instead of an exception.
        if (line is null)
            return null;
        // Empty or whitespace-only input gives zero parts and so throws below.
        var parts = line.Trim().Split(line_separator_pattern, StringSplitOptions.RemoveEmptyEntries);
        // Exactly two fields are required. A missing affinity or a third field both throw.
        if (parts.Length != 2)
            throw new FormatException("Format must be “<host> <affinity>” (got “" + line + "”)");
        // Signed values such as "-1" are accepted, and a number outside the int range fails.
        if (!int.TryParse(parts[1], out var affinity))
            throw new FormatException("Can not parse affinity");
        // The host field may carry a port, which the string constructor splits off. ToString
        // writes the same "host[:port] affinity" form but leaves out transport security.
        return new ServerNode(parts[0], affinity);
    }

    /// <summary>
    /// Creates a server node from the server name
    /// </summary>
    /// <param name="name">The name of the server.</param>
    /// <returns>SErver node</returns>
    public static ServerNode FromServerName(string name) => new ServerNode(name, 0);

    /// <summary>
    /// Creates a server node from the server name
    /// </summary>
    /// <param name="names">The name of the servers.</param>
    /// <returns>Server nodes</returns>
    public static IEnumerable<ServerNode> FromServerNames(string names) =>
        names.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(FromServerName);

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
    public override string ToString() => $"{HostName} {Affinity}";

    /// <summary>
    /// Default literal for configuration
    /// </summary>
    /// <returns></returns>
    public string ToLiteral() => ToString();

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    ///   <see langword="true" /> if the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise,
    /// <see langword="false" />.
    /// </returns>
    public bool Equals(ServerNode other) =>
        other != null && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase) &&
        Port == other.Port && TransportSecurity == other.TransportSecurity;

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
    public override bool Equals(object? obj) => Equals(obj as ServerNode);

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
    public override int GetHashCode() => Host.GetSafeHashCode();

    /// <summary>
    /// Determines whether this instance is local.
    /// </summary>
    /// <returns><c>true</c> if this instance is local; otherwise, <c>false</c>.</returns>
    public virtual bool IsLocal() => DnsEx.IsLocalHost(Host);

    /// <summary>
    /// Determines whether host matches the self, meaning the local domain
    /// </summary>
    /// <param name="host">The host.</param>
    /// <returns></returns>
    public static bool IsSelf(string host) => host.EndsWith(".corp-a.example") || host.EndsWith(".corp-b.example");

    /// <summary>
    /// Gets the name of the nice server.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <returns>Displayable server name</returns>
    public static string GetNiceServerName(string host) => host.ToLower().TrimEnd(".corp-b.example", StringComparison.Ordinal);
}
