namespace GalrozaOne.Information;

/// <summary>
/// OS information provider
/// </summary>
public interface IOSInformation
{
    /// <summary>
    /// Gets the system.
    /// </summary>
    /// <returns></returns>
    SystemInformation SystemInformation { get; }

    /// <summary>
    /// Gets the name of the machine.
    /// </summary>
    /// <returns></returns>
    string MachineName { get; }

    /// <summary>
    /// Gets the product identifier.
    /// </summary>
    /// <returns></returns>
    string ProductID { get; }

    /// <summary>
    /// Gets the name of the platform.
    /// </summary>
    /// <returns></returns>
    string PlatformName { get; }

    /// <summary>
    /// Gets the number of processors.
    /// </summary>
    /// <returns></returns>
    int NumberOfProcessors => Environment.ProcessorCount;

    /// <summary>
    /// Gets the physical ram.
    /// </summary>
    /// <returns></returns>
    long? PhysicalRam { get; }

    /// <summary>
    /// Gets the names of the anti viruses.
    /// </summary>
    /// <returns></returns>
    System.Collections.Immutable.ImmutableArray<string>? GetAntiviruses();

    /// <summary>
    /// Gets the upgrades status.
    /// </summary>
    /// <returns></returns>
    UpgradesStatus GetUpgradesStatus();
}
