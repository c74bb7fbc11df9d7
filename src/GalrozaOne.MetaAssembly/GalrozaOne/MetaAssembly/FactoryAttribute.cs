using System;
using System.Diagnostics;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// Sets an assembly's factory class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class FactoryAttribute : Attribute
    {
        /// <summary>
        /// The type is stored as given, without checks; the attribute is only allowed on
        /// assemblies, one for each factory class of the assembly.
        /// </summary>
        private readonly Type _factoryClass;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryAttribute"/> class.
        /// </summary>
        /// <param name="factoryClass">The factory class.</param>
        [DebuggerStepThrough]
        public FactoryAttribute(Type factoryClass)
        {
            _factoryClass = factoryClass;
        }

        /// <summary>
        /// Gets the factory class.
        /// </summary>
        /// <value>
        /// The factory class.
        /// </value>
        public Type FactoryClass => _factoryClass;
    }
}
