using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Defines web method that can be called with another method than GET.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WebInvokeAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the URI template.
        /// </summary>
        /// <value>
        /// The URI template.
        /// </value>
        public string UriTemplate { get; set; }
        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>
        /// The method.
        /// </value>
        public string Method { get; set; }
    }
}
