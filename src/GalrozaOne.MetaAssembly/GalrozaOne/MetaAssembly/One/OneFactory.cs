using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalrozaOne.MetaAssembly.Exceptions;
using GalrozaOne.MrAdvice;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Creates and shares instances: the sub factories (<see cref="IOneSubFactory"/>) of the known assemblies are asked
/// first, by priority; then the implementations registered by the assemblies' factory classes (see
/// <see cref="FactoryAttribute"/>) through an <see cref="AbstractFactory"/>; then the type itself is built. Built
/// instances get their constructor arguments injected (shared instances for the parameters the caller leaves null),
/// then their <see cref="InjectDependencyAttribute"/> members, and are started when <see cref="IStartable"/>.
/// Disposing the factory terminates then disposes the shared instances it holds.
/// </summary>
public class OneFactory : IOneFactory, IDisposable
{
    private readonly AbstractFactory _abstractFactory = new();
    private readonly object _lock = new();
    private readonly Dictionary<Type, object> _singletons = new();
    private readonly List<object> _ownedSingletons = new();
    private readonly HashSet<Assembly> _assemblies = new();
    private readonly List<IOneSubFactory> _subFactories = new();
    private readonly HashSet<Type> _subFactoryTypes = new();
    private int _knownAssembliesCount;
    private bool _disposed;

    /// <inheritdoc />
    public event EventHandler<InstantiationEventArgs>? InstanceCreated;

    /// <summary>
    /// Initializes a new instance of the <see cref="OneFactory"/> class, with the loaded assemblies and the ones the
    /// program references.
    /// </summary>
    public OneFactory()
    {
        _singletons[typeof(IOneFactory)] = this;
        _singletons[typeof(OneFactory)] = this;
        _singletons[typeof(IAbstractFactory)] = _abstractFactory;
        _singletons[typeof(AbstractFactory)] = _abstractFactory;
        LoadEntryReferences();
        RefreshAssemblies();
    }

    /// <summary>
    /// Registers assemblies: their factory classes and their sub factories.
    /// </summary>
    public void Register(IEnumerable<Assembly> assemblies)
    {
        foreach (var assembly in assemblies)
            Register(assembly);
    }

    /// <summary>
    /// Registers an assembly: its factory classes and its sub factories.
    /// </summary>
    public void Register(Assembly assembly)
    {
        lock (_lock)
        {
            _abstractFactory.Register(assembly);
            AddAssembly(assembly);
        }
    }

    /// <inheritdoc />
    public object? Get(Type interfaceOrImplementationType)
    {
        lock (_lock)
        {
            CheckNotDisposed();
            if (_singletons.TryGetValue(interfaceOrImplementationType, out var singleton))
                return singleton;
            var startables = new List<IStartable>();
            var instance = Make(interfaceOrImplementationType, null, [], true, startables, null);
            StartRange(startables);
            return instance;
        }
    }

    /// <inheritdoc />
    public object Create(Type interfaceOrImplementationType, Delegate? constructor = default, Action<FormattableString> trace = default)
        => Create(interfaceOrImplementationType, constructor, [], trace);

    /// <summary>
    /// Creates the instance for the given interface or type; the arguments go to the constructor parameters of their
    /// type, the other parameters get shared instances.
    /// </summary>
    public object Create(Type interfaceOrImplementationType, Delegate? constructor, object[] arguments, Action<FormattableString>? trace = default)
    {
        lock (_lock)
        {
            CheckNotDisposed();
            var startables = new List<IStartable>();
            var instance = Make(interfaceOrImplementationType, constructor, arguments ?? [], false, startables, trace)
                ?? throw new MetaAssemblyException($"No implementation of '{interfaceOrImplementationType.FullName}' was found");
            StartRange(startables);
            return instance;
        }
    }

    /// <summary>
    /// Makes an instance; null when no way to make it is known.
    /// </summary>
    private object? Make(Type type, Delegate? constructor, object[] arguments, bool asSingleton, List<IStartable> startables, Action<FormattableString>? trace)
    {
        RefreshAssemblies();
        if (constructor != null)
        {
            trace?.Invoke($"Creating {type.Name} with given constructor");
            return Built(OneFactoryInstance.InvokeConstructor(constructor, Resolve, OnConstructed), false, type, startables);
        }

        // the sub factories, higher priority first
        foreach (var subFactory in _subFactories)
        {
            var subSingleton = asSingleton;
            if (subFactory.TryCreateInstance(type, out var subInstance, ref subSingleton) && subInstance != null)
            {
                trace?.Invoke($"{type.Name} given by {subFactory.GetType().Name}");
                if (subSingleton)
                    _singletons[type] = subInstance;
                return subInstance;
            }
        }

        // the registrations of the factory classes
        var implementationType = type;
        var registration = _abstractFactory.GetDefaultRegistration(type);
        if (registration != null)
        {
            if (registration.Creator != null || registration.ImplementationType == null || (arguments.Length == 0 && IsPlainType(registration.ImplementationType)))
            {
                trace?.Invoke($"{type.Name} registered as {registration.ImplementationName}");
                if (!asSingleton)
                    return _abstractFactory.Create(type, false);
                var registered = _abstractFactory.Get(type);
                _singletons[type] = registered;
                return registered;
            }
            implementationType = registration.ImplementationType;
        }

        if (implementationType.IsInterface || implementationType.IsAbstract || implementationType.ContainsGenericParameters)
            return null;
        trace?.Invoke($"Building {implementationType.Name} for {type.Name}");
        var instance = Construct(implementationType, arguments, out var missing)
            ?? throw new MetaAssemblyException($"Can't build '{implementationType.FullName}': nothing to give its constructor parameter {missing}");
        return Built(instance, asSingleton, type, startables);
    }

    /// <summary>
    /// Finishes a new instance: member injection, sharing, start.
    /// </summary>
    private object? Built(object? instance, bool asSingleton, Type type, List<IStartable> startables)
    {
        if (instance == null)
            return null;
        if (asSingleton)
        {
            _singletons[type] = instance;
            _ownedSingletons.Add(instance);
        }
        _abstractFactory.InjectDependencies(instance);
        if (instance is IStartable startable)
            startables.Add(startable);
        return instance;
    }

    /// <summary>
    /// Tells whether a type is built without constructor injection (by the registering factory).
    /// </summary>
    private static bool IsPlainType(Type type)
    {
        var constructors = type.GetConstructors();
        return constructors.Any(c => c.GetParameters().Length == 0) && !constructors.Any(IsAdvised);
    }

    private static bool IsAdvised(ConstructorInfo constructor)
        => constructor.GetCustomAttributes(true).OfType<IMethodAdvice>().Any();

    /// <summary>
    /// Builds an instance with constructor injection; null when no constructor can be fed.
    /// </summary>
    private object? Construct(Type type, object[] arguments, out string? missing)
    {
        missing = "(no public constructor takes the given arguments)";
        var constructors = type.GetConstructors()
            .OrderByDescending(IsAdvised)
            .ThenByDescending(c => c.GetParameters().Length);
        foreach (var constructor in constructors)
        {
            var constructorArguments = MatchArguments(constructor, arguments, out var injections);
            if (constructorArguments == null)
                continue;
            // an advised constructor (OneFactoryInstance) resolves its own injections through its advice
            if (IsAdvised(constructor))
            {
                var proceed = () => Invocation.ProceedAdvice2(null, constructorArguments, constructor.MethodHandle, constructor.MethodHandle,
                    constructor.MethodHandle, type.TypeHandle, false, null);
                return OneFactoryInstance.InvokeConstructor(proceed, (c, a) => injections.Concat(Resolve(c, a)).ToArray(), OnConstructed);
            }
            injections.AddRange(Resolve(constructor, constructorArguments));
            if (constructor.GetParameters().FirstOrDefault(p => constructorArguments[p.Position] == null && !p.IsOptional) is { } missingParameter)
            {
                missing = $"'{missingParameter.Name}' ({missingParameter.ParameterType.Name})";
                continue;
            }
            var instance = constructor.Invoke(constructorArguments);
            OnConstructed(instance, injections);
            return instance;
        }
        return null;
    }

    /// <summary>
    /// Places the given arguments on the parameters of their type; the other parameters get their default value (or
    /// null). Null when an argument fits no parameter.
    /// </summary>
    private static object?[]? MatchArguments(ConstructorInfo constructor, object[] arguments, out List<Injection> injections)
    {
        injections = new List<Injection>();
        var parameters = constructor.GetParameters();
        var result = new object?[parameters.Length];
        var used = new bool[parameters.Length];
        foreach (var argument in arguments)
        {
            var index = Array.FindIndex(parameters, p => !used[p.Position] && p.ParameterType.IsInstanceOfType(argument));
            if (index < 0)
                return null;
            used[index] = true;
            result[index] = argument;
            injections.Add(new Injection(argument, InjectionKind.Argument));
        }
        for (var index = 0; index < parameters.Length; index++)
        {
            if (used[index])
                continue;
            var parameter = parameters[index];
            if (parameter.HasDefaultValue)
                result[index] = parameter.DefaultValue;
            else if (parameter.ParameterType.IsValueType)
                result[index] = Activator.CreateInstance(parameter.ParameterType);
        }
        return result;
    }

    /// <summary>
    /// Gives the parameters left null a shared instance of their type (<see cref="InjectionFactory"/>).
    /// </summary>
    private IReadOnlyList<Injection> Resolve(ConstructorInfo constructor, IList<object?> arguments)
    {
        var injections = new List<Injection>();
        var parameters = constructor.GetParameters();
        for (var index = 0; index < parameters.Length && index < arguments.Count; index++)
        {
            var parameterType = parameters[index].ParameterType;
            if (arguments[index] != null || parameterType.IsValueType || parameterType == typeof(string) || parameterType == typeof(object)
                || parameterType.IsArray || typeof(Delegate).IsAssignableFrom(parameterType))
                continue;
            var wasShared = _singletons.ContainsKey(parameterType);
            var startables = new List<IStartable>();
            object? value;
            try
            {
                value = wasShared ? _singletons[parameterType] : Make(parameterType, null, [], true, startables, null);
            }
            catch (MetaAssemblyException)
            {
                // left to the constructor (an optional parameter keeps its default)
                continue;
            }
            StartRange(startables);
            if (value == null)
                continue;
            arguments[index] = value;
            injections.Add(new Injection(value, _singletons.ContainsKey(parameterType) ? InjectionKind.Singleton : InjectionKind.Instance));
        }
        return injections;
    }

    /// <summary>
    /// Tells the instance was built (<see cref="InjectionHandler"/>).
    /// </summary>
    private void OnConstructed(object instance, IReadOnlyList<Injection> injections)
    {
        InstanceCreated?.Invoke(this, new InstantiationEventArgs(instance, injections));
    }

    private static void StartRange(IEnumerable<IStartable> startables)
    {
        foreach (var startable in startables)
            startable.Start();
    }

    /// <summary>
    /// Loads the assemblies the program references, so that their factories are known from the start.
    /// </summary>
    private static void LoadEntryReferences()
    {
        var entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly == null)
            return;
        foreach (var reference in entryAssembly.GetReferencedAssemblies())
        {
            try
            {
                Assembly.Load(reference);
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException or BadImageFormatException or System.IO.FileLoadException)
            {
            }
        }
    }

    /// <summary>
    /// Takes the assemblies loaded since last time.
    /// </summary>
    private void RefreshAssemblies()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        if (assemblies.Length == _knownAssembliesCount)
            return;
        _knownAssembliesCount = assemblies.Length;
        foreach (var assembly in assemblies)
        {
            if (_assemblies.Contains(assembly))
                continue;
            _abstractFactory.Register(assembly);
            AddAssembly(assembly);
        }
    }

    /// <summary>
    /// Adds an assembly and its sub factories.
    /// </summary>
    private void AddAssembly(Assembly assembly)
    {
        if (!_assemblies.Add(assembly) || assembly.IsDynamic || !UsesThisAssembly(assembly))
            return;
        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            types = e.Types.Where(t => t != null).ToArray()!;
        }
        var added = false;
        foreach (var type in types)
        {
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters || !typeof(IOneSubFactory).IsAssignableFrom(type)
                || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                || !_subFactoryTypes.Add(type))
                continue;
            _subFactories.Add((IOneSubFactory)Activator.CreateInstance(type, true)!);
            added = true;
        }
        if (added)
        {
            var ordered = _subFactories.OrderByDescending(f => f.Priority).ToArray();
            _subFactories.Clear();
            _subFactories.AddRange(ordered);
        }
    }

    /// <summary>
    /// Only assemblies that reference this one can hold sub factories.
    /// </summary>
    private static bool UsesThisAssembly(Assembly assembly)
    {
        var thisName = typeof(OneFactory).Assembly.GetName().Name;
        return assembly == typeof(OneFactory).Assembly || assembly.GetReferencedAssemblies().Any(r => r.Name == thisName);
    }

    private void CheckNotDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(OneFactory));
    }

    /// <summary>
    /// Terminates then disposes the shared instances built here (latest first), then the registered ones.
    /// </summary>
    public void Dispose()
    {
        object[] owned;
        lock (_lock)
        {
            if (_disposed)
                return;
            _disposed = true;
            owned = _ownedSingletons.AsEnumerable().Reverse().ToArray();
            _ownedSingletons.Clear();
            _singletons.Clear();
        }
        foreach (var terminable in owned.OfType<ITerminable>())
            terminable.Terminate();
        foreach (var disposable in owned.OfType<IDisposable>())
            disposable.Dispose();
        _abstractFactory.Dispose();
    }
}
