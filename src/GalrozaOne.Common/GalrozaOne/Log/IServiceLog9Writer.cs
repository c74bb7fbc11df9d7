using GalrozaOne.Information.Platform;

namespace GalrozaOne.Log;

/// <summary>
/// The log writer used when running as a service; supplied per platform.
/// </summary>
[PlatformImplementation]
public interface IServiceLog9Writer : ILog9Writer
{
}
