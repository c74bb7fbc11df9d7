using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// Contains server properties.
/// </summary>
[DataContract(Name = "Features")]
public record Features
{
    /// <summary>
    /// Server host name; it should be unique
    /// </summary>
    [DataMember(Name = "HostName")]
    public string HostName { get; init; }

    /// <summary>
    /// Gets the location; ussually ip:port
    /// </summary>
    /// <value>
    /// The location.
    /// </value>
    [DataMember(Name = "Location", EmitDefaultValue = false)]
    public string? Location { get; init; }

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    [DataMember(Name = "Version")]
    public Version Version { get; init; }

    /// <summary>
    /// Gets of sets the version as a string. Otherwise the serializer cannot unmarshal a <see cref="Version"/>.
    /// </summary>
    /// <value>
    /// The literal version.
    /// </value>
    [DataMember(Name = "ServerVersion")]
    public string? LiteralVersion
    {
        // A null Version makes the getter return null.
        get => Version?.ToString();
        // Version.Parse throws on null or malformed text, so a bad "ServerVersion" value makes
        // deserialization fail instead of yielding a default.
        init => Version = Version.Parse(value);
    }

    /// <summary>
    /// Gets the API level.
    /// </summary>
    /// <value>
    /// The API level.
    /// </value>
    [DataMember(Name = "ApiLevel")]
    public Version ApiLevel { get; init; } = new(9, 0);

    /// <summary>
    /// This field only ever holds the sorted copy made by the setter.
    /// </summary>
    private string[]? namespaces;
    /// <summary>
    /// Gets the namespaces this server supports.
    /// </summary>
    /// <value>
    /// The namespaces.
    /// </value>
    [XmlArrayItem("Namespace")]
    [DataMember(Name = "Namespaces")]
    public string[]? Namespaces
    {
        // The array returned here is the sorted copy, not the one that was assigned. Changing its
        // elements afterwards does not update the lookup set.
        get => namespaces;
        set
        {
            // Sorting with the default comparer means two Features built from the same namespaces
            // in any order serialize the same list. A null input stays null rather than becoming
            // an empty array.
            namespaces = value?.OrderBy(_ => _).ToArray();
            // The set is rebuilt together with the array so HasNamespace always matches
            // Namespaces, and lookups ignore case. The array keeps entries that differ only by
            // case, but the set holds just one of them.
            _namespacesSet = namespaces is null ? null : new HashSet<string>(namespaces, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// This is derived state and has no DataMember, so it is only filled through the Namespaces
    /// setter. A deserializer that writes the backing field directly would leave it null.
    /// </summary>
    private ISet<string>? _namespacesSet;

    /// <summary>
    /// Gets of sets the real time sync keyrings.
    /// </summary>
    /// <value>
    /// The real time sync keyrings.
    /// </value>
    [DataMember(Name = "RealTimeSyncKeyrings")]
    public bool RealTimeSyncKeyrings { get; init; }

    /// <summary>
    /// Gets of sets the allow test account.
    /// </summary>
    /// <value>
    /// The allow test account.
    /// </value>
    [DataMember(Name = "AllowTestAccount")]
    public bool AllowTestAccount { get; init; }

    /// <summary>
    /// Gets of sets the parent write keyrings.
    /// </summary>
    /// <value>
    /// The parent write keyrings.
    /// </value>
    [DataMember(Name = "ParentWriteKeyrings")]
    public bool ParentWriteKeyrings { get; init; }

    /// <summary>
    /// Gets of sets the interfaces API list.
    /// </summary>
    /// <value>
    /// The interfaces API list.
    /// </value>
    [DataMember(Name = "InterfacesApiList")]
    public List<string>? InterfacesApiList { get; init; }

    /// <summary>
    /// Gets of sets the interfaces dictionary.
    /// </summary>
    /// <value>
    /// The interfaces dictionary.
    /// </value>
    [DataMember(Name = "InterfacesDictionary")]
    public Dictionary<string, string>? InterfacesDictionary { get; init; }

    /// <summary>
    /// Storage cluster size, in bytes
    /// </summary>
    [DataMember(Name = "ClusterSize")]
    [Description("Storage cluster size, in bytes")]
    public int ClusterSize { get; init; } = UnitsUtility.KiB(1);

    /// <summary>
    /// Indicates if there is a per connection authentication key, or provided by client
    /// </summary>
    [DataMember(Name = "PerConnectionAuthenticationKey")]
    [Description("Indicates if there is a per connection authentication key, or provided by client")]
    public bool PerConnectionAuthenticationKey { get; init; } = true;

    /// <summary>
    /// Gets the top-level allowed account
    /// </summary>
    [DataMember(Name = "RootAccountName")]
    [Description("Gets the top-level allowed account")]
    public AccountName? RootAccountName { get; init; }

    /// <summary>
    /// Gets the server data account.
    /// </summary>
    /// <returns>
    /// Server data account name.
    /// </returns>
    public AccountName? ServerDataAccountName => RootAccountName?.GetServerChildName(HostName);

    /// <summary>
    /// Determines whether or not the specified namespace is (to best knowledge) recognized by this server.
    /// </summary>
    /// <param name="ns">The namespace name.</param>
    /// <returns>
    ///   <c>true</c> if namespace is recognized otherwise, <c>false</c>.
    /// </returns>
    public bool HasNamespace(string ns) => _namespacesSet?.Contains(ns) ?? false;
}
