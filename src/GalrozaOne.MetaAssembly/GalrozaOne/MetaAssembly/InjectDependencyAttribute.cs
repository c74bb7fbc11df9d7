using System;
using JetBrains.Annotations;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// This attribute provides information on factory to inject dependencies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    [MeansImplicitUse]
    public class InjectDependencyAttribute : Attribute
    {
        /// <summary>
        /// The parameter is stored without any check, and null is allowed.
        /// </summary>
        private readonly object _customParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="InjectDependencyAttribute"/> class.
        /// </summary>
        /// <param name="customParameter">The custom parameter.</param>
        public InjectDependencyAttribute(object customParameter = null)
        {
            _customParameter = customParameter;
        }

        /// <summary>
        /// Gets the custom parameter.
        /// </summary>
        /// <value>
        /// The custom parameter.
        /// </value>
        public object CustomParameter => _customParameter;
    }
}
