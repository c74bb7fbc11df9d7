/*
 * Pairs a component with an entry path that names one part of it. Both values are fixed at
 * construction.
 */
using System.Diagnostics;

namespace GalrozaOne.IO.FS9;

[DebuggerDisplay("{Component}: {Part}")]
public class FileSystemComponentPart
{
    private readonly FileSystemComponent _component;
    private readonly EntryPath _part;

    public FileSystemComponentPart(FileSystemComponent component, EntryPath part)
    {
        _component = component;
        _part = part;
    }

    public FileSystemComponent Component => _component;

    public EntryPath Part => _part;
}
