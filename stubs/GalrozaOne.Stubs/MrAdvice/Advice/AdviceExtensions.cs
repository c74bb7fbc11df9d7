// Stand-in for the aspect weaver's API (MrAdvice): interface proxies whose calls go through an advice.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Makes an advice implement an interface: each call on the returned object runs the advices given on the
/// interface and its method, then the handling advice, which sets the return value (a REST client sends the call).
/// </summary>
public static class AdviceExtensions
{
    /// <summary>
    /// Returns an implementation of <typeparamref name="TInterface"/> whose calls go through the advice.
    /// </summary>
    public static TInterface Handle<TInterface>(this IAdvice advice)
        => (TInterface)advice.Handle(typeof(TInterface), null, null);

    /// <summary>
    /// Returns an implementation of <typeparamref name="TInterface"/> whose calls go through the advice, then the
    /// other advices, then (when given) the same method on <paramref name="target"/>.
    /// </summary>
    public static TInterface Handle<TInterface>(this IAdvice advice, object target, IEnumerable<IAdvice> moreAdvices)
        => (TInterface)advice.Handle(typeof(TInterface), target, moreAdvices);

    /// <summary>
    /// Returns an implementation of the interface whose calls go through the advice.
    /// </summary>
    public static object Handle(this IAdvice advice, Type interfaceType)
        => advice.Handle(interfaceType, null, null);

    /// <summary>
    /// Returns an implementation of the interface whose calls go through the advice, then the other advices, then
    /// (when given) the same method on the target.
    /// </summary>
    public static object Handle(this IAdvice advice, Type interfaceType, object target, IEnumerable<IAdvice> moreAdvices)
    {
        if (!interfaceType.IsInterface)
            throw new ArgumentException($"{interfaceType} is not an interface", nameof(interfaceType));
        var handlers = new[] { advice }.Concat(moreAdvices ?? Enumerable.Empty<IAdvice>()).OfType<IMethodAdvice>().ToArray();
        var proxy = (AdviceProxy)DispatchProxy.Create(interfaceType, typeof(AdviceProxy));
        proxy.Setup(interfaceType, handlers, target);
        return proxy;
    }
}

/// <summary>
/// The proxy made by <see cref="AdviceExtensions.Handle(IAdvice, Type)"/>. It owns its handling advices: disposing
/// the proxy disposes them.
/// </summary>
public class AdviceProxy : DispatchProxy, IDisposable
{
    private Type _interfaceType;
    private IMethodAdvice[] _handlers;
    private object _target;
    private readonly Dictionary<MethodInfo, IReadOnlyList<IMethodAdvice>> _advices = new();

    internal void Setup(Type interfaceType, IMethodAdvice[] handlers, object target)
    {
        _interfaceType = interfaceType;
        _handlers = handlers;
        _target = target;
    }

    /// <inheritdoc />
    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (targetMethod.DeclaringType == typeof(IDisposable))
        {
            DisposeHandlers();
            return null;
        }
        var advices = GetAdvices(targetMethod);
        Func<object, object[], object> invoke = _target == null ? null : (t, a) => targetMethod.Invoke(t, a);
        var result = new AdviceChain(_target ?? this, targetMethod, args, advices, invoke).Invoke();
        // a handler that set nothing gives the type's default, not a null a value type can't hold
        if (result == null && targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void))
            return Activator.CreateInstance(targetMethod.ReturnType);
        return result;
    }

    private IReadOnlyList<IMethodAdvice> GetAdvices(MethodInfo targetMethod)
    {
        lock (_advices)
        {
            if (_advices.TryGetValue(targetMethod, out var advices))
                return advices;
            // advices on the interface and its method run first, the handlers last
            advices = AdviceCollector.Collect(targetMethod).Concat(_handlers).ToArray();
            _advices[targetMethod] = advices;
            return advices;
        }
    }

    /// <summary>
    /// Disposes the handling advices.
    /// </summary>
    public virtual void Dispose() => DisposeHandlers();

    private void DisposeHandlers()
    {
        foreach (var handler in _handlers?.OfType<IDisposable>() ?? [])
            handler.Dispose();
    }

    /// <inheritdoc />
    public override string ToString() => $"{_interfaceType?.Name} handled by {string.Join(", ", _handlers?.Select(h => h.GetType().Name) ?? [])}";
}
