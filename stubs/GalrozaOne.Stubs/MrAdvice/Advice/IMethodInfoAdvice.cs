// Stand-in for the aspect weaver's API (MrAdvice): advice run once on a method's description.
namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Advice run once per advised method, before its first call.
/// </summary>
public interface IMethodInfoAdvice : IAdvice
{
    /// <summary>
    /// Runs the advice on the method description.
    /// </summary>
    void Advise(MethodInfoAdviceContext context);
}
