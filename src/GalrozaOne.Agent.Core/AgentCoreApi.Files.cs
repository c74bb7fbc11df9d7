using GalrozaOne.IO.FS9;

/// <summary>
/// Agent core API: how entries are shown
/// </summary>
internal sealed partial class AgentCoreApi
{
    /// <summary>
    /// The path of an entry as its platform writes it (a URI where it has none)
    /// </summary>
    private static string ToDisplayPath(EntryPath path) => path.ToPlatformOrUri();
}
