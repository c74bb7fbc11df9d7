using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// Registry of implementations: the factory classes named by <see cref="FactoryAttribute"/> register into it,
    /// and it creates (or shares) the registered implementations.
    /// </summary>
    public interface IAbstractFactory
    {
        /// <summary>
        /// Registers an implementation for a reference.
        /// </summary>
        /// <param name="uniqueRef">The reference (interface type or name).</param>
        /// <param name="implementationType">Type of the implementation.</param>
        /// <param name="isDefaultImplementation">true to make it the default implementation of the reference type.</param>
        /// <param name="creator">Optional creator, taking no argument or the factory.</param>
        /// <param name="initializer">Optional initializer (factory, instance), run after injection.</param>
        void Register(Ref uniqueRef, Type implementationType, bool isDefaultImplementation, Delegate? creator, Delegate? initializer);

        /// <summary>
        /// Registers the factory classes of an assembly.
        /// </summary>
        void Register(Assembly assembly);

        /// <summary>
        /// Creates a new instance for the reference.
        /// </summary>
        object Create(Ref uniqueRef, bool useTypeIfNoDefinitionFound);

        /// <summary>
        /// Gets the shared instance for the reference.
        /// </summary>
        object Get(Ref uniqueRef);

        /// <summary>
        /// Injects dependencies into an instance.
        /// </summary>
        void InjectDependencies(object instance);

        /// <summary>
        /// Enumerates the (non default) implementations registered for an interface.
        /// </summary>
        IEnumerable<Ref> GetImplementations(Type interfaceType);
    }
}
