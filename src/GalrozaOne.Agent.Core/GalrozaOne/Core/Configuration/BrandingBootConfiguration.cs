namespace GalrozaOne.Core.Configuration;

/// <summary>
/// The branding as the boot sees it: the one registered before the account's configuration layers are read
/// </summary>
public class BrandingBootConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BrandingBootConfiguration"/> class.
    /// </summary>
    /// <param name="branding">The branding read from the configuration stack.</param>
    public BrandingBootConfiguration(IBranding branding) => Branding = branding;

    /// <summary>
    /// The branding
    /// </summary>
    public IBranding Branding { get; }

    /// <summary>
    /// The boot view of a branding configuration
    /// </summary>
    public static explicit operator BrandingBootConfiguration(BrandingConfiguration brandingConfiguration) => new(brandingConfiguration);
}
