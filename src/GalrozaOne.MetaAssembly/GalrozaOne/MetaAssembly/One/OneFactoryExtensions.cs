using System;
using System.Linq;
using System.Linq.Expressions;
using GalrozaOne.MetaAssembly.Exceptions;
using GalrozaOne.MrAdvice;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Typed access to <see cref="IOneFactory"/>.
/// </summary>
public static class OneFactoryExtensions
{
    /// <summary>
    /// Gets the shared instance of <typeparamref name="TInstance"/>.
    /// </summary>
    /// <exception cref="MetaAssemblyException">No implementation is known.</exception>
    public static TInstance Get<TInstance>(this IOneFactory factory)
        => (TInstance)(factory.Get(typeof(TInstance)) ?? throw new MetaAssemblyException($"No implementation of '{typeof(TInstance).FullName}' was found"));

    /// <summary>
    /// Creates a new instance of <typeparamref name="TInstance"/>; the arguments go to the constructor parameters of
    /// their type, the other parameters get shared instances.
    /// </summary>
    public static TInstance Create<TInstance>(this IOneFactory factory, params object[] arguments)
    {
        if (factory is OneFactory oneFactory)
            return (TInstance)oneFactory.Create(typeof(TInstance), null, arguments);
        if (arguments.Length > 0)
            throw new NotSupportedException($"{factory.GetType().Name} takes no constructor arguments");
        return (TInstance)factory.Create(typeof(TInstance));
    }

    /// <summary>
    /// Creates a new instance with the given constructor call; when that constructor is advised (see
    /// <see cref="OneFactoryInstance"/>), the parameters passed as null get shared instances.
    /// </summary>
    public static TInstance Create<TInstance>(this IOneFactory factory, Expression<Func<TInstance>> constructor)
        => (TInstance)factory.Create(typeof(TInstance), ToConstructor(constructor));

    /// <summary>
    /// Makes the constructor delegate. A call to an advised constructor goes through its advices (there is no weaver
    /// to put them in the constructor itself).
    /// </summary>
    private static Delegate ToConstructor<TInstance>(Expression<Func<TInstance>> constructor)
    {
        if (constructor.Body is NewExpression { Constructor: { } constructorInfo } newExpression
            && constructorInfo.GetCustomAttributes(true).OfType<IMethodAdvice>().Any())
        {
            var arguments = Expression.Lambda<Func<object[]>>(
                Expression.NewArrayInit(typeof(object), newExpression.Arguments.Select(a => Expression.Convert(a, typeof(object))))).Compile();
            return new Func<TInstance>(() => (TInstance)Invocation.ProceedAdvice2(null, arguments(), constructorInfo.MethodHandle, constructorInfo.MethodHandle,
                constructorInfo.MethodHandle, constructorInfo.DeclaringType!.TypeHandle, false, null));
        }
        return constructor.Compile();
    }
}
