namespace GalrozaOne.Diagnostic;

using Arguments;

/// <summary>
/// Provides processes
/// </summary>
public interface IProcessProvider
{
    /// <summary>
    /// Gets a boolean whether this instance can run detached.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can run detached; otherwise, <c>false</c>.
    /// </value>
    bool CanRunDetached { get; }

    /// <summary>
    /// Running
    /// </summary>
    /// <returns></returns>
    IDisposable Running();

    /// <summary>
    /// Gets the running.
    /// </summary>
    /// <returns></returns>
    IEnumerable<SystemProcess> GetRunning();

    /// <summary>
    /// Exists the specified identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns></returns>
    bool Exists(int id);

    /// <summary>
    /// Gets the by identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns></returns>
    SystemProcess Find(int id);
    /// <summary>
    /// Gets the by name.
    /// </summary>
    /// <param name="processName">Name of the process.</param>
    /// <returns></returns>
    IEnumerable<SystemProcess> GetByName(string processName);

    /// <summary>
    /// Gets the native current thread identifier.
    /// </summary>
    /// <returns></returns>
    int GetNativeCurrentThreadID();

    /// <summary>
    /// Runs the detached.
    /// </summary>
    /// <param name="applicationPath">The application path.</param>
    /// <param name="arguments">The arguments.</param>
    void RunDetached(string applicationPath, CommandLineArguments arguments);
}
