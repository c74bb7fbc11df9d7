using System.Net.Mime;
using GalrozaOne.Http;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Net.Http
{
    /// <summary>
    /// Known MIME types
    /// </summary>
    public static class MimeType
    {
        /// <summary>
        /// JSON MIME type.
        /// </summary>
        public const string Json = MediaTypeNames.Application.Json;
        /// <summary>
        /// JSON MIME type using Newton.Soft JSON.
        /// </summary>
        public const string NewtonSoftJson = "application/json.newtonsoft";
        /// <summary>
        /// JSON MIME type using GalrozaOne JSON.
        /// </summary>
        public const string GalrozaOneJson = "application/json.arxone";
        /// <summary>
        /// XML MIME type.
        /// </summary>
        public const string ApplicationXml = MediaTypeNames.Application.Xml;
        /// <summary>
        /// XML MIME type.
        /// </summary>
        public const string TextXml = MediaTypeNames.Text.Xml;
        /// <summary>
        /// Text MIME type.
        /// </summary>
        public const string Text = MediaTypeNames.Text.Plain;
        /// <summary>
        /// Binary MIME type.
        /// </summary>
        public const string Binary = MediaTypeNames.Application.Octet;

        /// <summary>
        /// Determines whether the specified MIME type uses XML.
        /// </summary>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <returns><c>true</c> if it comes from an XML; <c>false</c> otherwise</returns>
        /// <remarks>
        /// Determines whether the MIME type is an XML-type, which is suitable for
        /// using <see cref="GalrozaOne.Http.HttpHeader.IsType"/>.
        /// </remarks>
        public static bool IsXml(string mimeType)
        {
            return KnownMimeTypes.IsXml(mimeType);
        }


        /// <summary>
        /// Gets the mime type by file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>MIME type</returns>
        /// <remarks>
        /// This function depends on the active <see cref="GalrozaOne.Information.Platform.PlatformProvider" />
        /// </remarks>
        public static string FromFileName(string fileName)
        {
            var implementation = PlatformProvider.GetImplementation<IMimeTypeProvider>();
            return implementation.GetMimeTypeByName(fileName);
        }

        /// <summary>
        /// Gets extension for the specified MIME type.
        /// </summary>
        /// <param name="mimeType">Type of the mime.</param>
        /// <returns>extensions, or null if no association found</returns>
        public static string? ToExtension(this string mimeType)
        {
            var implementation = PlatformProvider.GetImplementation<IMimeTypeProvider>();
            return implementation.GetExtensionByMimeType(mimeType);
        }
    }
}
