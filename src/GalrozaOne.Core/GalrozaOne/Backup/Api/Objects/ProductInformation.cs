using System.ComponentModel;
using System.Runtime.Serialization;
using GalrozaOne.Information;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
///     Product information
/// </summary>
[Description("Information about product")]
[DataContract(Name = "ProductInformation")]
public class ProductInformation
{
    /// <summary>
    ///     Brand name
    /// </summary>
    [Description("Brand name (e.g. Galroza One)")]
    [DataMember(Name = "BrandName")]
    public readonly string BrandName;

    /// <summary>
    ///     Product name
    /// </summary>
    [Description("Product name (e.g. Galroza One backup)")]
    [DataMember(Name = "ProductName")]
    public readonly string ProductName;

    /// <summary>
    ///     Product version
    /// </summary>
    [Description("Product version")]
    [DataMember(Name = "ProductVersion")]
    public readonly Version ProductVersion;

    /// <summary>
    ///     Channel
    /// </summary>
    [Description("Build channel")]
    [DataMember(Name = "Channel")]
    public readonly ChannelBuild Channel;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ProductInformation" /> class.
    /// </summary>
    public ProductInformation(string brandName, string productName, Version productVersion, ChannelBuild channel)
    {
        // No argument is checked, so each field holds exactly what the caller passes, null
        // included. The fields are readonly and set only here, so an instance created by this
        // constructor keeps these values for its whole lifetime.
        BrandName = brandName;
        ProductName = productName;
        ProductVersion = productVersion;
        Channel = channel;
    }
}
