namespace GalrozaOne.IO.FS9;

/// <summary>
/// File system that can discover hosts
/// </summary>
public interface IHostDiscoveryFileSystem9
{
    /// <summary>
    /// Gets or sets a value indicating whether hosts are discovered.
    /// </summary>
    bool DiscoverHosts { get; set; }
}
