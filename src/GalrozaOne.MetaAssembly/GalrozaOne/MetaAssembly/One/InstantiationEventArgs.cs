/*
 * Event data that pairs an object with a fixed list of Injection records, each an argument tagged
 * with an InjectionKind.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// An injection
/// </summary>
public class Injection
{
    private readonly object _argument;
    private readonly InjectionKind _kind;

    public Injection(object argument, InjectionKind kind)
    {
        _argument = argument;
        _kind = kind;
    }

    public object Argument => _argument;
    public InjectionKind Kind => _kind;
}

public class InstantiationEventArgs : EventArgs
{
    private readonly object _instance;
    private readonly ImmutableArray<Injection> _injections;

    public InstantiationEventArgs(object instance, IEnumerable<Injection> injections)
    {
        _instance = instance;
        // ToArray makes a fresh array, which AsImmutableArray wraps without a further copy, so
        // later changes to the source sequence do not show here.
        _injections = ImmutableCollectionsMarshal.AsImmutableArray(injections.ToArray());
    }

    public object Instance => _instance;
    public ImmutableArray<Injection> Injections => _injections;
}
