namespace GalrozaOne.Utility;

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// Culture info extensions
/// </summary>
public static class CultureInfoExtensions
{
    /// <summary>
    /// Separators tried between file name and culture name, in this order.
    /// </summary>
    static readonly string[] LocalizationUnderscores = {
        "-", "."
    };
    /// <summary>
    /// Enumerates culture info and all ancestors.
    /// </summary>
    /// <param name="cultureInfo">The culture information.</param>
    /// <returns></returns>
    public static IEnumerable<CultureInfo> GetSelfAndAncestors(this CultureInfo cultureInfo)
    {
        // Walks from the given culture up through its parents to the invariant culture.
        for (; ; cultureInfo = cultureInfo.Parent)
        {
            yield return cultureInfo;
            // The invariant culture is its own parent, so stopping at the empty name prevents an
            // endless loop.
            if (cultureInfo.Name == "")
                yield break;
        }
    }

    /// <summary>
    /// Enumerates culture info and all ancestors.
    /// </summary>
    /// <param name="cultureInfos">The culture infos.</param>
    /// <returns></returns>
    public static IEnumerable<CultureInfo> GetSelfAndAncestors(this IEnumerable<CultureInfo> cultureInfos)
    {
        var array = cultureInfos.ToArray();
        // The given cultures come first in their own order, then their ancestors.
        return array.Concat(GetAncestors(array));
    }

    private static IEnumerable<CultureInfo> GetAncestors(this IEnumerable<CultureInfo> cultureInfos)
        => cultureInfos.SelectMany(c => c.GetSelfAndAncestors().Skip(1)).Distinct().OrderByDescending(c => c.Name.Length);

    /// <summary>
    /// Gets the localized file names (cultures included, taking the ancestors into account).
    /// </summary>
    /// <param name="cultureInfo">The culture information.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <returns></returns>
    public static IEnumerable<string> GetLocalizedFileNames(this CultureInfo cultureInfo, string fileName)
    {
        var fileNameNoExtension = Path.GetFileNameWithoutExtension(fileName);
        var ext = Path.GetExtension(fileName);
        var cultureName = cultureInfo.Name;
        // The invariant culture maps to the plain file name with no culture suffix.
        if (cultureName == "")
        {
            yield return fileNameNoExtension + ext;
            yield break;
        }
        // Only the culture itself is used here, not its ancestors; "app.json" with "fr-FR" gives
        // "app-fr-FR.json" then "app.fr-FR.json".
        foreach (var localizedUnderscore in LocalizationUnderscores)
            yield return fileNameNoExtension + localizedUnderscore + cultureName + ext;
    }
}
