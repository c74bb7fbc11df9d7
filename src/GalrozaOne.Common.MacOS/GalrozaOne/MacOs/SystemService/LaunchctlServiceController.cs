/*
 * Controls macOS launchd services by editing launch daemon plists through a lazily created
 * PlistProvider and by running launchctl commands under sudo. Install first removes every plist
 * with the same label, then saves a new keep-alive plist. Start, Stop and Restart reject names
 * outside a fixed character set before building the command text. They then report success unless
 * the exit code is -1.
 */
using System.Text.RegularExpressions;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO.Process;
using GalrozaOne.MacOs.Plist;
using GalrozaOne.SystemService;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.MacOs.SystemService;

/// <summary>
/// Launchctl system service controller
/// </summary>
/// <seealso cref="GalrozaOne.SystemService.IServiceController" />
[UsedImplicitly]
public class LaunchctlServiceController : IServiceController
{
    /// <summary>
    /// Names reach shell command text unquoted, so only letters, digits, dot, underscore and hyphen
    /// are allowed; "com.app.agent" passes, "a b" or "x;y" fails.
    /// </summary>
    private static readonly Regex ServiceNameRegex = new(@"^[A-Za-z0-9._-]+$");

    private PlistProvider? _plistService;

    public bool CanControl => true;
    public bool CanRestartOnError => true;

    private PlistProvider PlistService
    {
        // Created on first access and then reused, and subclasses can supply another provider by
        // overriding LoadPlistService.
        get => _plistService ??= LoadPlistService();
    }

    protected virtual PlistProvider LoadPlistService()
    {
        return PlistProvider.CreateLaunchDaemonsPlistProvider();
    }

    /// <inheritdoc/>
    public bool Install(string serviceName, string servicePath, string serviceArguments, string serviceDisplayName, string serviceDescription, bool restartOnError, params string[] dependencies)
    {
        // Clearing existing plists first keeps at most one plist per label after saving.
        Uninstall(serviceName);
        var plist = PlistService.CreatePlist(serviceName);
        plist.KeepAlive = true;
        plist.ApplicationPath = servicePath;
        plist.Arguments = (CommandLineArguments)serviceArguments;
        PlistService.Save(plist);
        return true;
    }

    /// <inheritdoc/>
    public bool Uninstall(string serviceName)
    {
        var serviceFiles = GetServicePlistFiles(serviceName);
        serviceFiles.ForEach(RemovePlist);
        // True only if at least one plist matched and was deleted.
        return serviceFiles.Count != 0;
    }

    private IReadOnlyCollection<PlistFile> GetServicePlistFiles(string serviceName)
    {
        // Label comparison is exact and case-sensitive.
        return PlistService.GetPlists().Where(p => p.Label == serviceName).Read();
    }

    private static bool IsValidServiceName(string? serviceName)
    {
        return serviceName != null && ServiceNameRegex.IsMatch(serviceName);
    }

    /// <inheritdoc/>
    public bool Stop(string serviceName)
    {
        if (!IsValidServiceName(serviceName))
            return false;
        return RunControlAction("launchctl", "stop " + serviceName);
    }

    /// <inheritdoc/>
    public bool Start(string serviceName,
        bool waitUntilRunning = false)
    {
        if (!IsValidServiceName(serviceName))
            return false;
        return RunControlAction("launchctl", "start " + serviceName);
    }

    private static string GetRestartServiceString(string serviceName)
    {
        // Both steps run in one sh -c, so start runs only if stop exits with 0.
        return $"/bin/sh -c 'launchctl stop {serviceName} && launchctl start {serviceName}'";
    }

    /// <inheritdoc/>
    public bool Restart(string serviceName,
        bool waitUntilRunning = false)
    {
        if (!IsValidServiceName(serviceName))
            return false;
        return RunControlAction(GetRestartServiceString(serviceName));
    }

    /// <inheritdoc/>
    public bool RestartSelf()
    {
        // Runs detached and returns true without waiting, since the restart stops this process
        // itself.
        var serviceName = ServiceRunner.Instance.ServiceName!;
        if (!IsValidServiceName(serviceName))
            return false;
        ProcessProvider.Instance.RunDetached("sudo", (CommandLineArguments)GetRestartServiceString(serviceName));
        return true;
    }

    private static bool RunControlAction(string program, string arguments)
    {
        return RunControlAction($"{program} {arguments}");
    }

    private static bool RunControlAction(string commandLine)
    {
        var result = ProcessUtility.Run("sudo", (CommandLineArguments)commandLine);
        // Only -1 counts as failure; any other exit code, even a nonzero one, gives true.
        return result.exitCode != -1;
    }

    private void RemovePlist(PlistFile plistFile)
    {
        PlistService.Delete(plistFile);
    }
}
