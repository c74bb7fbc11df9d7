using System;

namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Creates instances using a IoC container
/// </summary>
public interface IOneFactory
{
    /// <summary>
    /// Occurs when an instance is created
    /// </summary>
    event EventHandler<InstantiationEventArgs> InstanceCreated;

    /// <summary>
    /// Creates the instance for the given interface or type.
    /// </summary>
    /// <param name="interfaceOrImplementationType"></param>
    /// <param name="constructor">The constructor.</param>
    /// <param name="trace">Trace action</param>
    /// <returns></returns>
    object Create(Type interfaceOrImplementationType, Delegate? constructor = default, Action<FormattableString> trace = default);

    /// <summary>
    /// Returns a singleton, when available (null otherwise)
    /// </summary>
    /// <param name="interfaceOrImplementationType"></param>
    /// <returns></returns>
    object? Get(Type interfaceOrImplementationType);
}
