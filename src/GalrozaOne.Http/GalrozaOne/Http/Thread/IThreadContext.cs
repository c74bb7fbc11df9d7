namespace GalrozaOne.Http.Thread;

/// <summary>
/// Thread context that can be applied to a different thread than the current one
/// </summary>
public interface IThreadContext
{
    /// <summary>
    /// Applies to current thread an get a 'rollback' value that may be used to rollback mutations.
    /// </summary>
    IThreadContext ApplyToCurrent();
}
