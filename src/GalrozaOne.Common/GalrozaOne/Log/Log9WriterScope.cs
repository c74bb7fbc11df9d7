using GalrozaOne.Aspect;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

/// <summary>
/// ILog9Writer disposable scope
/// </summary>
[LightDispose]
public class Log9WriterScope : IAutoDisposable, IDisposable
{
    /// <summary>
    /// The registered log9 writers
    /// </summary>
    private readonly IReadOnlyCollection<ILog9Writer> registeredLog9Writers;

    /// <summary>
    /// Initializes a new instance of the <see cref="Log9WriterScope"/> class.
    /// </summary>
    /// <param name="log9Writers">The log9 writers.</param>
    private Log9WriterScope(params ILog9Writer[] log9Writers)
    {
        // Null writers are dropped and the list is materialized once, so the same set that gets
        // registered is later unregistered and disposed.
        registeredLog9Writers = log9Writers.Where(w => w != null).Read();
        registeredLog9Writers.ForEach(Log9.Register);
    }

    /// <summary>
    /// Creates the scope.
    /// </summary>
    /// <param name="log9Writers">The log9 writers.</param>
    /// <returns></returns>
    public static Log9WriterScope Create(params ILog9Writer[] log9Writers)
    {
        // A null array yields no scope at all, and callers must handle a null result.
        if (log9Writers == null) return null;
        return new Log9WriterScope(log9Writers);
    }

    /// <summary>
    /// Does the light dispose.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    public virtual void LightDispose(bool disposing)
    {
        // Flush first so pending entries reach the writers before they are unregistered and
        // disposed.
        Log9.Flush();
        foreach (var writer in registeredLog9Writers)
            using (writer)
                Log9.Unregister(writer);
    }

    /// <summary>
    /// Creates the scope by default for an executable.
    /// </summary>
    public static Log9WriterScope? CreateDefault() => Create(CreateDefaultWriter());

    /// <summary>
    /// Creates the default ILog9 writer.
    /// </summary>
    public static ILog9Writer? CreateDefaultWriter()
    {
        // No default writer is produced here, so CreateDefault registers nothing by itself.
        return null;
    }

    /// <summary>
    /// Disposal is routed through the LightDispose aspect, which ends up calling
    /// LightDispose(bool).
    /// </summary>
    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}
