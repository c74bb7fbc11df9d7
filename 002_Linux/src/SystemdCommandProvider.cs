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
    public (string path, string[] args, bool self) PrepareServiceCommand(string command, string service)
    {
        // The absolute path is preferred; otherwise the bare name is left to PATH lookup when the
        // command runs.
        var systemCtl = "/bin/systemctl";
        if (!File.Exists(systemCtl))
            systemCtl = "systemctl";

        // Arguments are ordered service then command, and output is not passed through.
        return (systemCtl, new[] { service, command }, false);
    }
}
