namespace GalrozaOne.IO.FS9;

using GalrozaOne.Utility;

/// <summary>
/// Stream that can copy fragments
/// </summary>
public interface IFragmentStream
{
    /// <summary>
    /// Gets the size of a fragment.
    /// </summary>
    int FragmentSize { get; }

    /// <summary>
    /// Copies a fragment from the source stream.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <param name="fragmentSize">Size of the fragment.</param>
    /// <param name="copyCallback">The copy callback.</param>
    /// <returns></returns>
    long? CopyFragment(EntryStream sourceStream, long fragmentSize, StreamCopyCallback? copyCallback = null);
}
