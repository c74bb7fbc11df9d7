using System;
using System.Linq;
using System.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Marks an interface requiring, must be available from the URL space.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = true)]
    public class WebNamespaceAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebNamespaceAttribute" /> class.
        /// </summary>
        /// <param name="ns">The namespace.</param>
        public WebNamespaceAttribute(string ns)
        {
            Namespace = ns;
        }

        /// <summary>
        /// Gets or sets the namespace.
        /// </summary>
        /// <value>
        /// The namespace.
        /// </value>
        public string Namespace { get; set; }

        /// <summary>
        /// Gets the web namespace for specified interface
        /// </summary>
        /// <typeparam name="TInterface">The type of the interface.</typeparam>
        /// <returns></returns>
        public static string Get<TInterface>() where TInterface : class
        {
            // SingleOrDefault returns null when no attribute is present and throws if the
            // interface carries more than one, although AllowMultiple is true.
            return typeof(TInterface).GetCustomAttributes<WebNamespaceAttribute>(true)
                .SingleOrDefault()?.Namespace;
        }
    }
}
