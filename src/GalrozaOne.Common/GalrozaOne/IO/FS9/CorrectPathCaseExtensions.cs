using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Reflection;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Path case correction that never fails.
/// </summary>
public static class CorrectPathCaseExtensions
{
    /// <summary>
    /// Gives the path with the case the file system has for it, or the path as given when the file system does not
    /// tell names apart by case, does not know the path, or fails.
    /// </summary>
    public static EntryPath SafeGetCorrectPathCase(this IComponentSystem9 componentSystem, EntryPath path)
    {
        try
        {
            return componentSystem.AsService<INameFileSystem9>()?.GetCorrectPathCase(path) ?? path;
        }
        catch (FileSystem9Exception)
        {
            return path;
        }
    }
}
