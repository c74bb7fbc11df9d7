/*
 * Holds an immutable list of file system check results; the + operators build new reports and
 * leave both operands unchanged.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9;

public class FileSystemCheckReport
{
    private readonly ImmutableArray<FileSystemCheck> _checks;

    public FileSystemCheckReport(IEnumerable<FileSystemCheck> checks)
    {
        // ToArray yields a fresh array that only this report holds, so wrapping it without another
        // copy keeps the list immutable.
        _checks = ImmutableCollectionsMarshal.AsImmutableArray(checks.ToArray());
    }

    public ImmutableArray<FileSystemCheck> Checks => _checks;

    public static FileSystemCheckReport operator +(FileSystemCheckReport a, FileSystemCheckReport b)
    {
        if (a == null)
            return b;
        if (b == null)
            return a;
        return new FileSystemCheckReport(a.Checks.Concat(b.Checks));
    }

    public static FileSystemCheckReport operator +(FileSystemCheckReport a, FileSystemCheck b)
    {
        return new FileSystemCheckReport(a.Checks.ConcatSingle(b));
    }
}
