using GalrozaOne.Collections;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Backup9;


/// <summary>
/// The Components to back up
/// </summary>
public class BackupComponents
{
    /// <summary>
    /// Component parts organized by path, built on demand
    /// </summary>
    private IDictionary<NonNullKey<EntryPath>, IDictionary<EntryPath, BackupComponent>> _componentPartsByEntryPath;

    private readonly IDictionary<FileSystemComponent, IDictionary<EntryPath, BackupComponent>> _includeComponents = new Dictionary<FileSystemComponent, IDictionary<EntryPath, BackupComponent>>();

    private IDictionary<NonNullKey<EntryPath>, IDictionary<EntryPath, BackupComponent>> ComponentPartsByEntryPath
        => _componentPartsByEntryPath ??= CreateComponentPartsByEntryPath();

    public void Add(FileSystemComponentPart componentPart)
    {
        Set(componentPart, true);
    }

    public void Ignore(FileSystemComponentPart componentPart)
    {
        Set(componentPart, false);
    }

    private void Set(FileSystemComponentPart componentPart, bool isSelected)
    {
        // A later Add or Ignore of the same part replaces the earlier one, so the last call wins.
        _includeComponents.TryGetOrAddNew(componentPart.Component, () => new Dictionary<EntryPath, BackupComponent>())[componentPart.Part] = new BackupComponent(componentPart, isSelected, null);
        // Any change to the parts invalidates the lazily built index; it is rebuilt on the next
        // lookup.
        _componentPartsByEntryPath = null;
    }

    /// <summary>
    /// Removes the components that have no selected part.
    /// </summary>
    public void Cleanup()
    {
        // The snapshot from ToArray allows removing entries while iterating.
        foreach (var component in _includeComponents.ToArray())
        {
            // A component whose parts are all ignored, e.g. two ignored parts and no added one, is
            // dropped.
            if (!component.Value.Any(p => p.Value.IsSelected))
                _includeComponents.Remove(component.Key);
        }
    }

    private IDictionary<NonNullKey<EntryPath>, IDictionary<EntryPath, BackupComponent>> CreateComponentPartsByEntryPath()
    {
        var componentPartsByEntryPath = new Dictionary<NonNullKey<EntryPath>, IDictionary<EntryPath, BackupComponent>>();
        foreach (var component in _includeComponents)
        {
            var parts = component.Value;
            foreach (var part in parts)
                componentPartsByEntryPath[(NonNullKey<EntryPath>)part.Key] = parts;
        }
        return componentPartsByEntryPath;
    }

    /// <summary>
    /// Determines whether the components contain the specified entry path.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>
    ///   <c>true</c> if the specified entry path is contained; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(EntryPath entryPath)
        => ComponentPartsByEntryPath.ContainsKey((NonNullKey<EntryPath>)entryPath);

    /// <summary>
    /// Gets the element that contains component parts.
    /// Returns <c>null</c> if the entry path is not contained.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>Dictionary that contains the components</returns>
    public IDictionary<EntryPath, BackupComponent> GetRelatedParts(EntryPath entryPath)
    {
        // TryGetValue leaves relatedParts null on a miss, which is the documented null result.
        ComponentPartsByEntryPath.TryGetValue((NonNullKey<EntryPath>)entryPath, out var relatedParts);
        return relatedParts;
    }

    /// <summary>
    /// Sets the scanned parts against component.
    /// </summary>
    /// <param name="newComponentParts">Component contents after scan</param>
    public void SetRelatedParts(IEnumerable<BackupComponent> newComponentParts)
    {
        // Each scanned component replaces its whole part dictionary; components absent from the
        // scan keep their current parts. Duplicate parts within one component make ToDictionary
        // throw.
        foreach (var part in newComponentParts.GroupBy(p => p.Part.Component))
            _includeComponents[part.Key] = part.ToDictionary(p => p.Part.Part);
        // The lookup index is built from the old component dictionaries, so it is discarded here
        // and rebuilt on the next lookup.
        _componentPartsByEntryPath = null;
    }
}
