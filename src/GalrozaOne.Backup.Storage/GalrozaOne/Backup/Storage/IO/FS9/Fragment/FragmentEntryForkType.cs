/*
 * A single string constant naming the meta-file fork type.
 */
namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    public static class FragmentEntryForkType
    {
        public const string MetaFile = "Metaﬁle";
    }
}
