using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GalrozaOne.Tests;

/// <summary>
/// A stand-in of stubs/ (built beside the test assembly), run as a child process on a free loopback port, killed on dispose.
/// </summary>
internal sealed class StandInProcess : IDisposable
{
    private readonly Process process;

    public int Port { get; }

    /// <summary>What it printed before it was ready.</summary>
    public System.Collections.Generic.List<string> Output { get; } = [];

    public StandInProcess(string assemblyName, string readyLinePrefix, params string[] arguments)
    {
        // Binding port 0 makes the system assign a free port, which is read and then released for
        // the child to bind through --port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, assemblyName + ".dll"));
        startInfo.ArgumentList.Add("--port");
        startInfo.ArgumentList.Add(Port.ToString());
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        process = new Process { StartInfo = startInfo };
        var ready = new TaskCompletionSource();
        // A null line means the output stream has ended, so a child that exits early also
        // completes the wait; the HasExited check below then reports it.
        process.OutputDataReceived += (_, e) => { if (e.Data is null || e.Data.StartsWith(readyLinePrefix)) ready.TrySetResult(); else if (!ready.Task.IsCompleted) Output.Add(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        // The wait allows 120 seconds; on a timeout or an early exit the child is killed before
        // the exception is thrown.
        if (!ready.Task.Wait(TimeSpan.FromSeconds(120)) || process.HasExited)
        {
            Dispose();
            throw new InvalidOperationException(assemblyName + " did not start");
        }
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        process.Dispose();
    }
}
