using GalrozaOne.Cache;
using GalrozaOne.Utility;
using System.Diagnostics;

namespace GalrozaOne.Net.Http;

/// <summary>
/// Abstract implementation for a MIME type provider
/// </summary>
public abstract class MimeTypeProvider : IMimeTypeProvider
{
    /// <summary>
    /// Enumerates the mime types.
    /// </summary>
    /// <param name="extension">The extension.</param>
    /// <returns></returns>
    protected abstract IEnumerable<MimeTuple> EnumerateMimeTypes(string? extension = null);

    /// <summary>
    /// Both caches hold at most 10 entries and are keyed by lowercased text, so lookups that differ
    /// only by case share one entry.
    /// </summary>
    private readonly ICache<string, string> extensionByMimeType = new MemoryCache<string, string>(10);
    private readonly ICache<string, string> mimeTypeByExtension = new MemoryCache<string, string>(10);

    /// <summary>
    /// Gets the MIME type by extension.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>
    /// extension
    /// </returns>
    public string GetMimeTypeByName(string fileName)
    {
        // Path.GetExtension keeps the leading dot, so keys look like ".png"; a name with no dot
        // yields an empty extension.
        var extension = Path.GetExtension(fileName);
        // Names without an extension never reach the cache or the enumeration.
        if (extension.IsNullOrEmpty()) return "application/octet-stream";
        // The built-in table wins over the enumerated pairs, and an unknown extension is cached as
        // "application/octet-stream" too, so later calls do not enumerate again.
        return mimeTypeByExtension.Get(extension.ToLower(), a => GetMimeType(a)
            ?? EnumerateMimeTypes(a).FirstOrDefault(t => t.MatchesExtension(a))?.MimeType
            ?? "application/octet-stream");
    }

    /// <summary>
    /// Hardcoded exceptions defined in Microsoft.Win32.RegistryKey
    /// </summary>
    /// <param name="extension"></param>
    /// <returns></returns>
    private static string? GetMimeType(string extension)
        => extension.ToLower() switch
        {
            ".ini" or ".txt" => "text/plain",
            ".json" => "application/json",
            ".js" => "application/javascript",
            ".png" => "image/png",
            var x when x is ".jpg" or ".jpe" or ".jpeg" => "image/jpeg",
            ".xml" => "application/xml",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            _ => null
        };

    /// <summary>
    /// Gets the extension by mime type.
    /// </summary>
    /// <param name="mimeType">Type of the MIME.</param>
    /// <returns>
    /// mime type
    /// </returns>
    public string GetExtensionByMimeType(string mimeType)
    {
        // Only the text before the first semicolon is kept, so parameters such as a charset are
        // dropped; a value starting with a semicolon becomes empty and yields "".
        mimeType = mimeType.SplitHalf(';').Item1.Trim();
        if (mimeType.IsNullOrEmpty()) return "";
        return extensionByMimeType.Get(mimeType.ToLower(),
            a =>
            {
                // XML types expand to both "application/xml" and "text/xml", so either spelling
                // finds the same pairs.
                var mimeTypes = GetCommonMimeTypes(a);
                // OrderBy on a bool puts false first, so extensions that also appear in the
                // built-in table are preferred; for example, if ".xml" and ".xsd" both match,
                // ".xml" wins. When nothing matches, the common table is tried and then "" is
                // cached.
                return EnumerateMimeTypes().Where(t => mimeTypes.Any(t.MatchesMimeType)).OrderBy(t => GetMimeType(t.Extension) == null).FirstOrDefault()?.Extension
                 ?? GetCommonExtension(a) ?? "";
            });
    }

    /// <summary>
    /// Meta-adjust MIME type
    /// </summary>
    /// <param name="mimeType"></param>
    /// <returns></returns>
    private ICollection<string> GetCommonMimeTypes(string mimeType)
    {
        // The XML test is applied to the raw type, so a suffixed form such as "+xml" may also take
        // this branch, depending on MimeType.IsXml.
        if (MimeType.IsXml(mimeType))
            return ["application/xml", "text/xml"];

        return mimeType.ToSingleton();
    }

    /// <summary>
    /// Hardcoded extensions
    /// </summary>
    /// <param name="mimeType"></param>
    /// <returns></returns>
    private static string? GetCommonExtension(string mimeType)
        => mimeType.ToLower() switch
        {
            "application/json" => ".json",
            "text/plain" => ".txt",
            var x when MimeType.IsXml(x) => ".xml",
            _ => null
        };

    /// <summary>
    /// Single MIME type & extension pair
    /// </summary>
    [DebuggerDisplay("{MimeType} / {Extension}")]
    protected class MimeTuple
    {
        private readonly string mimeType;
        private readonly string extension;

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeTuple" /> class.
        /// </summary>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <param name="extension">The extension.</param>
        public MimeTuple(string mimeType, string extension)
        {
            // Both values are lowercased once here, so Extension and MimeType always return
            // lowercase text.
            this.mimeType = mimeType.ToLower();
            this.extension = extension.ToLower();
        }

        /// <summary>
        /// Gets the MIME type.
        /// </summary>
        /// <value>
        /// The MIME.
        /// </value>
        public string MimeType => mimeType;

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        public string Extension => extension;

        /// <summary>
        /// Matches the extension.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns></returns>
        public bool MatchesExtension(string extension) => this.extension.NoCaseEquals(extension);

        /// <summary>
        /// Matches the type of the mime.
        /// </summary>
        /// <param name="mimeType">Type of the mime.</param>
        /// <returns></returns>
        public bool MatchesMimeType(string mimeType) => this.mimeType.NoCaseEquals(mimeType);
    }
}
