/*
 * Describes a product by brand, product name, version and build channel as a data contract of
 * public readonly fields. Each field is serialized under its own name via nameof, so renaming a
 * field also renames its serialized key. Because the fields are readonly, outside deserialization
 * only the constructor assigns them.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using GalrozaOne.Information;

namespace GalrozaOne.Core.Objects
{
    /// <summary>
    /// Information about product (with, version...)
    /// </summary>
    /// <com:CDKDocumented>CDK_ProductInformation</com:CDKDocumented>
    [Description("Information about product")]
    [DataContract]
    public class ProductInformation
    {
        /// <summary>
        /// Brand name
        /// </summary>
        [Description("Brand name (e.g. Galroza One)")]
        [DataMember(Name = nameof(BrandName))]
        public readonly string BrandName;

        /// <summary>
        /// Product name
        /// </summary>
        [Description("Product name (e.g. Galroza One backup)")]
        [DataMember(Name = nameof(ProductName))]
        public readonly string ProductName;

        /// <summary>
        /// Product version
        /// </summary>
        [Description("Product version")]
        [DataMember(Name = nameof(ProductVersion))]
        public readonly Version ProductVersion;

        /// <summary>
        /// Gets the channel
        /// </summary>
        [Description("Build channel")]
        [DataMember(Name = nameof(Channel))]
        public readonly ChannelBuild Channel;

        /// <summary>
        /// Stores the arguments as given, with no checks; a null name or version is kept as null.
        /// </summary>
        public ProductInformation(string brandName, string productName, Version productVersion, ChannelBuild channel)
        {
            BrandName = brandName;
            ProductName = productName;
            ProductVersion = productVersion;
            Channel = channel;
        }
    }
}
