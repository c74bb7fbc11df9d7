using System.Linq;
using System.Reflection;
using GalrozaOne.Annotations;

namespace GalrozaOne.Utility;
/// <summary>
/// Extensions for <see cref="MethodInfo"/>.
/// </summary>
public static class MethodInfoExtensions
{
    /// <summary>
    /// Determines whether [is web method] [the specified method].
    /// </summary>
    /// <param name="method">The method.</param>
    public static bool IsWebMethod(this MethodInfo method)
    {
        // Matches the exact attribute types only, so attributes derived from WebGet or WebInvoke
        // do not count. Either one alone is enough.
        return method.CustomAttributes.Any(a => a.AttributeType == typeof(WebGetAttribute) || a.AttributeType == typeof(WebInvokeAttribute));
    }
    /// <summary>
    /// Determines whether [is documentation method] [the specified method].
    /// </summary>
    /// <param name="method">The method.</param>
    public static bool IsDocumentationMethod(this MethodInfo method)
    {
        // A method with no custom attributes at all is documented; only an exact
        // HideFromDocumentation attribute excludes it.
        return method.CustomAttributes.All(a => a.AttributeType != typeof(HideFromDocumentationAttribute));
    }
}
