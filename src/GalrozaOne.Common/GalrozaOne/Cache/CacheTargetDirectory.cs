namespace GalrozaOne.Cache;

/// <summary>
/// Targeted directory for cache
/// </summary>
/// <seealso cref="TempDirectory"/>
public enum CacheTargetDirectory
{
    /// <summary>
    /// Designated spool space
    /// </summary>
    Spool,
    /// <summary>
    /// Designated cache space
    /// </summary>
    Cache,
    /// <summary>
    /// Designated configuration space
    /// </summary>
    Configuration,
    /// <summary>
    /// Designated space for fast temporary
    /// </summary>
    FastTemp,
    /// <summary>
    /// Designated temporary space
    /// </summary>
    Temp,
}
