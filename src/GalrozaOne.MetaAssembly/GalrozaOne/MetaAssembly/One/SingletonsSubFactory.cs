using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Load singleton instances from configuration
/// </summary>
public abstract class SingletonsSubFactory : IOneSubFactory
{
    private System.Collections.Immutable.ImmutableArray<object>? _instances;
    /// <summary>
    /// Loads the configuration instances.
    /// </summary>
    /// <returns></returns>
    protected abstract IEnumerable<object> LoadConfigurationInstances();

    /// <summary>
    /// The priority of this sub factory.
    /// </summary>
    public virtual int Priority => 100;

    /// <summary>
    /// Gets the instances.
    /// </summary>
    /// <returns></returns>
    private System.Collections.Immutable.ImmutableArray<object> GetInstances()
    {
        // Loaded on first use only. Nothing synchronizes this, so concurrent first calls may each
        // call LoadConfigurationInstances, and the last one stored wins.
        if (_instances is {} instances)
            return instances;
        // AsImmutableArray wraps the array without copying it; this holds because the array from
        // ToArray is referenced nowhere else.
        instances = ImmutableCollectionsMarshal.AsImmutableArray(LoadConfigurationInstances().ToArray());
        _instances = instances;
        return instances;
    }

    /// <summary>
    /// Tries to create the instance.
    /// </summary>
    /// <param name="interfaceOrImplementation">The interface or implementation.</param>
    /// <param name="instance">The instance.</param>
    /// <param name="asSingleton">single in.</param>
    /// <returns></returns>
    public bool TryCreateInstance(Type interfaceOrImplementation, out object? instance, ref bool asSingleton)
    {
        // The first assignable instance in load order wins, so the order of
        // LoadConfigurationInstances decides between several matches.
        if (GetInstances().FirstOrDefault(x => interfaceOrImplementation.IsAssignableFrom(x!.GetType())) is {} singleton)
        {
            instance = singleton;
            asSingleton = true;
            return true;
        }

        // On a miss, asSingleton is left as the caller passed it.
        instance = default;
        return false;
    }
}
