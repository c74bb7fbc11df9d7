using System;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// How <see cref="UnifiedFileSystem9"/> looks up the component that handles a path.
/// </summary>
[Flags]
public enum LookupMode
{
    /// <summary>Any component, null when none handles the path</summary>
    Default = 0,
    /// <summary>A missing component raises an exception instead of giving null</summary>
    AwaitComponent = 0x0001,
    /// <summary>A container whose whole path is consumed gives its versions, not itself</summary>
    WantComponent = 0x0002,
    /// <summary>The component is used as a file system</summary>
    FileSystem = 0x0010,
    /// <summary>The component is used as a component system</summary>
    Component = 0x0020,
    /// <summary>The component registered for the path itself</summary>
    Exact = 0x0040,
    /// <summary>The component of the path or of its nearest ancestor</summary>
    Ancestor = 0x0080,
    /// <summary>Only the names are handled (no entry access)</summary>
    NameOnly = 0x0100,
    /// <summary>The component is read</summary>
    Readable = 0x0200,
    /// <summary>The component is written</summary>
    Writable = 0x0400,
    /// <summary>Any use of the component</summary>
    Full = FileSystem | Component | Readable | Writable,
    /// <summary>A service that may be missing</summary>
    Optional = 0x1000,
    /// <summary>A service that must be there</summary>
    Required = 0x2000 | AwaitComponent,
    /// <summary>A path that no component handles is rejected</summary>
    RejectIfNotFound = 0x4000 | AwaitComponent,
}
