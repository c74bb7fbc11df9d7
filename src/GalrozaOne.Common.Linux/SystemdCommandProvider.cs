using GalrozaOne.Linux.SystemService.Systemd;
using System;
using System.IO;

/// <seealso cref="IServiceBackend" />
sealed class SystemdCommandProvider : IServiceBackend
{
    public bool QueryCanControl()
    {
        return true;
    }

    public bool QueryCanRestartOnError()
    {
        return true;
    }

    public Type GetServiceType()
    {
        return typeof(SystemdResources);
    }

    /// <summary>
    /// Binary candidates for systemctl
    /// </summary>
    public (string path, string[] args, bool self) PrepareServiceCommand(string serviceName, string action)
    {
        // The absolute path is preferred; otherwise the bare name is left to PATH lookup when the
        // command runs.
        var systemCtl = "/bin/systemctl";
        if (!File.Exists(systemCtl))
            systemCtl = "systemctl";

        // Called as (service name, action): the action comes first on the command line, and the name is lower-cased as
        // the unit is installed (LinuxServiceController.Install). Output is not passed through.
        return (systemCtl, new[] { action, serviceName.ToLower() }, false);
    }
}
