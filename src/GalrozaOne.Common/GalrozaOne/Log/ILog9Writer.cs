using System;
using System.Collections.Generic;
using GalrozaOne.IO;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

/// <summary>
/// Provides method to write logs
/// </summary>
public interface ILog9Writer : IDisposable
{
    /// <summary>
    /// Gets the minimum level supported by this instance
    /// </summary>
    Log9Level MinimumLevel { get; }

    /// <summary>
    /// Writes the specified entries.
    /// </summary>
    /// <param name="entries">The entries</param>
    void Write(IEnumerable<Log9Entry> entries);

    /// <summary>
    /// Flushes the current buffer
    /// </summary>
    void Flush();
}
