using System.Reflection;
using System.Resources;

namespace GalrozaOne.Reflection;

/// <summary>
/// Resource manager utility
/// </summary>
public class ResourceManagerUtility
{
    /// <summary>
    /// Gets the localization.
    /// </summary>
    /// <param name="localeFileType">Type of the locale file.</param>
    /// <param name="propertyName">Name of the property.</param>
    /// <returns></returns>
    public static string GetLocalization(Type localeFileType, string propertyName) =>
        ((ResourceManager)localeFileType.GetProperty("ResourceManager", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)!.GetValue(null, null)!).GetString(propertyName)!;
}
