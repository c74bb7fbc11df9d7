// Stand-in for the aspect weaver's API (MrAdvice): advice run around a method call.
namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Advice run around a method or constructor call; it calls <see cref="MethodAdviceContext.Proceed"/> to run the method.
/// </summary>
public interface IMethodAdvice : IAdvice
{
    /// <summary>
    /// Runs the advice.
    /// </summary>
    void Advise(MethodAdviceContext context);
}
