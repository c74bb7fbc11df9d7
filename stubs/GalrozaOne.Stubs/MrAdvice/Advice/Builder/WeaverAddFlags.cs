// Stand-in for the aspect weaver's API (MrAdvice): when an added call runs.
using System;

namespace GalrozaOne.MrAdvice.Advice.Builder;

/// <summary>
/// When a call added by <see cref="TypeWeaver"/> runs.
/// </summary>
[Flags]
public enum WeaverAddFlags
{
    /// <summary>Always.</summary>
    Default = 0,
    /// <summary>Only when the method returned without exception.</summary>
    OnSuccess = 1,
}
