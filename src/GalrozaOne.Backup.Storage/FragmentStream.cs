using System;
using System.Collections.Generic;
using System.IO;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Fragmented stream
/// </summary>
internal abstract class FragmentStream : Stream
{
    /// <summary>
    /// Gets a value indicating whether the stream has fragments
    /// </summary>
    public abstract bool HasFragments();

    /// <summary>
    /// Gets the fragment references.
    /// </summary>
    public abstract IEnumerable<FragmentReference> GetFragmentReferences();

    /// <summary>
    /// Gets the inline contents of a small fragment.
    /// </summary>
    public abstract byte[] GetInlineContent();

    /// <summary>
    /// Adds a changed handler.
    /// </summary>
    public abstract void AddChangedHandler(EventHandler handler);

    /// <summary>
    /// Removes a changed handler.
    /// </summary>
    public abstract void RemoveChangedHandler(EventHandler handler);

    /// <summary>
    /// Finishes the stream.
    /// </summary>
    public virtual void Finish()
    {
    }
}
