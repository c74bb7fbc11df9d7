namespace GalrozaOne.Backup.Setup;

/// <summary>
/// Marks the place of the setup and reset pages and their /s/ assets: they are embedded resources beside this type
/// (GalrozaOne.Backup.Setup.index.html, GalrozaOne.Backup.Setup.s.*).
/// </summary>
internal static class PagesRoot
{
}
