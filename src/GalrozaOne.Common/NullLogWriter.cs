using JetBrains.Annotations;

using GalrozaOne.Log;
using GalrozaOne.Log.Parameters;

/// <summary>
/// Log writer that drops every entry; found implicitly, hence the annotation.
/// </summary>
[UsedImplicitly]
sealed class NullLogWriter :IServiceLog9Writer
{
    /// <summary>
    /// Reports the default level, though Write discards entries whatever their level.
    /// </summary>
    public Log9Level MinimumLevel => Log9Level.Default;
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public void Dispose() {}
    /// <summary>
    /// Writes the specified entries.
    /// </summary>
    /// <param name="entries">The entries.</param>
    public void Write(System.Collections.Generic.IEnumerable<Log9Entry> entries)
    {
    }

    /// <summary>
    /// Flushes this instance.
    /// </summary>
    public void Flush() {}
}
