using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.Agent;

/// <summary>
/// Logs each call of the advised API method (debug level), then runs it.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class LogAttribute : Attribute, IMethodAdvice
{
    public void Advise(MethodAdviceContext context)
    {
        Log9.WriteDebug($"API call {context.TargetMethod.DeclaringType?.Name}.{context.TargetMethod.Name}");
        context.Proceed();
    }
}
