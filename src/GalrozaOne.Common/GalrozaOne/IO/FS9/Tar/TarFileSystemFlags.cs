using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Security.AccessControl;
using GalrozaOne.Diagnostic;
using GalrozaOne.IO.FS9.Cache;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Tar;
using GalrozaOne.Threading;

namespace GalrozaOne.IO.FS9.Tar;

/// <summary>
///     Options for the tar file system
/// </summary>
[Flags]
public enum TarFileSystemFlags
{
    None = 0,
    /// <summary>
    ///     Virtual folders
    /// </summary>
    VirtualFolders = 1
}
