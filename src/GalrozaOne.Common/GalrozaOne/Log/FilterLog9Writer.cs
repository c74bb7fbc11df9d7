using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Aspect;

namespace GalrozaOne.Log;

/// <summary>
/// Filters writes.
/// </summary>
[LightDispose]
public class FilterLog9Writer : ILog9Writer, IAutoDisposable
{
    private readonly ILog9Writer _log9Writer;
    private readonly IReadOnlyList<Log9EventID> _ignore;
    private readonly IReadOnlyList<Log9EventID> _keep;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterLog9Writer"/> class.
    /// </summary>
    /// <param name="log9Writer">The log9 writer.</param>
    /// <param name="ignore">The ignored events.</param>
    /// <param name="keep">The kept events.</param>
    public FilterLog9Writer(ILog9Writer log9Writer, IReadOnlyList<Log9EventID> ignore = null, IReadOnlyList<Log9EventID> keep = null)
    {
        _log9Writer = log9Writer;
        _ignore = ignore;
        _keep = keep;
    }

    /// <inheritdoc/>
    public Log9Level MinimumLevel => _log9Writer.MinimumLevel;

    /// <inheritdoc/>
    public void LightDispose(bool disposing)
    {
        // Disposing this filter always disposes the wrapped writer, which it therefore owns.
        _log9Writer.Dispose();
    }

    /// <inheritdoc/>
    public void Write(IEnumerable<Log9Entry> entries)
    {
        // Ignore is applied before keep, so an event under both lists is dropped; a null list
        // disables that filter, while an empty keep list drops everything.
        if (_ignore != null)
            entries = entries.Where(a => _ignore.All(e => !a.Event.IsSameOrDescendantOf(e)));
        if (_keep != null)
            entries = entries.Where(a => _keep.Any(e => a.Event.IsSameOrDescendantOf(e)));
        _log9Writer.Write(entries);
    }

    /// <inheritdoc/>
    public void Flush()
    {
        _log9Writer.Flush();
    }
}
