using System;
using GalrozaOne.Linux.SystemService.Init;

/// <summary>
/// Linux init script service backend
/// </summary>
internal sealed class InitScriptProvider : IServiceBackend
{
    /// <summary>
    /// Indicates whether services can be controlled.
    /// </summary>
    /// <returns></returns>
    public bool QueryCanControl()
    {
        return true;
    }

    /// <summary>
    /// Indicates whether services can be restarted on error.
    /// </summary>
    /// <returns></returns>
    public bool QueryCanRestartOnError()
    {
        return false;
    }

    /// <summary>
    /// Gets the service resources type.
    /// </summary>
    /// <returns></returns>
    public Type GetServiceType()
    {
        return typeof(InitResources);
    }

    /// <summary>
    /// Gets the init script command.
    /// </summary>
    /// <param name="programName">Name of the program.</param>
    /// <param name="arguments">The arguments.</param>
    /// <returns></returns>
    public (string path, string[] args, bool self) PrepareServiceCommand(string programName,
                                                                                   string arguments)
    {
        // The program name is lower-cased to form the script file name. For example, "MyService"
        // with "start" runs "/etc/init.d/myservice" with the argument "start".
        var initScript = programName.ToLower();
        // The whole arguments string is passed as one argument, not split on spaces.
        return ("/etc/init.d/" + initScript, new[] {arguments}, false);
    }
}
