namespace GalrozaOne.Core
{
    /// <summary>
    /// Marks the GalrozaOne.Core assembly: <c>typeof(CoreAssembly).Assembly</c> is where the core's types are looked up.
    /// </summary>
    public static class CoreAssembly
    {
    }
}
