using GalrozaOne.IO.Terminal;
using GalrozaOne.Log;
using GalrozaOne.Threading.Lock;
using Microsoft.Win32;

namespace GalrozaOne.Information;

/// <summary>
///     Provides services to set process name
/// </summary>
[Platform.PlatformImplementation]
public interface IProcessInformationProvider
{
    /// <summary>
    ///     Sets the name of the process.
    /// </summary>
    /// <param name="name"></param>
    /// <returns>
    ///     true of current process name has been set
    /// </returns>
    bool SetCurrentProcessName(string name);
}
