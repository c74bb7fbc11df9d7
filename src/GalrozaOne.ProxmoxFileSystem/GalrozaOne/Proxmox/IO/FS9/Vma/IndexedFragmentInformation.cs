/*
 * Holds an immutable pair giving a fragment index and an offset within that fragment.
 */
namespace GalrozaOne.Proxmox.IO.FS9.Vma;

public readonly struct IndexedFragmentInformation
{
    private readonly int _fragmentIndex;
    private readonly int _offsetInFragment;

    /// <summary>
    /// Both values are stored exactly as passed, with no range checking.
    /// </summary>
    public IndexedFragmentInformation(int fragmentIndex, int offsetInFragment)
    {
        _fragmentIndex = fragmentIndex;
        _offsetInFragment = offsetInFragment;
    }
    public int FragmentIndex => _fragmentIndex;
    public int OffsetInFragment => _offsetInFragment;
}
