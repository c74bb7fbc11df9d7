/*
 * Leaves the current process name unchanged: SetCurrentProcessName does nothing and returns false.
 */
using GalrozaOne.Information;
using JetBrains.Annotations;

/// <summary>
/// Process information provider.
/// </summary>
[UsedImplicitly]
internal sealed class ProcessInformationStub : IProcessInformationProvider
{
    bool IProcessInformationProvider.SetCurrentProcessName(string processName) => false;
}
