using System;

namespace GalrozaOne.Information.Platform;

/// <summary>
/// Marks an interface whose implementation comes from the platform module (see <see cref="PlatformProvider.GetImplementation{TInterface}"/>).
/// </summary>
[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
public sealed class PlatformImplementationAttribute : Attribute
{
}
