namespace GalrozaOne.Diagnostic;

/// <summary>
/// Runtime version
/// </summary>
public enum DotNetRuntime
{
    /// <summary>
    /// Explicit numbers; keep them stable wherever they are stored or compared.
    /// </summary>
    NetCore = 0,
    AspNetCore = 1,
    WindowsDesktop = 2,
}
