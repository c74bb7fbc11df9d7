using System;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.Azure.Models
{
    /// <summary>
    /// Site response
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{"+nameof(WebUrl)+"}")]
    public class Site : MappedObject
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        [MappedProperty("webUrl")]
        public Uri WebUrl { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [MappedProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        [MappedProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Returns the part of Id before the first comma, or the whole Id when it has no comma.
        /// Given "a,b,c" it yields "a". A null Id throws NullReferenceException, so call this only
        /// after Id has been mapped. Split always returns at least one element, so index 0 is
        /// present even for an empty Id.
        /// </summary>
        private string GetTenantId()
            => Id.Split(',')[0];

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [MappedProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets the name of the entry.
        /// </summary>
        /// <value>
        /// The name of the entry.
        /// </value>
        public string EntryName => Name ?? Id;
    }
}
