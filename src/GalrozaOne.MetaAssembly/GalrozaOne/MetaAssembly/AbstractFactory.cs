using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

#nullable enable
namespace GalrozaOne.MetaAssembly
{
    using System.Collections.Generic;
    using System.Reflection;
    using GalrozaOne.MetaAssembly.Exceptions;
    using GalrozaOne.MetaAssembly.Utility;
    using System.Diagnostics;

    /// <summary>
    /// Uses a reflection in order to auto-magically create dependencies
    /// </summary>
    public class AbstractFactory : IAbstractFactory, IDisposable
    {
        /// <summary>
        /// Resolve event
        /// </summary>
        public event EventHandler<ResolveEventArgs>? Resolve;

        /// <summary>
        /// The informations
        /// </summary>
        private readonly FactoryInformations _informations = new FactoryInformations();

        /// <summary>
        /// The runtime instances
        /// </summary>
        private readonly IDictionary<string, SingletonFactoryInformation> _runtimeInstances = new Dictionary<string, SingletonFactoryInformation>();

        /// <summary>
        /// The loaded assemblies
        /// </summary>
        private readonly IList<Assembly> _loadedAssemblies = new List<Assembly>();

        /// <summary>
        /// Recursion counter
        /// </summary>
        [ThreadStatic]
        private static int _recursion;

        /// <summary>
        /// Variable used to check if the object was already disposed
        /// </summary>
        private bool _disposedValue;

        private readonly object _createLock = new object();

        private readonly IDictionary<Type, IList<DependencyMapping>> _dependencyMemberCache = new Dictionary<Type, IList<DependencyMapping>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractFactory" /> class.
        /// </summary>
        public AbstractFactory()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes itself.
        /// </summary>
        private void Initialize()
        {
            // The factory registers itself as the default implementation of IAbstractFactory and
            // seeds a finished singleton under the same name, so any member marked for injection
            // with IAbstractFactory receives this very instance instead of a new factory.
            string factoryName = QualifiedName(GetType());
            // register itself, as it implement IAbstractFactory
            _informations.RegisterDefaultImplementation(typeof(IAbstractFactory), new(factoryName, null, null, null));
            _runtimeInstances[factoryName] = new SingletonFactoryInformation
            {
                Instance = this,
                IsInitialized = true,
            };
            // On domain unload the factory disposes itself, which terminates and disposes every
            // shared instance it holds.
            AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
            // Assemblies already loaded are set up at once; RegisterAssembly skips any assembly
            // seen before, so later calls for the same assembly do nothing.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                // discover the ones at AppDomain startup
                RegisterAssembly(assembly);
        }

        /// <summary>
        /// Ensures the assemblies discovered (ignored at startup) are setup
        /// </summary>
        private void EnsureAssembliesLoaded()
        {
            Assembly[] assemblies;
            // The pending list is copied and cleared under its lock, then set up outside it, so a
            // setup method that causes more assemblies to be queued does not run while holding
            // this lock.
            lock (_loadedAssemblies)
            {
                assemblies = _loadedAssemblies.ToArray();
                _loadedAssemblies.Clear();
            }

            foreach (var assembly in assemblies)
                RegisterAssembly(assembly);
        }

        /// <summary>
        /// Called when domain is unload.
        /// Performs a cleanup
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnDomainUnload(object? sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Gets the qualified name.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static string QualifiedName(Type type)
        {
            return type.FullName!;
        }

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="format">The format.</param>
        [Conditional("DEBUG")]
        private static void WriteLine(FormattableString format)
        {
        }

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="arguments">The arguments.</param>
        [Conditional("DEBUG")]
        private static void WriteLine(string format, object?[] arguments)
        {
        }

        /// <summary>
        /// Registers an implementation for an interface.
        /// </summary>
        /// <param name="uniqueRef">The unique reference.</param>
        /// <param name="implementationType">Type of the implementation.</param>
        /// <param name="isDefaultImplementation"></param>
        public void Register(Ref uniqueRef, Type implementationType, bool isDefaultImplementation, Delegate? creator, Delegate? initializer)
        {
            // Pending assemblies and the implementation's own assembly are set up first, so their
            // setup methods run before this registration and cannot overwrite it afterwards.
            EnsureAssembliesLoaded();
            RegisterAssembly(implementationType.Assembly);
            var informationItem = new FactoryInformation(QualifiedName(implementationType), implementationType, creator, initializer);
            _informations.Register(informationItem);

            var interfaceType = uniqueRef.Type;
            if (interfaceType != null)
            {
                if (isDefaultImplementation)
                    _informations.RegisterDefaultImplementation(interfaceType, informationItem);
                else
                    _informations.RegisterImplementation(interfaceType, informationItem);
            }

            // Dropping any cached shared instance under this name makes the next Get build one
            // from the new registration.
            var name = GetName(uniqueRef);
            if (name is not null)
                _runtimeInstances.Remove(name);
        }

        /// <summary>
        /// Registers all types within an assembly
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public void Register(Assembly assembly)
        {
            EnsureAssembliesLoaded();
            RegisterAssembly(assembly);
        }

        /// <summary>
        /// Creates an instance of a the registered type for requested interface.
        /// </summary>
        /// <param name="uniqueRef"></param>
        /// <param name="useTypeIfNoDefinitionFound"></param>
        /// <returns>An instance of a type implementing requested interface, if there is a registered implementation</returns>
        public object Create(Ref uniqueRef, bool useTypeIfNoDefinitionFound)
        {
            // Startables are gathered across the whole dependency graph and started only once
            // every object is built, injected and initialized.
            var startableList = new List<IStartable>();
            var result = Create(uniqueRef, false, useTypeIfNoDefinitionFound, startableList);
            StartRange(startableList);
            return result!;
        }

        /// <summary>
        /// Creates an instance of a the registered type for requested interface.
        /// </summary>
        /// <param name="uniqueRef"></param>
        /// <param name="isSingleton"></param>
        /// <param name="useTypeIfNoDefinitionFound"></param>
        /// <returns>An instance of a type implementing requested interface, if there is a registered implementation</returns>
        private object Create(Ref uniqueRef, bool isSingleton, bool useTypeIfNoDefinitionFound, IList<IStartable> startableList)
        {
            // The lock is reentrant for the same thread, which lets Dependencies call back into
            // Create for nested members while the outer creation still holds it.
            lock (_createLock)
            {
                EnsureAssembliesLoaded();
                EnsureAssemblyLoaded(uniqueRef);

                var name = GetName(uniqueRef);
                // Shared instances are keyed by name, so a reference with no name and no default
                // implementation cannot be shared.
                if (name is null && isSingleton)
                    throw new NotSupportedException($"Singletons can not be used without name (type='{uniqueRef.Type}')");

                SingletonFactoryInformation? singletonFactoryInformation = null;
                // An existing shared instance is returned even while it is still being built; this
                // is what lets two shared components inject each other without endless recursion.
                if (isSingleton && _runtimeInstances.TryGetValue(name!, out singletonFactoryInformation))
                {
                    if (!singletonFactoryInformation.IsInitialized && !singletonFactoryInformation.IsInitializing)
                        singletonFactoryInformation.IsInitializing = true;
                    return singletonFactoryInformation.Instance!;
                }

                var factoryInformation = name != null ? _informations.Get(name) : null;
                if (factoryInformation is null)
                {
                    // Without a registration the requested type itself is instantiated, but only
                    // when the caller allows it.
                    if (!useTypeIfNoDefinitionFound)
                        throw new MetaAssemblyException($"Implementation type '{uniqueRef.Type.Name}' not registered and not dynamically requested");
                    factoryInformation = new(name!, uniqueRef.Type, null, null);
                }

                var item = CreateInstance(factoryInformation);
                var isInitialized = CheckInitialized(item, factoryInformation);
                // The shared instance is stored before its dependencies are injected so cyclic
                // references find it. It is flagged as initialized only when it needs no
                // initializer; otherwise the flag is set after Initialize below.
                if (isSingleton)
                    _runtimeInstances[name!] = singletonFactoryInformation = new() { Instance = item, IsInitialized = !isInitialized };
                Dependencies(item, startableList);

                // Members are added to the list before their owner, so nested startables start
                // first.
                if (item is IStartable startable)
                    startableList.Add(startable);

                if (isInitialized)
                    Initialize(item, factoryInformation);
                // we do this here, because if we created an instance we don't have to wait for the init
                if (singletonFactoryInformation != null)
                    singletonFactoryInformation.IsInitialized = true;
                return item;
            }
        }

        /// <summary>
        /// Gets the bare name of uniqueRef.
        /// </summary>
        /// <param name="uniqueRef">The unique reference.</param>
        /// <returns></returns>
        private string? GetName(Ref uniqueRef)
        {
            var name = uniqueRef.Name;
            if (name is not null)
                return name;
            return _informations.GetDefaultImplementationName(uniqueRef.Type!);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="informationItem">The information item.</param>
        private object CreateInstance(FactoryInformation informationItem)
        {
            // A creator takes either no argument or this factory as its single argument.
            if (informationItem.Creator != null)
            {
                if (informationItem.Creator.Method.GetParameters().Length == 0)
                    return informationItem.Creator.DynamicInvoke()!;
                return informationItem.Creator.DynamicInvoke(this)!;
            }
            return Activator.CreateInstance(informationItem.ImplementationType!)!;
        }

        /// <summary>
        /// Inject dependencies to instance
        /// </summary>
        /// <param name="instance">The instance.</param>
        public void InjectDependencies(object instance)
        {
            var startableList = new List<IStartable>();
            Dependencies(instance, startableList);
            StartRange(startableList);
        }

        /// <summary>
        /// Performs injection on an instance
        /// </summary>
        /// <param name="item">The object to inject into.</param>
        private void Dependencies(object item, IList<IStartable> startableList)
        {
            foreach (var dependency in EnumerateDependencies(item))
            {
                object? dependencyInstance;
                // Without a custom parameter the member is filled with the shared instance
                // registered for its type; an unregistered type throws rather than being created
                // on the fly.
                if (dependency.Dependency.CustomParameter == null)
                    // no custom resolution
                    dependencyInstance = Create(dependency.MemberAccessor.Type, true, false, startableList);
                else
                {
                    var resolveEventArgs = new ResolveEventArgs(dependency.Dependency.CustomParameter, item, dependency.MemberAccessor.Type);
                    // A Resolve handler must set the dependency explicitly; a handler that leaves
                    // it unset, or no handler at all, makes injection fail.
                    Resolve?.Invoke(this, resolveEventArgs);
                    if (!resolveEventArgs.DependencySet)
                        throw new MetaAssemblyException("No instance for custom dependency");
                    dependencyInstance = resolveEventArgs.Dependency;
                }

                dependency.MemberAccessor[item] = dependencyInstance;
            }
        }

        /// <summary>
        /// Tells whether the instance requires an initialization.
        /// </summary>
        /// <param name="item">The instance.</param>
        /// <param name="factoryInformation">The factory information.</param>
        /// <returns></returns>
        private static bool CheckInitialized(object item, FactoryInformation factoryInformation)
        {
            // An instance needs initialization when its registration has an initializer or when it
            // implements IInitializable.
            if (factoryInformation.Initializer != null)
                return true;
            return item is IInitializable;
        }

        /// <summary>
        /// Runs the initializer and the <see cref="IInitializable"/> initialization on an instance.
        /// </summary>
        /// <param name="item">The instance.</param>
        /// <param name="factoryInformation">The factory information.</param>
        private void Initialize(object item, FactoryInformation factoryInformation)
        {
            if (factoryInformation.Initializer != null)
            {
                try
                {
                    // The registered initializer runs before IInitializable.Initialize, and both
                    // run after injection, so either can use injected members.
                    factoryInformation.Initializer.DynamicInvoke(this, item);
                }
                catch (TargetInvocationException e)
                {
                    // The failure is logged with the implementation type, then rethrown unchanged.
                    Console.WriteLine($"Error while invoking {factoryInformation.ImplementationType}.{factoryInformation.Initializer}: {e}");
                    throw;
                }
            }

            if (item is IInitializable initializable)
                initializable.Initialize();
        }

        /// <summary>
        /// Starts all given startables.
        /// </summary>
        /// <param name="startableList">The startables.</param>
        private void StartRange(IList<IStartable> startableList)
        {
            foreach (var startable in startableList)
                startable.Start();
        }

        /// <summary>
        /// Enumerates the static setups.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns></returns>
        public static IEnumerable<Type> EnumerateSetupTypes(Assembly assembly)
        {
            // list all types configured to create types (like CommandFactory)
            foreach (FactoryAttribute attribute in assembly.GetCustomAttributes(typeof(FactoryAttribute), false))
                yield return attribute.FactoryClass;
        }

        /// <summary>
        /// Gets the static setup methods.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static IEnumerable<MethodInfo> GetStaticSetupMethods(Type type)
        {
            // Setup methods are public static methods taking exactly one IAbstractFactory; the
            // factory passes itself to each.
            return type.GetMethods(BindingFlags.Static | BindingFlags.Public)
                // keep only the ones with IAbstractFactory as single parameter
                .Select(m => new { MethodInfo = m, Parameters = m.GetParameters() })
                .Where(m => m.MethodInfo.IsStatic && m.Parameters.Length == 1 && m.Parameters[0].ParameterType== typeof(IAbstractFactory))
                .Select(m => m.MethodInfo);
        }

        /// <summary>
        /// Gets the static factory methods.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static IEnumerable<MethodInfo> GetStaticFactoryMethods(Type type)
        {
            // Factory methods are public static methods with no parameters and a non-void return;
            // each becomes the default implementation for its return type.
            return type.GetMethods(BindingFlags.Static | BindingFlags.Public)
                // select all methods that return something and don't have any in args.
                .Select(m => new { MethodInfo = m, Parameters = m.GetParameters() })
                .Where(m => m.MethodInfo.IsStatic && m.Parameters.Length == 0 && m.MethodInfo.ReturnType != typeof(void))
                .Select(m => m.MethodInfo);
        }

        /// <summary>
        /// Registers the assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        private void RegisterAssembly(Assembly assembly)
        {
            var assemblyName = assembly.FullName;
            // RegisterAssembly on the informations returns false for an assembly already known,
            // which ends the recursion when a setup method registers types from its own assembly.
            if (!_informations.RegisterAssembly(assemblyName!))
                return;
            _recursion++;
            try
            {
                foreach (var setupType in EnumerateSetupTypes(assembly))
                {
                    foreach (var method in GetStaticSetupMethods(setupType))
                    {
                        try
                        {
                            // Any failure in a setup method is wrapped with the assembly and
                            // method name before it propagates.
                            method.Invoke(null, [this]);
                        }
                        catch (Exception e)
                        {
                            throw new TargetInvocationException($"Error while setting up {assemblyName}, method {method.DeclaringType}.{method.Name}", e);
                        }
                    }

                    // list all static methods without parameters returning something
                    foreach (var method in GetStaticFactoryMethods(setupType))
                    {
                        // Factory methods are registered under "DeclaringType.MethodName", so two
                        // methods with the same name in different classes do not collide.
                        var del = Delegate.CreateDelegate(typeof(ObjectFactoryInvoker), method);
                        var qualifiedName = method.DeclaringType!.FullName + "." + method.Name;
                        FactoryInformation info = new(qualifiedName, null, del, null);
                        _informations.Register(info);
                        _informations.RegisterDefaultImplementation(method.ReturnType, info);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // ignore when not exists
                Console.WriteLine("Error while loading " + assembly.FullName);
            }
            _recursion--;
        }

        /// <summary>
        /// Enumerates dependency definitions for a type.
        /// Each is composed of a target object to be injected, and the definition of this injection
        /// </summary>
        /// <param name="type">The type to be injected into.</param>
        /// <returns></returns>
        private IEnumerable<DependencyMapping> GetDependencyMembers(Type type)
        {
            // The member list for a type is built once and reused for every later instance of that
            // type.
            lock (_dependencyMemberCache)
            {
                if (_dependencyMemberCache.TryGetValue(type, out var members))
                    return members;
                members = [.. RawDependencyMembers(type)];
                _dependencyMemberCache[type] = members;
                return members;
            }
        }

        /// <summary>
        /// Enumerates dependency definitions for a type.
        /// Each is composed of a target object to be injected, and the definition of this injection
        /// </summary>
        /// <param name="type">The type to be injected into.</param>
        /// <returns></returns>
        private static IEnumerable<DependencyMapping> RawDependencyMembers(Type type)
        {
            // Each base type is scanned on its own because private members of a base type are not
            // returned when the members of a derived type are listed.
            foreach (var currentType in TypeAndBaseTypes(type))
            {
                var memberInfos = currentType.GetMembers(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (var member in memberInfos)
                    // first filter members which are attributed (InjectDependency is not inherited)
                    if (member.GetCustomAttributes(typeof(InjectDependencyAttribute), false).SingleOrDefault() is InjectDependencyAttribute attribute)
                    {
                        yield return new() { MemberAccessor = new MemberAccessor(member, true), Dependency = attribute };
                    }
            }
        }

        /// <summary>
        /// Ensures assembly is loaded.
        /// </summary>
        /// <param name="uniqueRef">The unique reference.</param>
        private void EnsureAssemblyLoaded(Ref uniqueRef)
        {
            if (uniqueRef.Type != null)
                RegisterAssembly(uniqueRef.Type.Assembly);
        }

        /// <summary>
        /// Executes a function initialized by the factory
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="func">The function.</param>
        /// <returns></returns>
        public TObject Execute<TObject>(Func<IAbstractFactory, TObject> func)
        {
            EnsureAssembliesLoaded();
            return func(this);
        }

        /// <summary>
        /// Gets a registered implementation instance
        /// </summary>
        /// <param name="uniqueRef"></param>
        /// <returns></returns>
        public object Get(Ref uniqueRef)
        {
            var startableList = new List<IStartable>();
            var instance = Create(uniqueRef, true, false, startableList);
            StartRange(startableList);
            return instance;
        }

        /// <summary>
        /// Gets the registration of the default implementation for a type, or null when there is none.
        /// </summary>
        /// <param name="type">The interface or type.</param>
        /// <returns></returns>
        public FactoryInformation? GetDefaultRegistration(Type type)
        {
            lock (_createLock)
            {
                EnsureAssembliesLoaded();
                RegisterAssembly(type.Assembly);
                var name = _informations.GetDefaultImplementationName(type);
                return name is null ? null : _informations.Get(name);
            }
        }

        /// <summary>
        /// Enumerates all implementations related to this interface
        /// </summary>
        public IEnumerable<Ref> GetImplementations(Type interfaceType)
        {
            EnsureAssembliesLoaded();
            return _informations.GetImplementationsNames(interfaceType).Select(Ref.By);
        }

        /// <summary>
        /// Returns a test implementation, for an interface
        /// </summary>
        /// <typeparam name="TImplementation"></typeparam>
        /// <returns></returns>
        public TImplementation GetTestImplementation<TImplementation>()
        {
            // ensure appropriate assemblies are loaded
            RegisterAssembly(typeof(TImplementation).Assembly);

            // Candidates are tried in order: the type itself, then its interfaces, then its base
            // types; the first one with a registered default implementation wins.
            foreach (var type in GetQualifiedImplementationTypes(typeof(TImplementation)))
            {
                var name = _informations.GetDefaultImplementationName(type);
                var information = _informations.Get(name!);
                if (information == null)
                    continue;
                return (TImplementation)Get(Ref.By(name))!;
            }
            // No candidate had a registered default implementation.
            throw new Exception();
        }

        /// <summary>
        /// Gets the qualified implementation types.
        /// </summary>
        /// <param name="type">The fallbakc type.</param>
        /// <returns></returns>
        private static IEnumerable<Type> GetQualifiedImplementationTypes(Type type)
        {
            // The type appears twice, once alone and once as the start of TypeAndBaseTypes; the
            // duplicate only repeats a lookup.
            return new[] { type }.Concat(type.GetInterfaces()).Concat(TypeAndBaseTypes(type));
        }

        /// <summary>
        /// Enumerates the type itself, then its base types.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static IEnumerable<Type> TypeAndBaseTypes(Type type)
        {
            Type? currentType = type;
            while (currentType != null)
            {
                yield return currentType;
                currentType = currentType.BaseType;
            }
        }

        /// <summary>
        /// Enumerates matching dependencies (satisfying dependency and exposing something to fill it)
        /// </summary>
        /// <param name="instance">The instance.</param>
        private IEnumerable<DependencyMapping> EnumerateDependencies(object instance)
        {
            return GetDependencyMembers(instance.GetType());
        }

        /// <summary>
        /// Terminates then disposes the singleton instances
        /// </summary>
        public void Dispose()
        {
            if (_disposedValue)
                return;
            // The flag is set before disposing because this factory is itself among the shared
            // instances and is reached again by the disposal loop below; the early return stops
            // that second pass.
            _disposedValue = true;
            var instances = _runtimeInstances.Values.Select(i => i.Instance).ToArray();
            // Every shared instance is terminated before any is disposed, so Terminate can still
            // use other shared instances.
            foreach (var terminable in instances.OfType<ITerminable>())
                terminable.Terminate();
            foreach (var disposable in instances.OfType<IDisposable>())
                disposable.Dispose();
        }

        /// <summary>
        /// State of one shared instance: IsInitialized stays false until its initializer and
        /// Initialize have run.
        /// </summary>
        private class SingletonFactoryInformation
        {
            public object? Instance { get; set; }
            public bool IsInitializing { get; set; }
            public bool IsInitialized { get; set; }
        }

        private class DependencyMapping
        {
            public InjectDependencyAttribute Dependency { get; set; } = null!;
            public MemberAccessor MemberAccessor { get; set; } = null!;
        }

        /// <summary>
        /// Signature used to bind parameterless static factory methods as creators.
        /// </summary>
        private delegate object ObjectFactoryInvoker();
    }
}
