using GalrozaOne.Log;
using JetBrains.Annotations;

/// <summary>
/// System logger writing to syslog.
/// </summary>
[UsedImplicitly]
sealed class SyslogLogger : SystemLogger
{
    /// <summary>
    /// Errors always go out at LOG_ERR, whatever level the caller would otherwise choose.
    /// </summary>
    public override void WriteError(string message)
    {
        Mono.Unix.Native.Syscall.syslog(Mono.Unix.Native.SyslogLevel.LOG_ERR, message);
    }

    /// <summary>
    /// LowDebug and Debug share LOG_DEBUG, Failure maps to LOG_CRIT, and any unknown level falls
    /// back to LOG_DEBUG rather than throwing.
    /// </summary>
    private static Mono.Unix.Native.SyslogLevel ToSyslogLevel(Log9Level level)
    {
        return level switch
        {
            Log9Level.LowDebug => Mono.Unix.Native.SyslogLevel.LOG_DEBUG,
            Log9Level.Debug => Mono.Unix.Native.SyslogLevel.LOG_DEBUG,
            Log9Level.Default => Mono.Unix.Native.SyslogLevel.LOG_INFO,
            Log9Level.Warning => Mono.Unix.Native.SyslogLevel.LOG_WARNING,
            Log9Level.Error => Mono.Unix.Native.SyslogLevel.LOG_ERR,
            Log9Level.Failure => Mono.Unix.Native.SyslogLevel.LOG_CRIT,
            _ => Mono.Unix.Native.SyslogLevel.LOG_DEBUG,
        };
    }

    public override void Write(Log9Entry entry, int leftIndentLevel = 0)
    {
        // The indent level is ignored, since syslog entries are written flat.
        Mono.Unix.Native.Syscall.syslog(ToSyslogLevel(entry.Level), GetDescription(entry));
    }
    
    public override void Write(string message, Log9Level level, int leftIndentLevel = 0)
    {
        // The message is passed unchanged and the indent level is ignored.
        Mono.Unix.Native.Syscall.syslog(ToSyslogLevel(level), message);
    }
}
