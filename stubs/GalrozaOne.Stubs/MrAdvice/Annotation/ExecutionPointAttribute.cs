// Stand-in for the aspect weaver's API (MrAdvice): marks a method whose body is reached through its advices.
using System;

namespace GalrozaOne.MrAdvice.Annotation;

/// <summary>
/// Marks a method that holds the body an advised call proceeds to.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
public class ExecutionPointAttribute : Attribute
{
}
