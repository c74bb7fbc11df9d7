using GalrozaOne.IO.FS9;

namespace GalrozaOne.Server;

/// <remarks>
/// Yes that one does not need Dynamic
/// </remarks>
public interface IFilePrilanixApi9
{
    /// <summary>
    /// This interface carries no web routes, so it is not dynamically handled.
    /// </summary>
    string AccountDirectory { get; }
    IFileSystem9 CreateFileSystem();
}
