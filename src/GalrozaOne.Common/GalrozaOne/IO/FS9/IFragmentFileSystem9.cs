namespace GalrozaOne.IO.FS9;

/// <summary>
/// File system that writes by fragments
/// </summary>
public interface IFragmentFileSystem9
{
    /// <summary>
    /// Gets the size of a written fragment.
    /// </summary>
    int WriteFragmentSize { get; }
}
