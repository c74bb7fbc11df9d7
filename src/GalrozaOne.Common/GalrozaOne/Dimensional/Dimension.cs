using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using GalrozaOne.Cache;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// Defines a dimension
    /// </summary>
    [DataContract(Name = "Dimension")]
    public class Dimension
    {
        /// <summary>
        /// The cache holds at most 100 unit names and is only used to share string instances
        /// between dimensions; equality still compares names by value.
        /// </summary>
        private static readonly ICache<string, string?> Cache = new MemoryCache<string, string?>(100);
        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        [DataMember(Name = "Name")]
        public string? Name { get; init; }

        private static string? CachedUnit(string? unit)
            => unit == null
               ? null
               : Cache.Get(unit, a => a);

        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Dimension(string? name)
        {
            // The name is routed through the shared cache so that identical unit names reuse one
            // string instance.
            Name = CachedUnit(name);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object? obj)
            => obj is Dimension other && Name == other.Name;

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
            => Name.GetSafeHashCode();

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="Dimension"/>.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator Dimension(string name) => new Dimension(name);

        /// <summary>
        /// Property flags are keyed by dimension name, and every access goes under a lock on this
        /// cache.
        /// </summary>
        private static readonly ICache<string, DimensionProperties> DimensionPropertiesCache = new MemoryCache<string, DimensionProperties>();
        /// <summary>
        /// This set is read and written without a lock.
        /// </summary>
        private static readonly ISet<AssemblyName> RegisteredAssemblies = new HashSet<AssemblyName>();

        /// <summary>
        /// Initializes the <see cref="Dimension" /> class.
        /// </summary>
        static Dimension()
        {
            // Properties declared by types in this assembly are loaded before any dimension is
            // used.
            RegisterFromAssembly(typeof(Dimension).Assembly);
        }

        /// <summary>
        /// Gets the properties of a dimension.
        /// </summary>
        /// <param name="dimensionName">The dimension name.</param>
        /// <returns></returns>
        public static DimensionProperties GetProperties(string? dimensionName)
        {
            // A null name has no properties; an unknown name returns whatever TryGet leaves in the
            // out value.
            if (dimensionName == null)
                return DimensionProperties.None;
            lock (DimensionPropertiesCache)
            {
                DimensionPropertiesCache.TryGet(dimensionName, out var properties);
                return properties;
            }
        }

        /// <summary>
        /// Adds the properties of a dimension.
        /// </summary>
        /// <param name="dimensionName">The dimension name.</param>
        /// <param name="properties">The properties.</param>
        public static void AddProperties(string dimensionName, DimensionProperties properties)
        {
            // The new flags are OR-ed into any already registered, so registering again only ever
            // adds flags. The nested lock in GetProperties is allowed because Monitor locks are
            // re-entrant.
            lock (DimensionPropertiesCache)
                DimensionPropertiesCache.Set(dimensionName, GetProperties(dimensionName) | properties);
        }

        /// <summary>
        /// Registers the properties of a dimension, from an assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public static void RegisterFromAssembly(Assembly assembly)
        {
            var assemblyName = assembly.GetName();
            // Each assembly is scanned at most once, so calling this again for the same assembly
            // is cheap.
            if (RegisteredAssemblies.Contains(assemblyName))
                return;
            RegisteredAssemblies.Add(assemblyName);
            // Each type carrying the attribute adds its flags under the name that attribute
            // declares.
            foreach (var assemblyType in assembly.GetAllTypes())
                if (assemblyType.GetCustomAttribute<DimensionPropertiesAttribute>() is { } propertiesAttribute)
                    AddProperties(propertiesAttribute.Name, propertiesAttribute.Properties);
        }
    }
}
