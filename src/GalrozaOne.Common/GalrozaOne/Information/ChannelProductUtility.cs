/*
 * Picks the backup channel product for a machine from its kernel and distribution, and tells
 * whether a product is a backup product by checking a fixed list. ToChannelProduct passes the
 * system's kernel and distribution to GetChannelProduct, which first reduces a Linux distribution
 * with AsPackage and then matches it.
 */
namespace GalrozaOne.Information;

/// <summary>
/// Channel product utility
/// </summary>
public static class ChannelProductUtility
{
    /// <summary>
    /// The fixed set of six products that GetBackupProducts returns and IsBackup checks against.
    /// </summary>
    private static readonly ChannelProduct[] BackupProducts = [
        ChannelProduct.BackupWindows,
        ChannelProduct.BackupMacOS,
        ChannelProduct.BackupDeb,
        ChannelProduct.BackupRpm,
        ChannelProduct.BackupDsm,
        ChannelProduct.BackupQts,
        ];

    /// <summary>
    /// Converts the OS information to channel product.
    /// </summary>
    public static ChannelProduct? ToChannelProduct(this SystemInformation systemInformation) =>
        systemInformation.Kernel.GetChannelProduct(systemInformation.Distribution);

    private static ChannelProduct? GetChannelProduct(this OSKernelType kernel, OSDistributionType distribution)
    {
        switch (kernel)
        {
            case OSKernelType.Linux:
                switch (distribution.AsPackage())
                {
                    case OSDistributionType.Deb:
                        return ChannelProduct.BackupDeb;
                    case OSDistributionType.Rpm:
                        return ChannelProduct.BackupRpm;
                    case OSDistributionType.Dsm:
                        return ChannelProduct.BackupDsm;
                    case OSDistributionType.Qts:
                        return ChannelProduct.BackupQts;
                    default:
                        // A Linux package type not listed above falls back to the Deb product
                        // instead of null.
                        return ChannelProduct.BackupDeb;
                }
            case OSKernelType.Win32:
                return ChannelProduct.BackupWindows;
            case OSKernelType.MacOS:
                return ChannelProduct.BackupMacOS;
            // A kernel other than Linux, Win32 or MacOS gets no product, so ToChannelProduct
            // returns null.
            default:
                return null;
        }
    }

    /// <summary>
    /// Gets backup products
    /// </summary>
    public static IEnumerable<ChannelProduct> GetBackupProducts() => BackupProducts;

    /// <summary>
    /// Determines whether specified product is a backup product
    /// </summary>
    public static bool IsBackup(this ChannelProduct channelProduct) =>
        channelProduct == ChannelProduct.Unknown || GetBackupProducts().Any(p => p == channelProduct);
}
