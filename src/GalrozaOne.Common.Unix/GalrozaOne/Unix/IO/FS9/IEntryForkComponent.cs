using GalrozaOne.IO.FS9;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Lists the forks of an entry.
    /// </summary>
    internal interface IEntryForkComponent
    {
        /// <summary>
        /// The forks of the entry at <paramref name="path"/>, for the given access.
        /// </summary>
        IEnumerable<EntryForkInformation> EnumerateForks(AnyPath path, EntryAccess access);
    }
}
