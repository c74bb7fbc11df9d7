using System.Collections.Concurrent;
using System.IO;
using GalrozaOne.IO;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Log.File;

/// <summary>
/// Describes rotation that can happen with File logs
/// </summary>
public enum CsvLog9WriterRotation
{
    /// <summary>
    /// No Rotation
    /// </summary>
    None = 0,

    /// <summary>
    /// Truncate each week
    /// </summary>
    Weekly = 1,

    /// <summary>
    /// Truncate beginning of file, when a given size has been reached.
    /// This limit is given per type.
    /// </summary>
    Truncate = 2
}
