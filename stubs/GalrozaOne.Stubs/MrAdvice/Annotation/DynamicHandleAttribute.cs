// Stand-in for the aspect weaver's API (MrAdvice): marks an interface served by an advice proxy.
using System;

namespace GalrozaOne.MrAdvice.Annotation;

/// <summary>
/// Marks an interface that is implemented at run time by an advice (see <c>AdviceExtensions.Handle</c>).
/// </summary>
[AttributeUsage(AttributeTargets.Interface)]
public class DynamicHandleAttribute : Attribute
{
}
