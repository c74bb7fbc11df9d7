namespace GalrozaOne.Backup.Api
{
    /// <summary>
    /// Marks the assembly of the core API (<see cref="ICoreApi9"/> and its data): <c>typeof(CoreApiAssembly).Assembly</c>
    /// is where the API's types are looked up.
    /// </summary>
    public static class CoreApiAssembly
    {
    }
}
