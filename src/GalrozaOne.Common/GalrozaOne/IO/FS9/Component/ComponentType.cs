using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// Basic implementation of <see cref="IComponentType"/>
/// </summary>
/// <seealso cref="IComponentType" />
public abstract class ComponentType : IComponentType
{
    /// <summary>
    /// Identity of the type: Equals and GetHashCode rely only on this name.
    /// </summary>
    private readonly string _name;
    /// <summary>
    /// Held per instance, so two equal types may still carry different credentials.
    /// </summary>
    private PasswordCredential? _credential;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentType" /> class.
    /// </summary>
    /// <param name="name">The name.</param>
    protected ComponentType(string name)
    {
        _name = name;
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name => _name;

    /// <summary>
    /// Gets a value indicating whether this <see cref="ComponentType"/> has specified authentication.
    /// </summary>
    /// <value>
    ///   <c>true</c> if requires authentication; otherwise, <c>false</c>.
    /// </value>
    public abstract bool HasAuthentication { get; set; }

    /// <summary>
    /// Gets or sets the credential.
    /// </summary>
    /// <value>
    /// The credential.
    /// </value>
    public virtual PasswordCredential? Credential
    {
        // Virtual so a subclass can supply or store credentials elsewhere; the base just keeps the
        // last value set.
        get => _credential;
        set => _credential = value;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ComponentType" /> can only be replicated on production site only
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can be replicated only on production; otherwise, <c>false</c>.
    /// </value>
    public virtual bool CanOnlyReplicated => false;

    /// <summary>
    /// Enumerates the components.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public abstract IEnumerable<Component> EnumerateComponents(EntryPath path);

    /// <summary>
    /// Tries the get component.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="componentName">Name of the component.</param>
    /// <returns></returns>
    public virtual Component? TryGetComponent(EntryPath path, string componentName)
        => EnumerateComponents(path).FirstOrDefault(a => a.Name == componentName);

    /// <summary>
    /// Gets the display information.
    /// </summary>
    /// <param name="cultureInfos">The culture infos.</param>
    /// <returns></returns>
    public virtual EntryDisplayInformation? GetDisplayInformation(IEnumerable<CultureInfo>? cultureInfos = null)
    {
        // The base has no display data; null means callers must supply their own fallback.
        return default;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
        => Equals(obj as ComponentType);

    /// <inheritdoc />
    private bool Equals(IComponentType? other) => other != null && Name.Equals(other.Name);

    /// <inheritdoc />
    public override int GetHashCode()
        => Name.GetSafeHashCode();
}
