using GalrozaOne.Diagnostic;

/// <summary>
/// Runs the FIGlet work through the dotnet host as a sub-process.
/// </summary>
sealed class DotNetFigletDriver :ManagedProcessInvocation
{
    /// <inheritdoc />
    public override string ProcessPath => Runtime.DotNetAsSubProcessPath;
}
