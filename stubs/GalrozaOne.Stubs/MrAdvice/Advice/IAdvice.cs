// Stand-in for the aspect weaver's API (MrAdvice): the common interface of every advice.
namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Marks an advice: a class that runs code around a method, property or type.
/// </summary>
public interface IAdvice
{
}
