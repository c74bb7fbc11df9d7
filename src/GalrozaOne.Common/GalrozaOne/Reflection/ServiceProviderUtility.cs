using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using GalrozaOne.Threading;

namespace GalrozaOne.Reflection;

/// <summary>
///     Looks up services in objects.
/// </summary>
/// <remarks>
///     Services are found by simple cast, by <see cref="IServiceProvider"/>,
///     or by services attached to the object in the current fiber context.
/// </remarks>
public static class ServiceProviderUtility
{
    /// <summary>
    ///     Retrieves the service using simple cast or IServiceProvider.
    /// </summary>
    public static TService? As<TService>(this object o) where TService : class
    {
        // Returns null both when the object does not offer the service and when its provider
        // returns null for it.
        return (TService?)o.As(typeof(TService));
    }

    /// <summary>
    ///     As the specified type t.
    /// </summary>
    public static object? As(this object o, Type t)
    {
        if (o == null)
            return null;
        // The cast is tried before the provider, so an object that already is the requested type
        // is returned as is, even if it also implements IServiceProvider.
        if (t.IsInstanceOfType(o))
            return o;
        if (o is IServiceProvider serviceProvider)
            return serviceProvider.GetService(t);
        return null;
    }

    /// <summary>
    ///     Retrieves the service as non-generic version.
    /// </summary>
    [DebuggerStepThrough]
    public static object? AsService(this object o, Type serviceType)
    {
        if (o == null)
            throw new ArgumentNullException(nameof(o), "Source requesting service is null");
        // Here the provider is asked first, so a provider object is never returned by cast, only
        // through its own GetService result.
        if (o is IServiceProvider serviceProvider)
            return serviceProvider.GetService(serviceType);
        if (serviceType.IsInstanceOfType(o))
            return o;
        // Lookup recurses into the attached service, so an attached object may in turn be a
        // provider or carry its own attachment.
        if (getAttachedServices().TryGetValue(o, out var s))
            return s.AsService(serviceType);
        return null;
    }

    /// <summary>
    ///     Retrieves the service using IServiceProvider, or simple cast, or attached services.
    /// </summary>
    [DebuggerStepThrough]
    public static TService? AsService<TService>(this object o) where TService : class
    {
        return (TService?)o.AsService(typeof(TService));
    }

    /// <summary>
    /// Registers an attached service
    /// </summary>
    /// <param name="o">The object to which the service is attached.</param>
    /// <param name="service">The attached service.</param>
    public static void RegisterAttachedService(this object o, object service)
    {
        // Attachments live in the current fiber context, so they are only visible to lookups made
        // from that same context; a second registration for the same object replaces the first.
        getAttachedServices()[o] = service;
    }

    /// <summary>
    /// Gets the attached services of the current fiber context
    /// </summary>
    private static IDictionary<object, object> getAttachedServices()
    {
        // The dictionary is created lazily on first access under the "ContextServices" key, so
        // reading services also creates it.
        var dictionary = (IDictionary<object, object>?)Fiber.Current.Context["ContextServices"];
        if (dictionary == null)
            Fiber.Current.Context["ContextServices"] = dictionary = new ConcurrentDictionary<object, object>();
        return dictionary;
    }

    /// <summary>
    ///     Returns all objects from given enumerable that supports TService
    /// </summary>
    public static IEnumerable<TService> OfService<TService>(this IEnumerable enumerable) where TService : class
    {
        // Each element goes through the full lookup order of AsService, and elements yielding null
        // are dropped.
        return from o in enumerable.OfType<object>() select o.AsService<TService>() into service where service != null select service;
    }

    /// <summary>
    /// Calls the action on IService.
    /// </summary>
    public static void IfService<TService>(this object o, Action<TService> action) where TService : class
    {
        var service = o.AsService<TService>();
        if (service != null)
            action(service);
    }
}
