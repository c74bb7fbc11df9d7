// Stand-in for the aspect weaver's API (MrAdvice): marks an advice whose methods have no body of their own.
using System;

namespace GalrozaOne.MrAdvice.Annotation;

/// <summary>
/// Marks an advice that replaces the advised method's body (the method has none of its own).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AbstractTargetAttribute : Attribute
{
}
