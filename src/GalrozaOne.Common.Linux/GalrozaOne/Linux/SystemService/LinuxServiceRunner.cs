using JetBrains.Annotations;

namespace GalrozaOne.Linux.SystemService;

/// <summary>
/// Service runner of the Linux package: the service name is the one given by the installed
/// service definition, else the name of the package folder.
/// </summary>
[UsedImplicitly]
public sealed class LinuxServiceRunner : PackageServiceRunner
{
    public override string ServiceName => EnvironmentServiceName ?? PackageDirectoryName;
}
