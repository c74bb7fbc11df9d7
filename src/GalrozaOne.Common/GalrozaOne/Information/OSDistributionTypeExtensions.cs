namespace GalrozaOne.Information;

/// <summary>
/// extensions for distribution type
/// </summary>
public static class OSDistributionTypeExtensions
{
    /// <summary>
    /// Returns a package version - <c>deb</c> as of today
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns></returns>
    public static OSDistributionType AsPackage(this OSDistributionType type)
    {
        // Only Debian-family types are folded into Deb. All other types are returned unchanged.
        if (type.IsDeb())
            return OSDistributionType.Deb;
        return type;
    }

    /// <summary>
    /// Determines whether [is deb] [the specified type].
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>
    /// <c>true</c> if [is deb] [the specified type]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsDeb(this OSDistributionType type)
    {
        // A new Debian-based distribution type must be listed here for AsPackage to map it to Deb.
        return type is OSDistributionType.Deb or OSDistributionType.Debian or OSDistributionType.Ubuntu or OSDistributionType.Cloud2Cloud;
    }
}
