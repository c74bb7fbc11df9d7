namespace GalrozaOne.IO.FS9;

/// <summary>
/// A file system that handles one protocol; found and registered like any <see cref="IFileSystem9"/> class.
/// </summary>
public interface ISingleProtocolFileSystem9 : IFileSystem9
{
}
