namespace GalrozaOne.Reflection;

/// <summary>
/// Extension for <see cref="IServiceProvider"/>
/// </summary>
public static class IServiceProviderExtensions
{
    /// <summary>
    /// Gets generic services as its type.
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <param name="serviceProvider">The service provider.</param>
    /// <returns></returns>
    public static TService GetService<TService>(this IServiceProvider serviceProvider) =>
        (TService)serviceProvider.GetService(typeof(TService)) !;
}
