// Stand-in for the aspect weaver's API (MrAdvice): advice run around a property access.
namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Advice run around a property getter or setter.
/// </summary>
public interface IPropertyAdvice : IAdvice
{
    /// <summary>
    /// Runs the advice.
    /// </summary>
    void Advise(PropertyAdviceContext context);
}
