using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// Extensions for <see cref="LockOrigin"/>
/// </summary>
public static class LockOriginExtensions
{
    /// <summary>
    /// Gets the priority.
    /// </summary>
    /// <param name="lockOrigin">The lock origin.</param>
    /// <returns></returns>
    public static LockPriority GetPriority(this LockOrigin lockOrigin) => (LockPriority)((int)lockOrigin & 0xF0000);
}
