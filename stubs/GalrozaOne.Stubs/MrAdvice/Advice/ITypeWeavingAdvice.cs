// Stand-in for the aspect weaver's API (MrAdvice): advice that changes a type when it is woven.
using GalrozaOne.MrAdvice.Advice.Builder;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Advice run when a type is woven; it adds calls to the type's methods through <see cref="WeavingContext.TypeWeaver"/>.
/// </summary>
public interface ITypeWeavingAdvice : IAdvice
{
    /// <summary>
    /// Runs the advice on the woven type.
    /// </summary>
    void Advise(WeavingContext context);
}
