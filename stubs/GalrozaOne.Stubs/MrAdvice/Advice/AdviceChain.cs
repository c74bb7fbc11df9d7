// Stand-in for the aspect weaver's API (MrAdvice): runs the advices of one call in order, then the method.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// One advised call: the advices in order (outermost first) and the final invocation.
/// </summary>
internal sealed class AdviceChain
{
    private readonly IReadOnlyList<IMethodAdvice> _advices;
    private readonly Func<object, object[], object> _invoke;
    private readonly object[] _arguments;

    public object Target { get; private set; }
    public Type TargetType { get; }
    public MethodBase TargetMethod { get; }
    public IList<object> Arguments => _arguments;
    public object ReturnValue { get; set; }

    /// <param name="target">The instance (null for static methods and constructors).</param>
    /// <param name="targetMethod">The advised method.</param>
    /// <param name="arguments">The arguments, shared with the final invocation.</param>
    /// <param name="advices">The advices, outermost first.</param>
    /// <param name="invoke">The final invocation (target, arguments) → return value; for a constructor, the new instance. Null when there is nothing to run.</param>
    public AdviceChain(object target, MethodBase targetMethod, object[] arguments, IReadOnlyList<IMethodAdvice> advices, Func<object, object[], object> invoke)
    {
        Target = target;
        TargetMethod = targetMethod;
        TargetType = targetMethod.DeclaringType;
        _arguments = arguments ?? Array.Empty<object>();
        _advices = advices;
        _invoke = invoke;
    }

    /// <summary>
    /// Runs the whole chain and gives the return value (for a constructor: the new instance).
    /// </summary>
    public object Invoke()
    {
        Run(0);
        if (TargetMethod is ConstructorInfo)
            return Target;
        return ReturnValue;
    }

    /// <summary>
    /// Runs the advice at the given step, or the final invocation past the last advice.
    /// </summary>
    public void Run(int step)
    {
        if (step < _advices.Count)
        {
            _advices[step].Advise(new MethodAdviceContext(this, step));
            return;
        }
        if (_invoke == null)
            return;
        try
        {
            var result = _invoke(Target, _arguments);
            if (TargetMethod is ConstructorInfo)
                Target = result;
            else
                ReturnValue = result;
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            // the method's own exception reaches the advices and the caller unwrapped
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}
