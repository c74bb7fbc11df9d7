using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Proxy;

/// <summary>
/// Proxy description, used for configuration
/// </summary>
[DebuggerDisplay("{ToLiteral()}")]
[DataContract(Name = "ProxyDescription")]
public class ProxyDescription : ILiteralParameter, ILiteralParameterFactory
{
    /// <summary>
    /// Represents a "none" literal used to specify a proxy setting that indicates no proxy should be used.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The "none" literal is a constant string value that can be used to indicate that no proxy should be used for HTTP connections.
    /// </para>
    /// <para>
    /// It is commonly used in settings or options to specify a proxy configuration that is not using any proxy.
    /// </para>
    /// <para>
    /// For example, in the <see cref="ProxyDescriptionType"/> enum, the "None" value represents the absence of a proxy configuration.
    /// </para>
    /// </remarks>
    /// <seealso cref="ProxyDescription"/>
    public const string NoneLiteral = "none";

    /// <summary>
    /// The literal string "wpad" which represents the WPAD (Web Proxy Auto-Discovery) protocol. The WPAD protocol is used to automatically discover and configure the use of web proxies in a network environment.
    /// </summary>
    /// <remarks>
    /// WPAD is a protocol that allows clients to automatically discover and configure the use of web proxies in a network environment. It simplifies the process of configuring web browsers to use proxies by automatically discovering the appropriate proxy server to use based on the network configuration.
    /// </remarks>
    public const string WpadLiteral = "wpad";

    /// <summary>
    /// Represents the WPAD auto literal used to specify that the proxy configuration should be automatically determined.
    /// </summary>
    public const string AutoLiteral = "auto";

    /// <summary>
    /// Lazily created shared instances for the fixed descriptions; the ??= is not synchronised, so
    /// concurrent first calls may each build one, which the value-based Equals tolerates.
    /// </summary>
    private static ProxyDescription? _none;
    private static ProxyDescription? _wpad;
    private static ProxyDescription? _auto;

    /// <summary>
    /// Gets the type of the proxy description.
    /// </summary>
    /// <value>
    /// The type of the proxy description.
    /// </value>
    [DataMember(Name = "Type")]
    public ProxyDescriptionType Type { get; init; }

    /// <summary>
    /// Gets the proxy or PAC.
    /// Contains the proxy URL (with http, https or socks scheme) or PAC URL, or null for none or wpad.
    /// </summary>
    /// <value>
    /// The proxy or PAC.
    /// </value>
    [DataMember(Name = "ProxyOrPac", EmitDefaultValue = false)]
    public Uri? ProxyOrPac { get; init; }

    private ProxyDescription(ProxyDescriptionType type, Uri? proxyOrPac) => (Type, ProxyOrPac) = (type, proxyOrPac);

    /// <summary>
    /// Rebuilds a description from its literal form and rejects any literal Parse cannot classify,
    /// as FromLiteral does.
    /// </summary>
    protected ProxyDescription(string literal, StreamingContext context)
    {
        var (type, uri) = Parse(literal);
        if (type is null)
            throw new ArgumentException(literal);
        Type = type.Value;
        ProxyOrPac = uri;
    }

    /// <summary>
    /// Represents a proxy description that indicates no proxy should be used.
    /// </summary>
    /// <remarks>
    /// This property represents a proxy description with the <see cref="ProxyDescriptionType.None"/> type,
    /// indicating that no proxy should be used for HTTP connections.
    /// </remarks>
    /// <seealso cref="ProxyDescriptionType.None"/>
    /// <seealso cref="ProxyDescription"/>
    public static ProxyDescription None => _none ??= new ProxyDescription(ProxyDescriptionType.None, null);

    /// <summary>
    /// Represents a proxy description that indicates the use of a WPAD (Web Proxy Auto-Discovery) protocol for automatically discovering and configuring the use of web proxies in a network environment.
    /// </summary>
    /// <remarks>
    /// The WPAD protocol is used to automatically discover and configure the use of web proxies in a network environment. It eliminates the need for manual configuration of web browsers to use a proxy server. When using the WPAD protocol, clients search for the appropriate proxy server based on the network configuration and dynamically retrieve the proxy settings from the discovered WPAD server.
    /// </remarks>
    /// <seealso cref="ProxyDescription"/>
    /// <seealso cref="ProxyDescriptionType.Wpad"/>
    public static ProxyDescription Wpad => _wpad ??= new ProxyDescription(ProxyDescriptionType.Wpad, null);

    /// <summary>
    /// Gets the WPAD auto proxy description representing the automatic proxy configuration for HTTP connections.
    /// </summary>
    /// <remarks>
    /// The Auto property returns a <see cref="ProxyDescription"/> with the ProxyDescriptionType set to <see cref="ProxyDescriptionType.Auto"/>.
    /// This indicates that the proxy configuration for HTTP connections is determined from the system defaults.
    /// </remarks>
    /// <seealso cref="ProxyDescription"/>
    /// <seealso cref="ProxyDescriptionType"/>
    public static ProxyDescription Auto => _auto ??= new ProxyDescription(ProxyDescriptionType.Auto, null);

    /// <summary>
    /// Creates a custom proxy.
    /// </summary>
    private static (ProxyDescriptionType Type, Uri Uri) CreateCustom(string scheme, string server, int port, string? userInfo) => userInfo.IsNullOrEmpty()
        ? (ProxyDescriptionType.Custom, new Uri($"{scheme}://{server}:{port}"))
        : (ProxyDescriptionType.Custom, new Uri($"{scheme}://{userInfo}@{server}:{port}"));

    /// <summary>
    /// Creates a PAC (Proxy Auto-Config) proxy description.
    /// </summary>
    /// <param name="pacUri">The URI of the PAC file.</param>
    /// <returns>A ProxyDescription object representing the PAC proxy configuration.</returns>
    /// <remarks>
    /// A PAC proxy is used to automatically discover and configure the use of web proxies in a network environment
    /// based on a PAC file. It allows clients to fetch proxy configuration information from the specified PAC URI
    /// and use it for network communication.
    /// </remarks>
    /// <seealso cref="ProxyDescription"/>
    /// <seealso cref="ProxyDescriptionType.Pac"/>
    public static ProxyDescription Pac(Uri pacUri) => new(ProxyDescriptionType.Pac, pacUri);

    /// <summary>
    /// Parses a proxy literal.
    /// </summary>
    private static (ProxyDescriptionType? Type, Uri? Uri) Parse(string? literal)
    {
        // Null and empty input mean no proxy, so an unset setting never throws.
        if (literal.IsNullOrEmpty() || literal.NoCaseEquals(NoneLiteral))
        {
            return (ProxyDescriptionType.None, null);
        }

        if (literal.NoCaseEquals(WpadLiteral))
        {
            return (ProxyDescriptionType.Wpad, null);
        }

        if (literal.NoCaseEquals(AutoLiteral))
        {
            return (ProxyDescriptionType.Auto, null);
        }

        // "scheme=server:port" form, e.g. "socks=host:1080"; index > 0 requires a non-empty
        // scheme, so a leading '=' falls through to the later checks.
        var index = literal.IndexOf('=');
        var schemeIndex = literal.IndexOf("://", StringComparison.OrdinalIgnoreCase);
        if (index > 0 && (schemeIndex < 0 || index < schemeIndex))
        {
            var definition = literal.Substring(0, index);
            var value = literal.Substring(index + 1);
            return ParseCustom(definition, value);
        }

        if (literal.IndexOf("://", StringComparison.OrdinalIgnoreCase) < 0)
            return ParseCustom("http", literal);

        try
        {
            var uri = new Uri(literal);
            // A URI with no path or query beyond '/' names a proxy server and is rebuilt with an
            // explicit port; any real path marks it as the address of a PAC script.
            if (uri.PathAndQuery.TrimEnd('/').IsNullOrEmpty())
            {
                var (type, customUri) = CreateCustom(uri.Scheme, uri.Host, uri.GetSafePort(), uri.UserInfo);
                return (type, customUri);
            }

            return (ProxyDescriptionType.Pac, uri);
        }
        catch (UriFormatException)
        {
        }

        // Reached only for a malformed URI; callers turn the null type into an ArgumentException.
        return (null, null);
    }

    static ILiteralParameter ILiteralParameterFactory.FromLiteral(string? literal) => FromLiteral(literal);

    /// <summary>
    /// Converts a literal string to a ProxyDescription object.
    /// </summary>
    /// <param name="literal">The literal string to convert.</param>
    /// <returns>The ProxyDescription object.</returns>
    /// <remarks>
    /// This method takes a literal string and converts it to a ProxyDescription object. The literal string can be one of the following:
    /// - "none": Represents no proxy should be used for HTTP connections.
    /// - "wpad": Represents the use of a WPAD (Web Proxy Auto-Discovery) protocol for automatically discovering and configuring the use of web proxies in a network environment.
    /// - A custom proxy description in the format: "{scheme}://{userInfo}@{server}:{port}", "{scheme}={server}:{port}" where scheme is "http", "https", or "socks", userInfo is the username and password, server is the server address, and port is the port number.
    ///
    /// If the literal string is null or empty, the method returns a ProxyDescription with type ProxyDescriptionType.None.
    /// </remarks>
    public static ProxyDescription FromLiteral(string? literal)
    {
        // Each call returns a new instance, even for "none", "wpad" and "auto", which compare
        // equal to the shared ones through Equals.
        var (type, uri) = Parse(literal);
        if (type is null)
            throw new ArgumentException(literal);
        return new ProxyDescription(type.Value, uri);
    }

    /// <summary>
    /// Parses a proxy definition string.
    /// </summary>
    /// <param name="definition">The proxy definition string, otherwise <c>null</c>.</param>
    /// <param name="value">The value string.</param>
    /// <returns>The proxy description, or default if the string is not valid.</returns>
    private static (ProxyDescriptionType? Type, Uri? Uri) ParseCustom(string definition, string value)
    {
        // Without ':' only socks and http get a default port, 1080 and 80; any other scheme needs
        // an explicit port or the value is rejected.
        var i = value.IndexOf(':');
        if (i < 0)
        {
            if (definition.NoCaseEquals("socks"))
                return CreateCustom(definition, value, 1080, null);
            if (definition.NoCaseEquals("http"))
                return CreateCustom(definition, value, 80, null);
            return (null, null);
        }

        var server = value.Substring(0, i);
        // A non-numeric port rejects the whole literal rather than falling back to a default.
        if (!int.TryParse(value.Substring(i + 1), out var port))
            return (null, null);
        return CreateCustom(definition, server, port, null);
    }

    /// <summary>
    /// Converts the proxy description to a literal string representation.
    /// </summary>
    /// <returns>The literal string representation of the proxy description.</returns>
    public string ToLiteral()
    {
        // Custom and Pac round-trip through the stored URI, so FromLiteral(ToLiteral()) gives an
        // equal description for those types.
        switch (Type)
        {
            case ProxyDescriptionType.None:
                return NoneLiteral;
            case ProxyDescriptionType.Wpad:
                return WpadLiteral;
            case ProxyDescriptionType.Auto:
                return AutoLiteral;
            case ProxyDescriptionType.Custom:
            case ProxyDescriptionType.Pac:
                return ProxyOrPac?.ToString();
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public string ToLiteralParameter() => ToLiteral();

    /// <summary>
    /// Conversion to <see cref="ProxyConfiguration"/>, thanks to <see cref="ProxyProvider.GetProxyConfiguration"/>
    /// </summary>
    public static implicit operator ProxyConfiguration?(ProxyDescription? proxyDescription) => ProxyProvider.GetProxyConfiguration(proxyDescription);

    /// <summary>
    /// Determines whether the specified <see cref="ProxyDescription" />, is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="ProxyDescription" /> to compare with this instance, otherwise null.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="ProxyDescription" /> is equal to this instance; otherwise, <c>false</c>.</returns>
    private bool Equals(ProxyDescription? other) =>
        other is not null && Type == other.Type && ProxyOrPac == other.ProxyOrPac;

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance, otherwise null.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
    public override bool Equals(object? obj) => Equals(obj as ProxyDescription);

    public override int GetHashCode() => Type.GetHashCode() ^ ProxyOrPac.GetSafeHashCode();
}
