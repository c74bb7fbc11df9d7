#pragma warning disable CS1591
namespace GalrozaOne.MetaAssembly.One;

/// <summary>
/// Instance factory for generator
/// </summary>
/// <typeparam name="TInstance">The type of the instance.</typeparam>
/// <returns></returns>
public delegate TInstance OneInstanceFactory<out TInstance>();

/// <summary>
/// Instance factory with delegate argument
/// </summary>
/// <typeparam name="TInstance">The type of the instance.</typeparam>
/// <typeparam name="TArg1"></typeparam>
/// <param name="arg1"></param>
/// <returns>the instance</returns>
public delegate TInstance OneInstanceFactory<out TInstance, in TArg1>(TArg1 arg1);

/// <summary>
/// Instance factory with delegate arguments
/// </summary>
/// <typeparam name="TInstance">The type of the instance.</typeparam>
/// <typeparam name="TArg1"></typeparam>
/// <typeparam name="TArg2"></typeparam>
/// <param name="arg1"></param>
/// <param name="arg2"></param>
/// <returns>the instance</returns>
public delegate TInstance OneInstanceFactory<out TInstance, in TArg1, in TArg2>(TArg1 arg1, TArg2 arg2);
#pragma warning restore CS1591
