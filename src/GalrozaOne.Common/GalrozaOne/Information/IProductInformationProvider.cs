namespace GalrozaOne.Information;

/// <summary>
///     Provides services to get the product information
/// </summary>
public interface IProductInformationProvider
{
    /// <summary>
    ///     Gets the product information.
    /// </summary>
    ProductInformation ProductInformation { get; }
}
