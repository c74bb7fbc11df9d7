namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment.Passive;

/// <summary>
/// Marks where the text resources of purge scripts stand ("FunctionCall", "FunctionCallParameterSeparator").
/// </summary>
public static class PassiveScripts
{
}
