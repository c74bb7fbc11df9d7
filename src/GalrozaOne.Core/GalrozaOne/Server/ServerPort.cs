using System.Collections.Immutable;
using System.Diagnostics;
using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Server;

/// <summary>
/// An immutable instance describing a server port/protocol
/// </summary>
[DebuggerDisplay("Port={" + nameof(Port) + "}, Ssl={" + nameof(Ssl) + "}")]
public class ServerPort
{
    /// <summary>
    /// Fields are set only in the constructors and never changed, which keeps shared static
    /// instances such as ServerTls immutable.
    /// </summary>
    private readonly int _port;
    private readonly bool _mandatory;
    private readonly bool _ssl;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerPort" /> class.
    /// </summary>
    /// <param name="port">The port number.</param>
    /// <param name="mandatory">if set to <c>true</c> [mandatory].</param>
    /// <param name="ssl">if set to <c>true</c> [SSL].</param>
    public ServerPort(int port, bool mandatory, bool ssl)
    {
        // No range check is made, so any int is accepted as the port, including zero or negative
        // values.
        _ssl = ssl;
        _mandatory = mandatory;
        _port = port;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerPort" /> class.
    /// By default it is not mandatory, not ssl
    /// </summary>
    /// <param name="port">The port number.</param>
    public ServerPort(int port)
    {
        // Same as ServerPort(port, false, false).
        _ssl = false;
        _mandatory = false;
        _port = port;
    }

    /// <summary>
    /// Server port (always TLS).
    /// </summary>
    public static readonly ServerPort ServerTls = new(443, mandatory: true, ssl: true);

    /// <summary>
    /// Appliance port (always TLS).
    /// </summary>
    public static readonly ServerPort ApplianceTls = new(8443, mandatory: true, ssl: true);

    /// <summary>
    /// The server defaults for HTTP protocol.
    /// </summary>
    public static readonly ImmutableArray<ServerPort> HttpServerDefaults = ImmutableCollectionsMarshal.AsImmutableArray(new ServerPort[] { ServerTls });

    /// <summary>
    /// The appliance defaults for HTTP protocol.
    /// </summary>
    public static readonly ImmutableArray<ServerPort> HttpApplianceDefaults = ImmutableCollectionsMarshal.AsImmutableArray(new ServerPort[] { new(443, mandatory: false, ssl: true), ApplianceTls });

    /// <summary>
    /// A message port, on TCP/UDP (UDP backend)
    /// </summary>
    public static readonly ServerPort Udp = new(10999, mandatory: true, ssl: false);

    /// <summary>
    /// The appliance defaults for UDP protocol.
    /// </summary>
    public static readonly ImmutableArray<ServerPort> UdpDefaults = ImmutableCollectionsMarshal.AsImmutableArray(new[] { Udp });

    /// <summary>
    /// Gets the port.
    /// </summary>
    public int Port => _port;

    /// <summary>
    /// Gets a value indicating whether [mandatory].
    /// </summary>
    public bool Mandatory => _mandatory;

    /// <summary>
    /// Gets a value indicating whether [SSL].
    /// </summary>
    public bool Ssl => _ssl;
}
