#region Using directives

using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.Net.Http;
using JetBrains.Annotations;

#endregion

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Linux.Net.Http
{
    /// <summary>
    /// MimeType provider that reads /etc/mime.types
    /// </summary>
    /// <seealso cref="GalrozaOne.Net.Http.MimeTypeProvider" />
    public class LinuxMimeTypeProvider : MimeTypeProvider
    {
        /// <summary>
        /// Enumerates mime types.
        /// This is a template method, that is meant to be implemented by the specialized class.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns></returns>
        protected override IEnumerable<MimeTuple> EnumerateMimeTypes(string extension = null)
        {
            // Entries from /etc/mime.types come first, then the nginx list, so a lookup that takes
            // the first match prefers the system file.
            foreach (var mimeTuple in SafeEnumerateFileMimeTypes(@"/etc/mime.types"))
                yield return mimeTuple;
            foreach (var mimeTuple in SafeEnumerateFileMimeTypes(@"/etc/nginx/mime.types"))
                yield return mimeTuple;
        }

        /// <summary>
        /// Reads the mime types from a file (/etc/mime.types), without crashing
        /// </summary>
        /// <param name="path">The path to read </param>
        /// <returns></returns>
        protected static IEnumerable<MimeTuple> SafeEnumerateFileMimeTypes(string path)
        {
            // Only FileNotFoundException is caught, and only when the enumerable is built; read
            // errors raised later during enumeration reach the caller.
            try
            {
                return EnumerateFileMimeTypes(path);
            }
            catch (FileNotFoundException)
            {
            }
            // no mime file - no problem!
            return [];
        }

        /// <summary>
        /// Reads the mime types from a file (should be /etc/mime.types)
        /// </summary>
        /// <param name="path">The path to read.</param>
        /// <returns></returns>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        private static IEnumerable<MimeTuple> EnumerateFileMimeTypes(string path)
        {
            // A missing file ends the sequence empty instead of throwing, so callers get no
            // entries rather than an error.
            if (!File.Exists(path))
                yield break;
            using var reader = File.OpenText(path);
            char[] separator = [' ', '\t'];
            while (true)
            {
                var line = reader.ReadLine();
                if (line == null)
                    break;
                // Trimming the trailing semicolon lets nginx lines like "text/html html htm;"
                // parse the same way as mime.types lines.
                line = line.Trim().TrimEnd(';');
                // Lines with braces are nginx block markers and lines starting with # are
                // comments; neither holds a mapping.
                if (line.Contains('{') || line.Contains('}') || line.StartsWith("#"))
                    continue;
                var parts = line.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
                // A type with no extensions, such as "application/foo", gives nothing and is
                // skipped.
                if (parts.Length < 2)
                    continue;
                var mimeType = parts[0];
                // One tuple per extension, with a leading dot: "image/jpeg jpeg jpg" gives ".jpeg"
                // and ".jpg".
                foreach (var extension in parts.Skip(1))
                    yield return new MimeTuple(mimeType, $".{extension}");
            }
        }
    }
}
