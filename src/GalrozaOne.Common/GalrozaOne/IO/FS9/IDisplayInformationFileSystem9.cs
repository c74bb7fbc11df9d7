namespace GalrozaOne.IO.FS9;

using System.Globalization;
using Security;

/// <summary>
/// File system that can provide display information about items
/// </summary>
public interface IDisplayInformationFileSystem9
{
    /// <summary>
    /// Gets display information for given path
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="preferredIconSize">Preferred size of the icon.</param>
    /// <param name="cultureInfos">The culture infos.</param>
    /// <returns></returns>
    EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16,
        IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null);
}
