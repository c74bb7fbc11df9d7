using System;
using System.Collections.Generic;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// Informations about to build factory.
    /// </summary>
    public class FactoryInformations
    {
        /// <summary>
        /// Registrations are keyed by implementation name, so registering the same name again
        /// replaces the earlier entry.
        /// </summary>
        private readonly IDictionary<string, FactoryInformation> _registeredNames = new Dictionary<string, FactoryInformation>();
        /// <summary>
        /// Each interface type holds one default name, and the last registration wins.
        /// </summary>
        private readonly IDictionary<Type, string> _registeredDefaults = new Dictionary<Type, string>();
        /// <summary>
        /// A name is appended here each time, so registering the same implementation twice puts
        /// duplicates in the list.
        /// </summary>
        private readonly IDictionary<Type, IList<string>> _registeredImplementations = new Dictionary<Type, IList<string>>();
        private readonly IDictionary<string, bool> _registeredAssemblies = new Dictionary<string, bool>();

        /// <summary>
        /// Tries to declares an assembly as registered.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <returns>true if declaration was successful (first declaration)</returns>
        public bool RegisterAssembly(string assemblyName)
        {
            // The first call for a name returns true and every later call returns false, so
            // callers can use it to register an assembly only once.
            if (_registeredAssemblies.ContainsKey(assemblyName))
                return false;
            _registeredAssemblies[assemblyName] = true;
            return true;
        }
        /// <summary>
        /// Registers the specified factory information.
        /// </summary>
        /// <param name="factoryInformation">The factory information.</param>
        public void Register(FactoryInformation factoryInformation)
        {
            _registeredNames[factoryInformation.ImplementationName] = factoryInformation;
        }

        /// <summary>
        /// Registers the default implementation.
        /// </summary>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <param name="factoryInformation">The factory information.</param>
        public void RegisterDefaultImplementation(Type interfaceType, FactoryInformation factoryInformation)
        {
            _registeredDefaults[interfaceType] = factoryInformation.ImplementationName;
        }

        /// <summary>
        /// Registers a non default implementation of an interface.
        /// </summary>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <param name="factoryInformation">The factory information.</param>
        public void RegisterImplementation(Type interfaceType, FactoryInformation factoryInformation)
        {
            IList<string> implementations;
            if (!_registeredImplementations.TryGetValue(interfaceType, out implementations))
                _registeredImplementations[interfaceType] = implementations = new List<string>();
            implementations.Add(factoryInformation.ImplementationName);
        }

        /// <summary>
        /// Gets the <see cref="FactoryInformation"/> for the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Associated <see cref="FactoryInformation"/> or null if name is not registered</returns>
        public FactoryInformation Get(string name)
        {
            // A null name would make the dictionary throw, so null is returned instead.
            if (name == null)
                return null;
            _registeredNames.TryGetValue(name, out var result);
            return result;
        }

        /// <summary>
        /// Gets the name of the default implementation for an interface with the specified name.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>name of the default implementation, or null if method fails</returns>
        public string GetDefaultImplementationName(Type type)
        {
            // The bool is not used, and on a miss the out value is null, which is what this method
            // returns.
            var result = _registeredDefaults.TryGetValue(type, out var implementationName);
            return implementationName;
        }

        /// <summary>
        /// Gets the implementation names of an interface.
        /// </summary>
        /// <param name="type">Type of the interface.</param>
        /// <returns>List of names</returns>
        public IEnumerable<string> GetImplementationsNames(Type type)
        {
            // An unknown type gives a new empty list rather than null, so callers can always
            // enumerate the result.
            if (!_registeredImplementations.TryGetValue(type, out var result))
                result = new List<string>();
            return result;
        }
    }
}
