namespace GalrozaOne.Linux.SystemService.Systemd;

/// <summary>
/// Carries the systemd setup resources (setup.sh, script.sh, service) beside it.
/// </summary>
internal static class SystemdResources
{
}
