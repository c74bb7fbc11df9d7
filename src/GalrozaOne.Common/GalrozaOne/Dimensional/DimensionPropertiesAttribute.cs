using System;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// Defines a dimension properties attribute
    /// </summary>
    /// <seealso cref="GalrozaOne.Dimensional.Dimension"/>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DimensionPropertiesAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string? Name { get; set; }
        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public DimensionProperties Properties { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionPropertiesAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="properties">The properties.</param>
        public DimensionPropertiesAttribute(string name, DimensionProperties properties = DimensionProperties.None)
        {
            // Name is left nullable here, but RegisterFromAssembly passes it straight to
            // AddProperties as the cache key.
            Name = name;
            // With the default None, registering only creates the entry and adds no flags.
            Properties = properties;
        }
    }
}
