using GalrozaOne.Diagnostic;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.Diagnostic;

/// <summary>
/// Process provider of Unix systems.
/// </summary>
public abstract class UnixProcessProvider : ProcessProvider
{
    /// <summary>
    /// A process exists when signal 0 reaches it, or when it is only not ours to signal.
    /// </summary>
    public override bool Exists(int pid)
        => Syscall.kill(pid, 0) == 0 || Stdlib.GetLastError() == Errno.EPERM;
}
