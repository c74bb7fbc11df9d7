namespace GalrozaOne.Information.Platform;

/// <summary>
///     Type of container the process runs in
/// </summary>
public enum ContainerType
{
    /// <summary>
    ///     No container
    /// </summary>
    None,

    /// <summary>
    ///     Docker
    /// </summary>
    Docker,

    /// <summary>
    ///     Podman
    /// </summary>
    Podman
}
