namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Kind of injection
/// </summary>
public enum InjectionKind
{
    /// <summary>
    /// Argument
    /// </summary>
    Argument,

    /// <summary>
    /// Another instance
    /// </summary>
    Instance,

    /// <summary>
    /// Singleton
    /// </summary>
    Singleton,
}
