using GalrozaOne.Diagnostic;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.Diagnostic;

/// <summary>
/// A process of a Unix system, ended by signals.
/// </summary>
public abstract class UnixSystemProcess : SystemProcess
{
    protected UnixSystemProcess(int id) : base(id)
    {
    }

    /// <summary>
    /// Sends TERM, or KILL when forced; does not wait for the process to end.
    /// </summary>
    public override void Kill(bool force)
    {
        Syscall.kill(ID, force ? Signum.SIGKILL : Signum.SIGTERM);
    }
}
