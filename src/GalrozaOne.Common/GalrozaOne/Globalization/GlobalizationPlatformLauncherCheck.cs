/*
 * Reports that a relaunch is needed only when reading CultureInfo.CurrentCulture throws; the
 * invariant argument is not consulted.
 */
using System.Globalization;
using GalrozaOne.Information.Platform;
using JetBrains.Annotations;

namespace GalrozaOne.Globalization;

[UsedImplicitly]
public class GlobalizationPlatformLauncherCheck : IPlatformLauncherCheck
{
    bool IPlatformLauncherCheck.MustRelaunch(bool invariant)
    {
        try
        {
            _ = CultureInfo.CurrentCulture;
            return false;
        }
        catch
        {
            return true;
        }
    }
}
