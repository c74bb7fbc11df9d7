// Stand-in for the aspect weaver's API (MrAdvice): finds the advices that apply to a method.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Lists the method advices given as attributes on an assembly, a type and a method, outermost first.
/// Advices given on the type or the assembly apply to the members their <see cref="IncludePointcutAttribute"/> selects.
/// Each advice instance is kept per method, so an advice holding state (a cache) keeps it between calls.
/// </summary>
internal static class AdviceCollector
{
    private static readonly ConcurrentDictionary<MethodBase, IReadOnlyList<IMethodAdvice>> Cache = new();
    private static readonly ConcurrentDictionary<MethodBase, bool> MethodInfoAdvised = new();

    public static IReadOnlyList<IMethodAdvice> GetMethodAdvices(MethodBase method)
    {
        var advices = Cache.GetOrAdd(method, Collect);
        AdviseMethodInfo(method, advices);
        return advices;
    }

    /// <summary>
    /// Lists new advice instances for the method (one set per caller, e.g. per proxy).
    /// </summary>
    public static IReadOnlyList<IMethodAdvice> Collect(MethodBase method)
    {
        var result = new List<IMethodAdvice>();
        var type = method.DeclaringType;
        if (type != null)
        {
            result.AddRange(type.Assembly.GetCustomAttributes().OfType<IMethodAdvice>().Where(a => IsSelected(a, method)));
            result.AddRange(type.GetCustomAttributes(true).OfType<IMethodAdvice>().Where(a => IsSelected(a, method)));
        }
        result.AddRange(method.GetCustomAttributes(true).OfType<IMethodAdvice>());
        return result;
    }

    /// <summary>
    /// Runs the <see cref="IMethodInfoAdvice"/>s once per method, before its first call.
    /// </summary>
    private static void AdviseMethodInfo(MethodBase method, IReadOnlyList<IMethodAdvice> advices)
    {
        if (!MethodInfoAdvised.TryAdd(method, true))
            return;
        foreach (var methodInfoAdvice in advices.OfType<IMethodInfoAdvice>())
            methodInfoAdvice.Advise(new MethodInfoAdviceContext(method));
    }

    private static bool IsSelected(IAdvice advice, MethodBase method)
    {
        var pointcuts = advice.GetType().GetCustomAttributes<IncludePointcutAttribute>(true).ToArray();
        if (pointcuts.Length == 0)
            return true;
        var visibility = GetVisibility(method);
        return pointcuts.Any(p => (p.Scope & visibility) != 0);
    }

    private static VisibilityScope GetVisibility(MethodBase method)
    {
        if (method.IsPublic) return VisibilityScope.Public;
        if (method.IsFamily) return VisibilityScope.Family;
        if (method.IsFamilyOrAssembly) return VisibilityScope.ProtectedInternal;
        if (method.IsFamilyAndAssembly) return VisibilityScope.FamilyAndAssembly;
        if (method.IsAssembly) return VisibilityScope.Assembly;
        return VisibilityScope.Private;
    }
}
