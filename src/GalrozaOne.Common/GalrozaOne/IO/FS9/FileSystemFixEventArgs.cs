/*
 * Carries one check finding to handlers of the Checking event. Level, Legend and Reason are set
 * once, while Fix stays writable so a handler can decide whether the finding is fixed.
 */
using GalrozaOne.Log;

namespace GalrozaOne.IO.FS9;

public class FileSystemFixEventArgs : EventArgs
{
    private bool _fix;

    private readonly Log9Level _level;
    private readonly FormattableString _legend;
    private readonly FileSystemCheckFlags _reason;

    public bool Fix
    {
        get => _fix;
        set => _fix = value;
    }

    public Log9Level Level
    {
        get => _level;
        init => _level = value;
    }

    public FormattableString Legend
    {
        get => _legend;
        init => _legend = value;
    }

    public FileSystemCheckFlags Reason
    {
        get => _reason;
        init => _reason = value;
    }
}
