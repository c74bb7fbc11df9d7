using GalrozaOne.Core.Api;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Product information
    /// </summary>
    [Description("Information about product")]
    [DataContract]
    public class ProductInformation
    {
        /// <summary>
        /// Gets or sets the brand.
        /// </summary>
        /// <value>
        /// The brand.
        /// </value>
        [Description("Brand name (e.g. Galroza One)")]
        [DataMember(Name = nameof(BrandName))]
        public string BrandName { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Description("Product name (e.g. Galroza One backup)")]
        [DataMember(Name = nameof(ProductName))]
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [Description("Product version")]
        [DataMember(Name = nameof(ProductVersion))]
        public string ProductVersion { get; set; }


        /// <summary>
        /// Gets or sets the channel.
        /// </summary>
        /// <value>
        /// The channel.
        /// </value>
        [Description("Build channel")]
        [DataMember(Name = nameof(Channel))]
        public ProductChannel Channel { get; set; }


        /// <summary>
        /// Gets or sets the system information.
        /// </summary>
        /// <value>
        /// The system information.
        /// </value>
        [Description("Operating system information")]
        [DataMember(Name = nameof(SystemInformation))]
        public string SystemInformation { get; set; }

        /// <summary>
        /// Gets or sets the anti viruses.
        /// </summary>
        /// <value>
        /// The anti viruses.
        /// </value>
        [Description("Installed anti-viruses")]
        [DataMember(Name = nameof(AntiViruses))]
        public string[] AntiViruses { get; set; }
    }
}
