// Stand-in for the aspect weaver's API (MrAdvice): the advised method call, its arguments and result.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// The advised method call. Each advice gets its own context; <see cref="Proceed"/> runs the next advice, and
/// after the last one the method itself. Arguments and return value are shared by the whole chain.
/// </summary>
public class MethodAdviceContext : AdviceContext
{
    private readonly AdviceChain _chain;
    private readonly int _step;

    internal MethodAdviceContext(AdviceChain chain, int step)
        : base(chain.Target, chain.TargetType)
    {
        _chain = chain;
        _step = step;
    }

    /// <summary>
    /// Gets the advised method or constructor.
    /// </summary>
    public MethodBase TargetMethod => _chain.TargetMethod;

    /// <summary>
    /// Gets the call arguments; an advice may change them before it proceeds.
    /// </summary>
    public IList<object> Arguments => _chain.Arguments;

    /// <summary>
    /// Gets whether the advised method returns a value.
    /// </summary>
    public bool HasReturnValue => TargetMethod is MethodInfo methodInfo && methodInfo.ReturnType != typeof(void);

    /// <summary>
    /// Gets or sets the value the call returns.
    /// </summary>
    public object ReturnValue
    {
        get => _chain.ReturnValue;
        set => _chain.ReturnValue = value;
    }

    /// <summary>
    /// Runs the next advice, or the advised method when this is the last advice.
    /// </summary>
    public void Proceed()
    {
        _chain.Run(_step + 1);
        // a constructor creates its target while proceeding
        Target = _chain.Target;
    }
}
