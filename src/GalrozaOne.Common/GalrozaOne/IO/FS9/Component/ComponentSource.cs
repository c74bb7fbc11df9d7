using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// Exports a number of components to be handled by the Titanos file system
/// </summary>
/// <seealso cref="IComponentSource" />
public abstract class ComponentSource : IComponentSource
{
    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public abstract string Name { get; }

    /// <summary>
    /// Gets the URI schemes this component source handles.
    /// </summary>
    /// <value>
    /// The custom supported protocols.
    /// </value>
    public virtual IEnumerable<string> CustomSupportedProtocols => Array.Empty<string>();

    /// <summary>
    /// Gets the components.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="credentials"></param>
    /// <returns></returns>
    public abstract IEnumerable<IComponentType> GetComponentTypes(EntryPath entryPath, ICredentialsSet? credentials = null);

    /// <summary>
    /// Do snapshot of components
    /// </summary>
    /// <param name="components">Components.</param>
    /// <param name="files">Component-relative file paths.</param>
    /// <param name="targetPath">Target snapshot path.</param>
    /// <param name="prepareComponent">Component file system</param>
    public abstract RawComponentSourceSnapshot Snapshot(IEnumerable<Component> components, IList<EntryPath> files,
        EntryPath? targetPath, SnapshotComponentSystemPrepareComponent prepareComponent);

    /// <summary>
    /// Determines whether the specified entry path is handled by this component.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>
    ///   <c>true</c> if the specified entry path is handles; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool Handles(EntryPath entryPath) => false;

    /// <summary>
    /// Copies the component from the specified source.
    /// In the rare cases component source can handle direct copy to target file system
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetPath">The destination path.</param>
    /// <param name="targetFileSystem"></param>
    /// <param name="credentials"></param>
    /// <param name="callback">The callback.</param>
    public virtual bool TryCopy(EntryPath sourcePath, EntryPath targetPath, IComponentSystem9 targetFileSystem, ICredentialsSet? credentials = null, FileSystem9CopyCallback? callback = null) => false;

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as ComponentSource);

    /// <inheritdoc />
    private bool Equals(ComponentSource? other) => other != null && Name.Equals(other.Name);

    /// <inheritdoc />
    public override int GetHashCode() => Name.GetSafeHashCode();
}
