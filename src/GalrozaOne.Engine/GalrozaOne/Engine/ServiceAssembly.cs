namespace GalrozaOne.Engine
{
    /// <summary>
    /// Marks the engine's assembly: <c>typeof(ServiceAssembly).Assembly</c> is what the installed service runs.
    /// </summary>
    public static class ServiceAssembly
    {
    }
}
