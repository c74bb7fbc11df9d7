/*
 * Runs a managed application as a subprocess whose ProcessPath is Runtime.DotNetAsSubProcessPath,
 * passing the application path and arguments to the base.
 */
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Diagnostic;

sealed class DotNetFigletDriver(string applicationPath, CommandLineArguments commandLineArguments)
    : ManagedProcessInvocation(applicationPath, commandLineArguments)
{
    /// <inheritdoc />
    public override string ProcessPath => Runtime.DotNetAsSubProcessPath;
}
