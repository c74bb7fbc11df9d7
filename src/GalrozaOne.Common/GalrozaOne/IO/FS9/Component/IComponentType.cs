using System.Collections.Generic;
using System.Globalization;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
///     Defines a basic component, typically a folder that contains a logical part of the file system
///     and an optional credential
/// </summary>
public interface IComponentType
{
    /// <summary>
    ///     Gets the name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; }

    /// <summary>
    ///     Gets or sets the credential.
    /// </summary>
    /// <value>The credential.</value>
    PasswordCredential Credential { get; set; }

    /// <summary>
    ///     True if this component must be authentified (has PasswordCredential)
    /// </summary>
    bool HasAuthentication { get; }

    /// <summary>
    ///     True if this component can only backup local replication.
    /// </summary>
    bool CanOnlyReplicated { get; }

    /// <summary>
    ///     Enumerates the components.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    ///     Components
    /// </returns>
    IEnumerable<Component> EnumerateComponents(EntryPath path);

    /// <summary>
    ///     Gets the specified component.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="componentName">The path.</param>
    /// <returns>Specified component</returns>
    Component TryGetComponent(EntryPath path, string componentName);

    /// <summary>
    ///     Gets the display information.
    /// </summary>
    /// <param name="cultureInfos">The culture information.</param>
    /// <returns></returns>
    EntryDisplayInformation GetDisplayInformation(IEnumerable<CultureInfo>? cultureInfos = null);
}
