/*
 * Describes the running product for API clients as a data contract. Each member's Description
 * attribute gives readable text alongside its serialized name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Information about product version
/// </summary>
[DataContract(Name = nameof(ProductInformation))]
[Description("Information about product")]
public class ProductInformation
{
    [Description("Brand name (e.g. Galroza One)")]
    [DataMember(Name = nameof(BrandName))]
    public string BrandName { get; set; }
    [Description("Product name (e.g. Galroza One backup)")]
    [DataMember(Name = nameof(ProductName))]
    public string ProductName { get; set; }
    [Description("Product version")]
    [DataMember(Name = nameof(ProductVersion))]
    public string ProductVersion { get; set; }
    /// <summary>
    /// Typed as ProductChannel rather than a string, unlike the other version fields.
    /// </summary>
    [Description("Build channel")]
    [DataMember(Name = nameof(Channel))]
    public ProductChannel Channel { get; set; }
    [Description("Operating system information")]
    [DataMember(Name = nameof(SystemInformation))]
    public string SystemInformation { get; set; }
    /// <summary>
    /// Stays null unless it is set, because the class has no constructor that fills it. Otherwise
    /// it holds one string per entry.
    /// </summary>
    [Description("Installed anti-viruses")]
    [DataMember(Name = nameof(AntiViruses))]
    public string[] AntiViruses { get; set; }
}
