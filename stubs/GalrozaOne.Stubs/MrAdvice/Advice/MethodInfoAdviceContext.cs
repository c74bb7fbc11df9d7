// Stand-in for the aspect weaver's API (MrAdvice): the method an IMethodInfoAdvice checks.
using System.Reflection;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// The method given to an <see cref="IMethodInfoAdvice"/>.
/// </summary>
public class MethodInfoAdviceContext
{
    /// <summary>
    /// Gets the advised method or constructor.
    /// </summary>
    public MethodBase TargetMethod { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MethodInfoAdviceContext"/> class.
    /// </summary>
    public MethodInfoAdviceContext(MethodBase targetMethod)
    {
        TargetMethod = targetMethod;
    }
}
