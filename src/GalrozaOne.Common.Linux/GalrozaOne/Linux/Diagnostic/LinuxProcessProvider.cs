using System.Runtime.InteropServices;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Unix.Diagnostic;
using JetBrains.Annotations;

namespace GalrozaOne.Linux.Diagnostic;

/// <summary>
/// Process provider of Linux, reading /proc.
/// </summary>
[UsedImplicitly]
public sealed class LinuxProcessProvider : UnixProcessProvider
{
    [DllImport("libc", EntryPoint = "gettid")]
    private static extern int gettid();

    public override bool CanRunDetached => true;

    public override bool Exists(int pid) => LinuxSystemProcess.ProcessExists(pid);

    public override SystemProcess? Find(int pid) => LinuxSystemProcess.ProcessExists(pid) ? new LinuxSystemProcess(pid) : null;

    public override IEnumerable<SystemProcess> GetByName(string processName)
        => GetProcessesByName(processName).Select(p => (SystemProcess)new LinuxSystemProcess(p.Id));

    public override int GetNativeCurrentThreadID()
    {
        try
        {
            return gettid();
        }
        catch (EntryPointNotFoundException)
        {
            return Environment.CurrentManagedThreadId;
        }
    }

    /// <summary>
    /// Starts the application in a session of its own, so that it outlives this process and its service.
    /// </summary>
    public override void RunDetached(string applicationPath, CommandLineArguments arguments)
    {
        var startInfo = new System.Diagnostics.ProcessStartInfo("setsid") { UseShellExecute = false };
        startInfo.ArgumentList.Add("--fork");
        startInfo.ArgumentList.Add(applicationPath);
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        System.Diagnostics.Process.Start(startInfo)?.Dispose();
    }
}
