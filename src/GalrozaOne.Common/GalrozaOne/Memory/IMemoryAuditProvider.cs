using System;

namespace GalrozaOne.Memory;

/// <summary>
///     Provides memory audit information
/// </summary>
public interface IMemoryAuditProvider
{
    /// <summary>
    ///     Occurs when collection is made.
    /// </summary>
    event EventHandler<MemoryCollectEventArgs> Collect;

    /// <summary>
    ///     Gets or sets the collect delay
    ///     (period of time when no <see cref="Collect" /> will be called after first <see cref="Collect" /> call)
    /// </summary>
    /// <value>The collect delay.</value>
    TimeSpan? CollectDelay { get; set; }

    /// <summary>
    ///     Gets a snapshot of current information.
    /// </summary>
    /// <returns></returns>
    MemoryAuditLine[] GetAudit();
}
