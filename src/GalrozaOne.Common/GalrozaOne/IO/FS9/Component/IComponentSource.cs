using System.Collections.Generic;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
///     Defines a method to create a filtered view of the file system
/// </summary>
public interface IComponentSource
{
    /// <summary>
    ///     Gets the component name, able to define a new component name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; }

    /// <summary>
    ///     Gets the custom protocols this component is able to open.
    /// </summary>
    /// <value>The custom supported protocols.</value>
    IEnumerable<string> CustomSupportedProtocols { get; }

    /// <summary>
    /// Gets the component types at a specified path.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="credentials">The credentials (could be anonymous).</param>
    /// <returns></returns>
    IEnumerable<IComponentType> GetComponentTypes(EntryPath entryPath, ICredentialsSet? credentials = null);

    /// <summary>
    ///     Creates and populates the virtual folder named as the component
    /// </summary>
    /// <param name="components">The components.</param>
    /// <param name="files">Files to snapshot.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="prepareComponent">A delegate that prepares each handle-able component.</param>
    /// <returns></returns>
    RawComponentSourceSnapshot Snapshot(IEnumerable<Component> components, IList<EntryPath> files, EntryPath targetPath,
        SnapshotComponentSystemPrepareComponent prepareComponent);

    /// <summary>
    /// Returns true if this system handles the specified path.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns> </returns>
    bool Handles(EntryPath entryPath);

    /// <summary>
    ///     Tries to performs a component-managed copy.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="credentials">The credentials (could be anonymous).</param>
    /// <param name="callback">The callback.</param>
    /// <returns></returns>
    bool TryCopy(EntryPath sourcePath, EntryPath targetPath, IComponentSystem9 targetFileSystem,
        ICredentialsSet? credentials = null, FileSystem9CopyCallback? callback = null);
}
