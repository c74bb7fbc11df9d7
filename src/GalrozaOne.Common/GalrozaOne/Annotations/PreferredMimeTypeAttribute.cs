using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Method output preferred mime type attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PreferredMimeTypeAttribute : Attribute
    {
        /// <summary>
        /// The MIME type is stored as given, with no validation.
        /// </summary>
        public PreferredMimeTypeAttribute(string mimeType)
        {
            MimeType = mimeType;
        }
        /// <summary>
        /// Gets the type of the MIME.
        /// </summary>
        /// <value>
        /// The type of the MIME.
        /// </value>
        public string MimeType { get; set; }
    }
}
