#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.AzureFileSystem.IO.FS9;
using GalrozaOne.IO.FS9;
using Newtonsoft.Json.Linq;

namespace GalrozaOne.AzureFileSystem.Helper
{
    /// <summary>
    /// Conversion of internal paths to Graph Path
    /// </summary>
    public static class GraphPathHelper
    {
        /// <summary>
        /// Gets graph path as relative path, form get request (excluding "me/drive/")
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <exception cref="System.NotSupportedException">Protocol not supported</exception>
        public static IEnumerable<string> GetItemPath(this OneDriveEntry entry)
        {
            // Onedrive entries drop three leading parts and sharepoint entries drop five. An entry
            // with fewer parts yields an empty sequence.
            switch (entry.Protocol)
            {
                case "onedrive":
                    return entry.Parts.Skip(3);
                case "sharepoint":
                    return entry.Parts.Skip(5);
                default:
                    throw new NotSupportedException("Protocol not supported");
            }
        }

        /// <summary>
        /// Gets literal path of an entry, without host. This can be passed to a request.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        public static string GetLiteralRelativePath(this EntryPath entryPath)
        {
            if (entryPath.Protocol == null)
                return "";
            var fullUri = entryPath.Uri.AbsoluteUri;
            // AbsoluteUri is escaped, so the result keeps percent-encoding. Removing host and
            // scheme leaves leading ':' and '/' characters, which are trimmed.
            return fullUri
                .Replace(entryPath.FullHost, "")
                .Replace(entryPath.Protocol, "")
                .TrimStart('/', ':');
        }

        /// <summary>
        /// Removes the file path from the entry path.
        /// </summary>
        /// <param name="path">The path.</param>
        public static string WithoutFile(this string path)
        {
            var fileName = Path.GetFileName(path);
            // A path ending in '/' has an empty file name and is only trimmed. For example,
            // "a/b/c.txt" becomes "a/b".
            if (!string.IsNullOrEmpty(fileName) && path.EndsWith(fileName, StringComparison.Ordinal))
                return path.Substring(0, path.Length - fileName.Length).Trim('/');
            if (!string.IsNullOrEmpty(fileName))
                return path.Replace(fileName, "").Trim('/');
            return path.Trim('/');
        }

        /// <summary>
        /// Removes the file path from the entry path.
        /// </summary>
        /// <param name="parts">The parts of th epath.</param>
        public static IEnumerable<string> WithoutFile(this IEnumerable<string> parts)
        {
            if (!parts.Any())
                return parts;
            // This drops the last part, so a single part yields an empty sequence.
            return parts.Take(parts.Count()-1);
        }

        /// <summary>
        /// Converts the parts to a GraphPath string.
        /// </summary>
        /// <param name="parts">The parts of th epath.</param>
        public static string ToPathString(this IEnumerable<string> parts)
        {
            // Only the outer slashes are trimmed. For example, ["", "a", "b"] becomes "a/b".
            return string.Join("/", parts).Trim('/');
        }
    }
}
