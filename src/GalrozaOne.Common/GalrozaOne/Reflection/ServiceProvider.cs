namespace GalrozaOne.Reflection;

/// <summary>
/// General service provider
/// </summary>
public class ServiceProvider : IServiceProvider
{
    /// <summary>
    /// The services
    /// </summary>
    private readonly IDictionary<Type, object> _services = new Dictionary<Type, object>();

    /// <summary>
    /// Gets the service.
    /// </summary>
    /// <param name="serviceType">Type of the service.</param>
    /// <returns></returns>
    public object? GetService(Type serviceType) =>
        _services.TryGetValue(serviceType, out var service) ? service : null;

    /// <summary>
    /// Adds a service
    /// </summary>
    /// <typeparam name="TService">The type of the service.</typeparam>
    /// <param name="service">The service.</param>
    public void AddService<TService>(TService service) => _services[typeof(TService)] = service!;
}
