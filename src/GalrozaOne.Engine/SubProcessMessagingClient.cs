/*
 * Runs a helper process started from the "<prefix>.dll" next to this assembly and sends messaging
 * calls to it through a socket client tied to that process's id. GetMessagingClient, under _lock,
 * checks the stored process, replaces it with a found or newly started one when it is gone, and
 * rebuilds the client after each replacement. Work wraps calls with retries and, before sending,
 * raises the loaded handlers once after a restart, while exited handlers fire from the process's
 * Exited event. Dispose takes the process out of the field, kills it and releases it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Diagnostic.Invocation;
using GalrozaOne.Events;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.Process;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Remoting;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using Process = System.Diagnostics.Process;

[UsedImplicitly]
internal sealed partial class SubProcessMessagingClient : IMessagingChannel, IMessagingClient
{
    private readonly IProcessProvider _processProvider;
    private readonly string _prefix;
    private Process? _subProcess;
    private readonly object _lock = new();
    private bool _wasRestarted;

    private IMessagingClient? _messagingClient;
    private EventHandler? _restarted;

    private EventHandler<EventArgs>? _exited;

    [OneFactoryInstance]
    public SubProcessMessagingClient(string prefix, bool elevate, IProcessProvider? processProvider = null)
    {
        _prefix = prefix;
        // When no provider is given, ProcessProvider.Instance is used for lookups, existence
        // checks and kills.
        _processProvider = processProvider ?? ProcessProvider.Instance;
    }

    /// <summary>
    /// Gets the process provider.
    /// </summary>
    public IProcessProvider GetProcessProvider()
    {
        return _processProvider;
    }

    /// <inheritdoc />
    public bool IsOpen()
    {
        // IsOpen and IsConnected give the same answer: whether the stored process is set, still
        // running and known to the provider.
        lock (_lock)
            return IsSubProcessValid(_subProcess);
    }

    /// <inheritdoc />
    public void AddLoadedHandler(EventHandler handler)
    {
        // Lock-free add: the combined delegate is stored only if _restarted still holds the value
        // read; if another thread changed it meanwhile, CompareExchange returns the newer value
        // and the loop combines again with that.
        EventHandler? current = _restarted, previous;
        do
        {
            previous = current;
            // The handler list on _restarted is raised by RaiseLoadedIfRestarted after a restart, not when
            // the process exits.
            current = Interlocked.CompareExchange(ref _restarted, (EventHandler?)Delegate.Combine(previous, handler), previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <inheritdoc />
    public void RemoveLoadedHandler(EventHandler handler)
    {
        EventHandler? current = _restarted, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref _restarted, (EventHandler?)Delegate.Remove(previous, handler), previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <inheritdoc />
    public void AddExitedHandler(EventHandler<EventArgs> handler)
    {
        // Exited handlers are stored in _exited and raised by SubProcessOnExited when
        // the subprocess exits.
        EventHandler<EventArgs>? current = _exited, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref _exited, (EventHandler<EventArgs>?)Delegate.Combine(previous, handler), previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <inheritdoc />
    public void RemoveExitedHandler(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs>? current = _exited, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref _exited, (EventHandler<EventArgs>?)Delegate.Remove(previous, handler), previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Taking the process out under the lock first means a second Dispose call finds null and
        // does nothing.
        var subProcess = TakeSubProcess();
        if (subProcess != null)
        {
            try
            {
                subProcess.WaitKillChild();
            }
            catch (InvalidOperationException)
            {
                // may happen when child process is not an actual child
            }
            subProcess.Dispose();
        }
    }

    /// <summary>
    /// Takes the process away from the variable, so that it can be disposed
    /// </summary>
    private Process? TakeSubProcess()
    {
        lock (_lock)
        {
            // Clearing the field makes IsSubProcessValid fail, so a later GetMessagingClient would
            // start or find a new process.
            var subProcess = _subProcess;
            _subProcess = null;
            return subProcess;
        }
    }

    /// <inheritdoc />
    public bool IsConnected()
    {
        lock (_lock)
            return IsSubProcessValid(_subProcess);
    }

    /// <inheritdoc />
    public void Ping()
    {
        Work(mc => mc.Ping());
    }

    /// <summary>
    /// Returns null only when no valid process exists and none could be found or started; Work
    /// treats that like a failed send and waits before trying again.
    /// </summary>
    private IMessagingClient? GetMessagingClient()
    {
        lock (_lock)
        {
            // subprocess must exist
            if (!IsSubProcessValid(_subProcess))
            {
                Log9.WriteDebug("Subprocess is invalid: freeing and restarting");
                // The stale Process object is released before its replacement is stored.
                _subProcess?.Dispose();
                // A running process is reused only in the dbg case handled by GetExistingProcess;
                // otherwise a new one is launched.
                var subProcess = GetExistingProcess() ?? CreateProcess();
                if (subProcess == null)
                {
                    Log9.WriteWarning("Can’t create sub process");
                    return null;
                }
                // Without EnableRaisingEvents the Process object does not raise Exited, so the
                // exited handlers would never run.
                subProcess.EnableRaisingEvents = true;
                subProcess.Exited += SubProcessOnExited;
                // The old messaging client is bound to the previous process id.
                _messagingClient = null;
                // Flags the restart so the next Work call raises the loaded handlers before
                // sending.
                _wasRestarted = true;
                _subProcess = subProcess;
            }
            // do we need to reset de messaging client?
            if (_messagingClient == null)
            {
                Log9.WriteDebug("Creating messaging client");
                // The client is created lazily here, both on first use and after a restart cleared
                // it.
                _messagingClient = Messaging.CreateSocketClient(6318, _subProcess.Id);
            }
            return _messagingClient;
        }
    }

    private void SubProcessOnExited(object? sender, EventArgs args)
    {
        // Handlers receive this client as sender, not the Process that exited.
        _exited.Raise(this, EventArgs.Empty);
    }

    private TResult Work<TResult>(Func<IMessagingClient, TResult> client)
    {
        RaiseLoadedIfRestarted();
        var trial = 1;
        // Two rounds of 20 tries, the agent started again in between; then Work fails with a connection
        // error, as it does at once on an exception other than socket or connection errors.
        for (var subProcessTry = 0; subProcessTry < 2; subProcessTry++)
        {
            for (var sendTry = 0; sendTry < 20; sendTry++)
            {
                var messagingClient = GetMessagingClient();
                if (messagingClient != null)
                {
                    try
                    {
                        return client(messagingClient);
                    }
                    catch (SocketException)
                    {
                        // trial counts failures across both rounds, so log numbers keep rising
                        // after the restart: the first failure of round two logs try #21 when all
                        // earlier tries threw.
                        Log9.WriteDebug($"Got socket exception from subprocess {_subProcess?.Id ?? -1} on try #{trial++}");
                    }
                    catch (ConnectionException)
                    {
                        Log9.WriteDebug($"Got connection exception from subprocess {_subProcess?.Id ?? -1} on try #{trial++}");
                    }
                }
                // The wait grows by five seconds per try: 1 s after try 0, 6 s after try 1, 96 s
                // after try 19, so one round of 20 failed tries waits 20 + 5 × 190 = 970 seconds.
                Fiber.Sleep(TimeSpan.FromSeconds(1 + sendTry * 5));
            }
            // Clearing the field makes the next GetMessagingClient see no valid process and find
            // or start a new one for the second round.
            _subProcess = null;
        }
        throw new ConnectionException("E0071", new Uri("tcp://localhost:6318"), null);
    }

    private void RaiseLoadedIfRestarted()
    {
        if (!_wasRestarted)
            return;
        // The flag is cleared before raising, so a handler that itself calls Work does not raise
        // the handlers again.
        _wasRestarted = false;
        _restarted.Raise(this);
    }

    /// <summary>
    /// Checks stop at the first failure; the null check must come first because HasExited and Id
    /// need an instance.
    /// </summary>
    private bool IsSubProcessValid(Process? subProcess)
    {
        // subprocess not set?
        if (subProcess == null)
        {
            Log9.WriteDebug("Subprocess not set");
            return false;
        }
        // subprocess exited?
        if (subProcess.HasExited)
        {
            Log9.WriteDebug("Subprocess has exited");
            return false;
        }
        // maybe subprocess does not exist at all?
        if (!_processProvider.Exists(subProcess.Id))
        {
            Log9.WriteDebug("Subprocess does not exist");
            return false;
        }
        // ok
        return true;
    }

    private Process? GetExistingProcess()
    {
        // Reuse happens only when the current command line has an argument matching dbg through
        // NoCaseEquals; otherwise null is returned and the caller starts a new process.
        if (!Environment.GetCommandLineArgs().Any(i => i.NoCaseEquals("dbg")))
            return null;
        // With several matches only the first one returned by the provider is used.
        var engineProcess = _processProvider.GetByName(_prefix).FirstOrDefault();
        Log9.WriteDebug($"SubProcessMessagingClient2.GetExistingProcess got {(engineProcess == null ? "NO" : "one")} subprocess for prefix {_prefix} ");
        return engineProcess?.GetAsChildProcess();
    }

    private Process? CreateProcess()
    {
        // Earlier processes with the prefix name are stopped before the new one is launched.
        StopRogueProcesses(_prefix);
        Log9.WriteDebug($"Launching {_prefix} engine");
        try
        {
            var parentPid = Process.GetCurrentProcess().Id;
            // The child receives this process's id through the --parent-pid argument.
            var invocation = DotNetProcessInvocation.CreateAsSubProcess(GetSubProcessPath(), (CommandLineArguments)$"--parent-pid={parentPid}");
            Log9.WriteDebug($"Process is {invocation.ProcessPath}");
            Log9.WriteDebug($"Arguments is {invocation.ProcessArgumentsLine.Line}");
            return Process.Start(new ProcessStartInfo
            {
                UseShellExecute = false,
                FileName = invocation.ProcessPath!,
                WorkingDirectory = GetApplicationPath(),
                Arguments = invocation.ProcessArgumentsLine,
            });
        }
        catch (Win32Exception win32Exception)
        {
            Log9.WriteError($"Can’t launch sub process (Win32): {win32Exception}");
        }
        catch (FileNotFoundException fileNotFoundException)
        {
            Log9.WriteError($"Can’t launch sub process (not found): {fileNotFoundException}");
        }
        // Only Win32Exception and FileNotFoundException turn into a null result; other exceptions
        // leave the method.
        return null;
    }

    /// <summary>
    /// Gets the sub process path.
    /// </summary>
    private string GetSubProcessPath()
    {
        // For example, a prefix of Sample gives Sample.dll in the folder returned by
        // GetApplicationPath.
        return Path.Combine(GetApplicationPath(), $"{_prefix}.dll");
    }

    /// <summary>
    /// Gets the application path: the folder of the current assembly
    /// </summary>
    private string? GetApplicationPath()
    {
        // The Uri conversion turns the assembly location into a local file path before its folder
        // is taken.
        return Path.GetDirectoryName(new Uri(GetType().Assembly.Location).LocalPath);
    }

    /// <summary>
    /// Stops all processes named <paramref name="prefix"/>
    /// </summary>
    /// <param name="prefix">The prefix.</param>
    private void StopRogueProcesses(string prefix)
    {
        _processProvider.GetByName(prefix)
            .ForEach(i => i.SafeWaitKill(ProcessTermination.DefaultForce));
    }

    /// <inheritdoc />
    public Dictionary<string, object> GetProperties()
    {
        lock (_lock)
        {
            // Collects process details; a failing lookup is recorded under getByIDException
            // instead of aborting the whole result.
            var process = new Dictionary<string, object>();
            SystemProcess? systemProcess = null;
            try
            {
                var id = _subProcess?.Id;
                process["id"] = id;
                systemProcess = _subProcess != null ? GetProcessProvider().Find(id.Value) : null;
                process["id2"] = systemProcess?.ID;
            }
            catch (Exception exception)
            {
                process["getByIDException"] = exception.ToDisplayStringSingle();
            }
            process["instance"] = systemProcess != null ? "(found)" : "(none)";
            // IsOpen takes _lock again, which does not block because a C# lock can be re-entered
            // by the thread holding it; "exists" checks id 0 when no process is stored.
            return new Dictionary<string, object>
            {
                { "loaded", IsOpen() },
                { "exists", GetProcessProvider().Exists(_subProcess?.Id ?? 0) },
                { "process", process },
            };
        }
    }
}
