using System.Reflection;

namespace GalrozaOne.Net.Http.Rest.Attributes;

/// <summary>
/// REST parameter participating to entry path.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public class EntryPathParameterAttribute : Attribute
{
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="EntryPathParameterAttribute"/> is absolute.
    /// </summary>
    /// <value>
    ///   <c>true</c> if absolute; otherwise, <c>false</c>.
    /// </value>
    public bool Absolute { get; set; } = true;

    /// <summary>
    /// Determines whether the specified parameter participates or not the entry path.
    /// </summary>
    /// <param name="parameterInfo">The parameter.</param>
    /// <returns></returns>
    public static bool? IsAbsolute(ParameterInfo parameterInfo) => parameterInfo.GetCustomAttribute<EntryPathParameterAttribute>()?.Absolute;
}
