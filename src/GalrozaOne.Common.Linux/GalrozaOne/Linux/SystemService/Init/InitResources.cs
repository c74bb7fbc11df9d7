namespace GalrozaOne.Linux.SystemService.Init;

/// <summary>
/// Carries the init script setup resources (setup.sh, script.sh, service) beside it.
/// </summary>
internal static class InitResources
{
}
