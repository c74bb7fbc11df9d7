using System.IO.Compression;
using System.Runtime;
using GalrozaOne.Diagnostic;
using GalrozaOne.IO;
using GalrozaOne.IO.Process;
using GalrozaOne.Security;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Information.Platform;

/// <summary>
///     Provides the dotnet runtime
/// </summary>
public interface IRuntimeProvider
{
    /// <summary>
    ///     Gets the .NET runtime that launched current process
    /// </summary>
    /// <param name="asSubProcess">
    /// if set to <c>true</c> The runtime required to be launched in sub-process.
    /// This is typically the case with .NET Core
    /// </param>
    /// <returns>
    /// The path that points to dotnet program
    /// </returns>
    string GetDotNetPath(bool asSubProcess = false);
}
