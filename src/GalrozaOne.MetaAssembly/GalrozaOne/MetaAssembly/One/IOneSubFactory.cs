namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Allows conditional instance creation
/// </summary>
public interface IOneSubFactory
{
    /// <summary>
    /// The higher the priority, the earlier the custom factory is applied.
    /// Default is 100.
    /// </summary>
    int Priority => 100;

    /// <summary>
    /// Returns whether an instance was made; asSingleton is by ref so the factory can change it.
    /// </summary>
    bool TryCreateInstance(Type interfaceOrImplementation, out object? instance, ref bool asSingleton);
}
