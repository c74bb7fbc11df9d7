/*
 * Reports the running .NET Core version and checks it against the list from
 * Runtime.GetDotNetRuntimeVersions, logging the outcome either way.
 */
using System;
using GalrozaOne.Diagnostic;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using JetBrains.Annotations;

/// <summary>
/// Runtime information for .NET Core
/// </summary>
[UsedImplicitly]
internal sealed class NetCoreRuntimeInformation : IRuntimeInformationProvider
{
    public JitType JitType => JitType.NetCore;

    public Version RuntimeVersion => Environment.Version;

    /// <summary>
    /// A new value is built from Environment.Version on every read.
    /// </summary>
    public DotNetRuntimeVersion DotNetRuntimeVersion => new DotNetRuntimeVersion(GetRuntime(), Environment.Version, null);

    private static DotNetRuntime GetRuntime() => DotNetRuntime.NetCore;

    public bool IsDotNetRunTimeVersionSupported
    {
        get
        {
            try
            {
                // Only entries for the same runtime with an exactly equal version count. An empty
                // list falls through to the warnings and returns false.
                var versions = Runtime.GetDotNetRuntimeVersions();
                foreach (var version in versions)
                {
                    if (version.Runtime != GetRuntime())
                        continue;
                    if (version.Version == RuntimeVersion)
                    {
                        Log9.WriteDebug($"Current .NET {GetRuntime()} v{RuntimeVersion} is supported");
                        return true;
                    }
                }

                Log9.WriteWarning($"Current .NET {GetRuntime()} v{RuntimeVersion} is NOT supported");
                Log9.WriteWarning($"Supported versions are");
                foreach (var version in versions)
                    Log9.WriteWarning($".NET {version.Runtime} v{version.Version} at {version.VersionDirectory}");
                return false;
            }
            catch
            {
            }

            // Reached only when listing or comparing throws; the failure is swallowed and the
            // version is treated as supported.
            return true;
        }
    }
}
