using System;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Linux.Setup;
using GalrozaOne.Setup;
using GalrozaOne.Utility;

/// <summary>
/// Linux-specific setup provider
/// </summary>
[JetBrains.Annotations.UsedImplicitly]
internal sealed class LinuxSetupUpdater : LinuxSetupProvider
{
    /// <summary>
    /// Gets the relevant product name.
    /// </summary>
    /// <value>
    /// The name of the product.
    /// </value>
    public override string ProductName
    {
        get
        {
            // Only "GalrozaOneBackup" is mapped to its package name "arxone-backup"; any other name
            // passes through unchanged.
            switch (base.ProductName)
            {
                case "GalrozaOneBackup": return "arxone-backup";
                default: return base.ProductName;
            }
        }
    }

    /// <summary>
    /// Gets the name of the update OS. rpm or deb
    /// </summary>
    /// <value>
    /// The name of the update OS.
    /// </value>
    public override string UpdateOS => PlatformProvider.Distribution.IsDeb() ? "deb" : "rpm";

    /// <summary>
    /// Starts the update.
    /// </summary>
    /// <param name="setupPath">The setup path.</param>
    /// <param name="channel"></param>
    /// <param name="currentVersion"></param>
    /// <param name="setupOptions">The setup options.</param>
    /// <returns></returns>
    public override UpdateStartInfo StartUpdate(EntryPath setupPath, ChannelProduct channel, Version currentVersion, SetupOptions setupOptions = SetupOptions.Default, IEnumerable<EntryPath> dependenciesPath = null)
    {
        // Any distribution that is not deb-based is treated as rpm-based.
        if (PlatformProvider.Distribution.IsDeb())
            return StartUpdateDeb(setupPath);
        return StartUpdateRpm(setupPath);
    }

    /// <summary>
    /// Starts the update rpm.
    /// </summary>
    /// <param name="setupPath">The setup path.</param>
    /// <returns></returns>
    private static UpdateStartInfo StartUpdateRpm(EntryPath setupPath)
    {
        return StartDetachedUpdate(setupPath, "rpm -U \"{setupPath}\"", "/bin/bash", "");
    }

    /// <summary>
    /// Starts the update deb.
    /// </summary>
    /// <param name="setupPath">The setup path.</param>
    /// <returns></returns>
    private static UpdateStartInfo StartUpdateDeb(EntryPath setupPath)
    {
        // --force-depends lets dpkg install even when dependencies are missing. The later "apt-get
        // install -f -y" then tries to resolve them.
        var commands = "dpkg --force-depends -i \"{setupPath}\"";
        // The apt-get step is appended only when the distribution is not the default
        // OSDistributionType value. The newline makes bash run it after dpkg.
        if (PlatformProvider.Distribution != default(OSDistributionType))
            commands += $"{Environment.NewLine}apt-get install -f -y";
        return StartDetachedUpdate(setupPath, commands, "/bin/bash", "");
    }
}
