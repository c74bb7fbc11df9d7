using System.Collections;
using GalrozaOne.IO.FS9;
using GalrozaOne.Server.Objects;

namespace GalrozaOne.Server.IO.FS9;

public partial class PrilanixFileSystem9
{
    /// <summary>
    /// The enumerable side and the end of the children-by-directory iterator (its steps are in MoveNext).
    /// </summary>
    private sealed partial class ChildGroupIterator
    {
        IEnumerator<IGrouping<EntryPath, EntryPath>> IEnumerable<IGrouping<EntryPath, EntryPath>>.GetEnumerator()
        {
            // the first enumeration on the creating thread uses this instance, any other a fresh one
            var iterator = state == -2 && initialThreadId == Environment.CurrentManagedThreadId
                ? this
                : new ChildGroupIterator(0) { FileSystem = FileSystem, Limit = Limit };
            iterator.state = 0;
            iterator.sourcePaths = Paths;
            return iterator;
        }

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<IGrouping<EntryPath, EntryPath>>)this).GetEnumerator();

        object IEnumerator.Current => current!;

        void IEnumerator.Reset() => throw new NotSupportedException();

        void IDisposable.Dispose()
        {
            // -4: a child enumerator is open; -3 (or -4): the group enumerator is open
            if (state == -4)
                DisposeChildren();
            if (state == -3)
                DisposeGroups();
            state = -2;
        }
    }

    /// <summary>
    /// The directory whose children are listed.
    /// </summary>
    private sealed class ChildPathHolder
    {
        public EntryPath Path = null!;

        public EntryPath CreateEntry(FileInformation fileInformation) => Path / fileInformation.Name;
    }

    /// <summary>
    /// The helpers the iterators take as delegates.
    /// </summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new();

        public (string, string, string) GetNameParts((PrilanixEntryPath Descriptor, byte[] Data) action) => PrilanixFileSystem9.GetNameParts(action);

        public (EntryPath Path, byte[] Data) PairWithBytes((PrilanixEntryPath Descriptor, byte[] Data) action) => PrilanixFileSystem9.PairWithBytes(action);

        public (string, string, string) GetNamePartsOfDescriptor(PrilanixEntryPath descriptor) => PrilanixFileSystem9.GetNamePartsOfDescriptor(descriptor);

        public EntryPath GetEntryPathFromDescriptor(PrilanixEntryPath descriptor) => PrilanixFileSystem9.GetEntryPathFromDescriptor(descriptor);

        public bool HasName(FileInformation fileInformation) => PrilanixFileSystem9.HasName(fileInformation);
    }
}
