namespace GalrozaOne.Information.Platform;

/// <summary>
///     Type of JIT running the process
/// </summary>
public enum JitType
{
    /// <summary>
    ///     Unknown
    /// </summary>
    Unknown,

    /// <summary>
    ///     .NET Framework
    /// </summary>
    NetFramework,

    /// <summary>
    ///     Mono JIT
    /// </summary>
    MonoJit,

    /// <summary>
    ///     Mono LLVM
    /// </summary>
    MonoLlvm,

    /// <summary>
    ///     .NET Core
    /// </summary>
    NetCore
}
