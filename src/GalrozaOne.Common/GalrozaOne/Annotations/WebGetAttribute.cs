using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Defines a web method that should be mapped with GET.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WebGetAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the URI template.
        /// </summary>
        /// <value>
        /// The URI template.
        /// </value>
        public string UriTemplate { get; set; }
    }
}
