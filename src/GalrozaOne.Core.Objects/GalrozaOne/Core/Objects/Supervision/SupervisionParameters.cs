using GalrozaOne.Cache;
using GalrozaOne.Information;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Supervision;

/// <summary>
/// Holds cache data
/// </summary>
public class SupervisionParameters
{
    /// <summary>
    /// Delegate for version and channel
    /// </summary>
    /// <param name="product"></param>
    /// <param name="version"></param>
    /// <param name="kernel"></param>
    /// <param name="distribution"></param>
    /// <returns></returns>
    public delegate ChannelBuild? LoadVersionChannel(ChannelProduct product, Version version, OSKernelType kernel, OSDistributionType distribution);

    /// <summary>
    /// Delegate for channel and version
    /// </summary>
    /// <param name="product"></param>
    /// <param name="channelBuild"></param>
    /// <param name="kernel"></param>
    /// <param name="distribution"></param>
    /// <returns></returns>
    public delegate Version? LoadChannelVersion(ChannelProduct product, ChannelBuild? channelBuild, OSKernelType kernel, OSDistributionType distribution);

    // in both directions
    private readonly ICache<(ChannelProduct, Version, OSKernelType, OSDistributionType), ChannelBuild?> _versionToChannel = new MemoryCache<(ChannelProduct, Version, OSKernelType, OSDistributionType), ChannelBuild?>(5.Minutes());
    /// <summary>
    /// Both caches use the same four-part tuple key and the same five-minute expiry. This one lets
    /// the build be null, so lookups with no channel are cached as their own key. Because the
    /// cached value type is nullable, a null result from a loader can also be held for the full
    /// five minutes.
    /// </summary>
    private readonly ICache<(ChannelProduct, ChannelBuild?, OSKernelType, OSDistributionType), Version?> _channelToVersion = new MemoryCache<(ChannelProduct, ChannelBuild?, OSKernelType, OSDistributionType), Version?>(5.Minutes());

    /// <summary>
    /// This loader is only called on a cache miss for a given product, version, kernel and
    /// distribution. Changes in its underlying source can therefore take up to five minutes to
    /// show.
    /// </summary>
    private readonly LoadVersionChannel _loadVersionChannel;
    /// <summary>
    /// The latest-version loader is only reached through the cache. Repeated queries for the same
    /// channel within the expiry window return the earlier answer, even if a newer version has been
    /// published since.
    /// </summary>
    private readonly LoadChannelVersion _loadLatestVersion;

    /// <summary>
    /// Initializes a new instance of the <see cref="SupervisionParameters"/> class.
    /// </summary>
    /// <param name="loadVersionChannel">The load version channel.</param>
    /// <param name="loadLatestVersion">The load latest version.</param>
    public SupervisionParameters(LoadVersionChannel loadVersionChannel, LoadChannelVersion loadLatestVersion)
    {
        // Neither delegate is checked for null here. A null loader would only fail on the first
        // cache miss, not at construction time.
        _loadVersionChannel = loadVersionChannel;
        _loadLatestVersion = loadLatestVersion;
    }

    /// <summary>
    /// Get channel from version
    /// </summary>
    public ChannelBuild? GetVersionChannel(ChannelProduct product, Version version, OSKernelType kernel, OSDistributionType distribution)
        => _versionToChannel.Get((product, version, kernel, distribution), a => _loadVersionChannel(a.Item1, a.Item2, a.Item3, a.Item4));

    /// <summary>
    /// Get latest version from channel
    /// </summary>
    public Version? GetLatestVersion(ChannelProduct product, ChannelBuild? channelBuild, OSKernelType kernel, OSDistributionType distribution)
        => _channelToVersion.Get((product, channelBuild, kernel, distribution), _ => _loadLatestVersion(product, channelBuild, kernel, distribution));
}
