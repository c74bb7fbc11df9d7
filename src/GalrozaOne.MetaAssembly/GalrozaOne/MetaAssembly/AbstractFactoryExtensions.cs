using System;
using System.Collections.Generic;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// Extensions for <see cref="IAbstractFactory" />
    /// </summary>
    public static class AbstractFactoryExtensions
    {
        /// <summary>
        /// Registers the default implementation for a given reference.
        /// The name has to be unique.
        /// If an interface implementation uses DI, no parameter-ized constructor can be used, so initializer has to be used.
        /// </summary>
        /// <typeparam name="TImplementation">The type of the implementation.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="uniqueRef">The reference for the interface.</param>
        /// <param name="initializer">The optional initializer (this is called after DI is complete).</param>
        public static void RegisterDefaultImplementation<TImplementation>(this IAbstractFactory abstractFactory, Ref uniqueRef, Action<IAbstractFactory, TImplementation> initializer)
        {
            // The third argument marks this implementation as the default for the reference, and
            // the null creator leaves construction to the factory.
            abstractFactory.Register(uniqueRef, typeof (TImplementation), true, null, initializer);
        }

        /// <summary>
        /// Registers the default implementation for a given interface type (see <see cref="Ref"/>).
        /// </summary>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <param name="defaultImplementationType">Type of default implementation.</param>
        public static void RegisterDefaultImplementation(this IAbstractFactory abstractFactory, Type interfaceType, Type defaultImplementationType)
        {
            // No initializer is given here, so nothing runs after dependency injection for this
            // registration.
            abstractFactory.Register(interfaceType, defaultImplementationType, true, null, null);
        }

        /// <summary>
        /// Registers the default implementation.
        /// </summary>
        /// <typeparam name="TInterface">The type of the interface.</typeparam>
        /// <typeparam name="TImplementation">The type of the implementation.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="initializer">The optional initializer.</param>
        public static void RegisterDefaultImplementation<TInterface, TImplementation>(this IAbstractFactory abstractFactory, Action<IAbstractFactory, TImplementation> initializer) where TImplementation : TInterface
        {
            // The interface type becomes the reference, so the implementation is registered under
            // the interface and not under its own type.
            abstractFactory.RegisterDefaultImplementation(Ref.To<TInterface>(), initializer);
        }

        /// <summary>
        /// Registers the default implementation.
        /// </summary>
        /// <typeparam name="TInterface">The type of the interface.</typeparam>
        /// <typeparam name="TImplementation">The type of the implementation.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        public static void RegisterDefaultImplementation<TInterface, TImplementation>(this IAbstractFactory abstractFactory) where TImplementation : TInterface
        {
            // This is the same as the initializer overload with a null initializer, so no extra
            // setup runs after injection.
            abstractFactory.RegisterDefaultImplementation<TImplementation>(Ref.To<TInterface>(), null);
        }

        ///<summary>
        /// Registers an interface to an instance factory: instance is unique, returned by delegate
        ///</summary>
        ///<param name="abstractFactory">the prefered abstract factory</param>
        ///<param name="instance">The instance facet.</param>
        public static void Register<TInstance>(this IAbstractFactory abstractFactory, TInstance instance)
        {
            // The closure captures this one instance, so every creation through this registration
            // returns the same object.
            Func<TInstance> creator = () => instance;
            // The instance is registered under its own static type TInstance, not under its
            // runtime type, and it becomes the default.
            abstractFactory.Register(Ref.To<TInstance>(), typeof(TInstance), true, creator, null);
        }

        /// <summary>
        /// Registers a non default implementation.
        /// The specified TImplementation type does not become default implementation.
        /// </summary>
        /// <typeparam name="TInterface">The type of the interface.</typeparam>
        /// <typeparam name="TImplementation">The type of the implementation.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        public static void RegisterImplementation<TInterface, TImplementation>(this IAbstractFactory abstractFactory) where TImplementation : TInterface
        {
            // Passing false keeps any existing default for TInterface and only adds this type to
            // the implementation list.
            abstractFactory.Register(Ref.To<TInterface>(), typeof(TImplementation), false, null, null);
        }

        /// <summary>
        /// Creates the default implementation.
        /// </summary>
        /// <typeparam name="TInterface">The interface type.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <returns></returns>
        public static TInterface CreateDefaultImplementation<TInterface>(this IAbstractFactory abstractFactory)
        {
            // Passing false here, where every Create overload below passes true, selects a
            // different creation path in the factory.
            var result = (TInterface)abstractFactory.Create(Ref.To<TInterface>(), false);
            return result;
        }

        /// <summary>
        /// Gets the implementation.
        /// It might return a new one or an already cached one otherwise
        /// </summary>
        /// <typeparam name="TInterface">The type of the interface.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <returns>The default implementation</returns>
        public static TInterface GetDefaultImplementation<TInterface>(this IAbstractFactory abstractFactory)
        {
            // Get may hand back an instance the factory already holds, while
            // CreateDefaultImplementation asks for creation.
            var result = (TInterface)abstractFactory.Get(Ref.To<TInterface>());
            return result;
        }

        /// <summary>
        /// Gets the dependency injected.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public static TInstance GetDependencyInjected<TInstance>(this IAbstractFactory abstractFactory, TInstance instance)
        {
            // The same reference is returned so a caller can inject and assign in one expression.
            abstractFactory.InjectDependencies(instance);
            return instance;
        }

        /// <summary>
        /// Creates and initializes the specified instance.
        /// It is cached or not, depending on <see cref="Create<TInterface>"/>
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <returns></returns>
        public static TInstance Create<TInstance>(this IAbstractFactory abstractFactory)
            where TInstance : IInstance0
        {
            // Initialize runs after Create has returned, so any dependency injection the factory
            // does is already done when Initialize is called.
            var instance = (TInstance)abstractFactory.Create(Ref.To<TInstance>(), true);
            instance.Initialize();
            return instance;
        }

        /// <summary>
        /// Creates an initializes the specified instance.
        /// It is cached or not, depending on <see cref="Create<TInterface>"/>
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the arg1.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="arg1">The arg1.</param>
        /// <returns></returns>
        public static TInstance Create<TInstance, TArg1>(this IAbstractFactory abstractFactory, TArg1 arg1)
            where TInstance : IInstance1<TArg1>
        {
            // Initialize is called on the returned object even if the factory handed back one it
            // already holds, so it can run more than once on that object.
            var instance = (TInstance)abstractFactory.Create(Ref.To<TInstance>(), true);
            instance.Initialize(arg1);
            return instance;
        }

        /// <summary>
        /// Creates an initializes the specified instance.
        /// It is cached or not, depending on <see cref="Create<TInterface>"/>
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the arg1.</typeparam>
        /// <typeparam name="TArg2">The type of the arg2.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="arg1">The arg1.</param>
        /// <param name="arg2">The arg2.</param>
        /// <returns></returns>
        public static TInstance Create<TInstance, TArg1, TArg2>(this IAbstractFactory abstractFactory, TArg1 arg1, TArg2 arg2)
            where TInstance : IInstance2<TArg1, TArg2>
        {
            // Arguments are passed in declaration order to Initialize, after creation.
            var instance = (TInstance)abstractFactory.Create(Ref.To<TInstance>(), true);
            instance.Initialize(arg1, arg2);
            return instance;
        }

        /// <summary>
        /// Creates an initializes the specified instance.
        /// It is cached or not, depending on <see cref="Create<TInterface>"/>
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the arg1.</typeparam>
        /// <typeparam name="TArg2">The type of the arg2.</typeparam>
        /// <typeparam name="TArg3">The type of the arg3.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="arg1">The arg1.</param>
        /// <param name="arg2">The arg2.</param>
        /// <param name="arg3">The arg3.</param>
        /// <returns></returns>
        public static TInstance Create<TInstance, TArg1, TArg2, TArg3>(this IAbstractFactory abstractFactory, TArg1 arg1, TArg2 arg2, TArg3 arg3)
            where TInstance : IInstance3<TArg1, TArg2, TArg3>
        {
            // Arguments are passed in declaration order to Initialize, after creation.
            var instance = (TInstance)abstractFactory.Create(Ref.To<TInstance>(), true);
            instance.Initialize(arg1, arg2, arg3);
            return instance;
        }

        /// <summary>
        /// Creates an initializes the specified instance.
        /// It is cached or not, depending on <see cref="Create<TInterface>"/>
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the arg1.</typeparam>
        /// <typeparam name="TArg2">The type of the arg2.</typeparam>
        /// <typeparam name="TArg3">The type of the arg3.</typeparam>
        /// <typeparam name="TArg4">The type of the arg4.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="arg1">The arg1.</param>
        /// <param name="arg2">The arg2.</param>
        /// <param name="arg3">The arg3.</param>
        /// <param name="arg4">The arg4.</param>
        /// <returns></returns>
        public static TInstance Create<TInstance, TArg1, TArg2, TArg3, TArg4>(this IAbstractFactory abstractFactory, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4)
            where TInstance : IInstance4<TArg1, TArg2, TArg3, TArg4>
        {
            // Arguments are passed in declaration order to Initialize, after creation.
            var instance = (TInstance)abstractFactory.Create(Ref.To<TInstance>(), true);
            instance.Initialize(arg1, arg2, arg3, arg4);
            return instance;
        }

        /// <summary>
        /// Creates an initializes the specified instance.
        /// It is cached or not, depending on <see cref="Create<TInterface>"/>
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the arg1.</typeparam>
        /// <typeparam name="TArg2">The type of the arg2.</typeparam>
        /// <typeparam name="TArg3">The type of the arg3.</typeparam>
        /// <typeparam name="TArg4">The type of the arg4.</typeparam>
        /// <typeparam name="TArg5">The type of the arg5.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <param name="arg1">The arg1.</param>
        /// <param name="arg2">The arg2.</param>
        /// <param name="arg3">The arg3.</param>
        /// <param name="arg4">The arg4.</param>
        /// <param name="arg5">The arg5.</param>
        /// <returns></returns>
        public static TInstance Create<TInstance, TArg1, TArg2, TArg3, TArg4, TArg5>(this IAbstractFactory abstractFactory, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5)
            where TInstance : IInstance5<TArg1, TArg2, TArg3, TArg4, TArg5>
        {
            // Five arguments is the most these helpers support, one overload for each IInstance
            // arity.
            var instance = (TInstance)abstractFactory.Create(Ref.To<TInstance>(), true);
            instance.Initialize(arg1, arg2, arg3, arg4, arg5);
            return instance;
        }

        /// <summary>
        /// Gets all implementations of an interface.
        /// All implementations are registered, if an interface is not required, no class implementing it will be instanciated.
        /// </summary>
        /// <typeparam name="TInterface">The type of the interface.</typeparam>
        /// <param name="abstractFactory">The abstract factory.</param>
        /// <returns></returns>
        public static IEnumerable<Ref> GetImplementations<TInterface>(this IAbstractFactory abstractFactory)
        {
            // This yields references, not instances, so nothing is instantiated by enumerating the
            // result.
            return abstractFactory.GetImplementations(typeof(TInterface));
        }
    }
}
