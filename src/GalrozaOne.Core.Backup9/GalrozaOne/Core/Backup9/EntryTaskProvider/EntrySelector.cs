using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Core.Backup9.EntryTaskProvider;

/// <summary>
/// Decides inclusion from filters first and selection sets second; an entry rejected by the filters
/// is never reported as self-selected.
/// </summary>
public class EntrySelector
{
    /// <summary>
    /// Returns two independent answers: whether this entry or any descendant is picked by the
    /// selection sets, and whether the job's filters exclude the entry itself. The selection half
    /// is worked out even when the entry is excluded, so the caller decides how the two combine.
    /// </summary>
    public (bool IsSelfOrDescendantsSelected, bool IsExcluded) IsSelfOrDescendantsSelected(EntryPath sourceEntry, IReadOnlyCollection<EntryVersionInformation> sourceEntryLatestVersions, IEntryBackupState sourceBackupState,
        FilterEngine9 filterEngine, IEntryBackupState parentBackupState, SelectionSets selectionSets)
    {
        // Filters are evaluated against the parent's state, because the parent holds the inclusion
        // and exclusion filters that apply to its children.
        var include = Include(sourceEntry, sourceEntryLatestVersions, filterEngine, parentBackupState);

        return (IsSelfOrDescendantsSelected(sourceBackupState, selectionSets), !include);
    }

    /// <summary>
    /// Determines whether this selector matches the entry (and it does not contain any filtering)
    /// </summary>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="sourceEntryLatestVersions">The source entry latest versions.</param>
    /// <param name="filterEngine">The filter engine.</param>
    /// <param name="parentBackupState">State of the parent backup.</param>
    /// <param name="selectionSets">The selection sets.</param>
    /// <returns><c>true</c> if it matches, <c>false</c> otherwise</returns>
    public bool IsSelfSelected(EntryPath sourceEntry, IReadOnlyCollection<EntryVersionInformation> sourceEntryLatestVersions, FilterEngine9 filterEngine, IEntryBackupState parentBackupState, SelectionSets selectionSets)
    {
        // if the node does not have valid filters it is not matched (it's meanless)
        if (!Include(sourceEntry, sourceEntryLatestVersions, filterEngine, parentBackupState))
            return false;

        // if it is excluded by filters, it is not matched as well
        var backupState = parentBackupState.GetChild(sourceEntry.Name);

        // now try selection sets
        return backupState.IsSelected(selectionSets);
    }
    
    /// <summary>
    /// Determines whether an object can be included through the filter engines
    /// </summary>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="sourceEntryLatestVersions">The source entry latest versions.</param>
    /// <param name="filterEngine">The filter engine.</param>
    /// <param name="backupState">State of the backup.</param>
    /// <returns><c>true</c> if filters match, <c>false</c> otherwise</returns>
    private bool Include(EntryPath sourceEntry, IReadOnlyCollection<EntryVersionInformation> sourceEntryLatestVersions, FilterEngine9 filterEngine, IEntryBackupState backupState)
    {
        // Directory-ness affects filter matching, so a wrong answer here can include or exclude
        // whole subtrees.
        var isDirectory = IsDirectory(sourceEntryLatestVersions);
        // check filters
        return filterEngine.Include(sourceEntry, isDirectory, backupState.InclusionFilters.Value, backupState.ExclusionFilters.Value);
    }

    /// <summary>
    /// Determines whether the specified source entry is directory.
    /// </summary>
    /// <remarks>
    /// This method uses sourceEntryLatestVersions: unified logic, to not call directory.Exists, File.Exists, whatever.
    /// </remarks>
    /// <param name="sourceEntryLatestVersions">The source entry latest versions.</param>
    /// <returns></returns>
    public bool IsDirectory(IReadOnlyCollection<EntryVersionInformation> sourceEntryLatestVersions)
    {
        // A null collection counts as a file, while an empty one counts as the root and so as a
        // directory.
        if (sourceEntryLatestVersions == null) return false;
        // SingleOrDefault throws if more than one latest version is given; at most one is expected
        // per entry.
        var sourceEntryLatestVersion = sourceEntryLatestVersions.SingleOrDefault();
        // root is always a directory
        if (sourceEntryLatestVersion == null) return true;
        return sourceEntryLatestVersion.IsDirectory;
    }

    /// <summary>
    /// Determines whether node is selected, self, or any descendant
    /// </summary>
    /// <param name="entryBackupState">State of the entry backup.</param>
    /// <param name="selectionSets">The set selections.</param>
    /// <returns><c>true</c> if node or descendant is selected, <c>false</c> otherwise</returns>
    protected static bool IsSelfOrDescendantsSelected(IEntryBackupState entryBackupState, SelectionSets selectionSets)
    {
        // if self is selected we're fine
        if (entryBackupState.IsSelected(selectionSets))
            return true;
        // let's not go further if inherited
        if (entryBackupState.IsInherited)
            return false;
        // this node is not selected, but may contain some selected descendants
        return entryBackupState.RawChildrenNames
            .Any(n => IsSelfOrDescendantsSelected(entryBackupState.GetChild(n), selectionSets));
    }
}
