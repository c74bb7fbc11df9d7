using System;
using System.IO.Compression;
using GalrozaOne.Diagnostic;
using GalrozaOne.IO;
using GalrozaOne.IO.Process;
using GalrozaOne.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Information.Platform;

/// <summary>
///     Provides runtime information
/// </summary>
public interface IRuntimeInformationProvider
{
    /// <summary>
    ///     Gets the type of the jit.
    /// </summary>
    /// <value>The type of the jit.</value>
    JitType JitType { get; }
    /// <summary>
    ///     Gets the runtime version.
    /// </summary>
    /// <value>The runtime version.</value>
    Version RuntimeVersion { get; }
    /// <summary>
    /// Gets the current runtime framework version
    /// </summary>
    DotNetRuntimeVersion DotNetRuntimeVersion { get; }
    /// <summary>
    /// Gets a value indicating whether current framework version is supported
    /// </summary>
    bool IsDotNetRunTimeVersionSupported { get; }
}
