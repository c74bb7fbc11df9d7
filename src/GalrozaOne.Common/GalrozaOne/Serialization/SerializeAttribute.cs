using System;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// Marks a member for serialization
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class SerializeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerializeAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public SerializeAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializeAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public SerializeAttribute(string name)
        {
            // The name is stored as given, without any check, so null or empty is accepted here.
            // SerializeIfNull is not set by this constructor, so it stays false unless given as a
            // named argument, and null members are then left out.
            Name = name;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [serialize if null].
        /// </summary>
        /// <value>
        /// <c>true</c> if [serialize if null]; otherwise, <c>false</c>.
        /// </value>
        public bool SerializeIfNull { get; set; }
    }
}
