using System;

namespace GalrozaOne.Threading;

/// <summary>
/// Define fiber parallel mode
/// </summary>
[Flags]
public enum FiberParallelMode
{
    /// <summary>
    /// Single thread
    /// </summary>
    None = SingleThread,

    /// <summary>
    /// Single thread
    /// </summary>
    SingleThread = 0 << 0,

    /// <summary>
    /// Parallel execution
    /// </summary>
    Parallel = 1,

    /// <summary>
    /// Preserve current thread
    /// </summary>
    PreserveCurrentThread = 1 << 1,

    /// <summary>
    /// Preserve current thread
    /// </summary>
    ParallelPreserveMainThread = Parallel | PreserveCurrentThread
}
