/*
 * Looks up processes by pid or name as LiveUnixProcess objects and runs commands detached through
 * launchctl. RunDetached writes a shell script to /tmp and a plist whose program is /bin/sh with
 * that script as its argument. The script runs the command, deletes itself and the plist, and
 * unloads the plist's label. The plist provider is created on first use and then reused.
 */
#nullable enable
using System;
using System.Collections.Generic;
using GalrozaOne.Utility;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.MacOs.Plist;
using GalrozaOne.Unix.Diagnostic;
using JetBrains.Annotations;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Process = System.Diagnostics.Process;

[UsedImplicitly]
sealed class MacProcessProvider : GalrozaOne.Unix.Diagnostic.UnixProcessProvider
{
    private PlistProvider? _plistProvider;

    private PlistProvider PlistProvider => _plistProvider
        ??= CreatePlistProvider();

    private static PlistProvider CreatePlistProvider()
        => PlistProvider.CreateLaunchDaemonsPlistProvider();

    public override bool CanRunDetached => true;

    public override bool Exists(int pid)
        => LiveUnixProcess.ProcessExists(pid);

    public override SystemProcess? Find(int pid)
        => LiveUnixProcess.ProcessExists(pid) ? Convert(Process.GetProcessById(pid)) : null;

    public override IEnumerable<SystemProcess> GetByName(string name)
        => GetProcessesByName(name).Select(Convert);

    [return: NotNullIfNotNull("process")]
    private static LiveUnixProcess? Convert(Process? process)
        => process is null ? null : new LiveUnixProcess(process.Id);

    public override int GetNativeCurrentThreadID() => 0;

    public override void RunDetached(string processPath, CommandLineArguments arguments)
    {
        var plist = PlistProvider.CreatePlist("ao-detached-process-runner");
        // The script takes the plist file's base name, so a plist named x.plist gives /tmp/x.sh.
        var scriptPath = $"/tmp/{Path.GetFileNameWithoutExtension(plist.Path.Name)}.sh";
        // Each single quote in the path becomes '\'' so the whole path stays one single-quoted
        // shell word.
        var script = $"""
            #!/bin/sh

            PATH={Environment.GetEnvironmentVariable("PATH")}
            '{processPath.Replace("'", "'\\''")}' {arguments.Line}

            rm {scriptPath}

            rm {plist.Path}
            launchctl unload {plist.Label} 


            """;
        script = script.ToUnixNewLines();
        plist.ApplicationPath = "/bin/sh";
        plist.Arguments = CommandLineArguments.FromArguments(scriptPath);
        // The script is written before the plist is saved, so the file the plist names already
        // exists.
        File.WriteAllText(scriptPath, script);
        PlistProvider.Save(plist);
    }
}
