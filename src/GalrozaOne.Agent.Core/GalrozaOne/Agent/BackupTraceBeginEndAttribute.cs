using System.Diagnostics;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.Agent;

/// <summary>
/// Traces the begin and the end of the advised method (debug level), with its duration; an exception is traced and
/// passed on.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class BackupTraceBeginEndAttribute : Attribute, IMethodAdvice
{
    public void Advise(MethodAdviceContext context)
    {
        var name = $"{context.TargetMethod.DeclaringType?.Name}.{context.TargetMethod.Name}";
        var stopwatch = Stopwatch.StartNew();
        Log9.WriteDebug($"Begin {name}");
        try
        {
            context.Proceed();
            Log9.WriteDebug($"End {name} ({stopwatch.ElapsedMilliseconds} ms)");
        }
        catch (Exception e)
        {
            Log9.WriteDebug($"End {name} with {e.GetType().Name} ({stopwatch.ElapsedMilliseconds} ms)");
            throw;
        }
    }
}
