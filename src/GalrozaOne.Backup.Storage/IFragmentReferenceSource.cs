/*
 * Gives fragment references by integer index.
 */
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;

internal interface IFragmentReferenceSource
{
    FragmentReference GetFragmentReference(int index);
}
