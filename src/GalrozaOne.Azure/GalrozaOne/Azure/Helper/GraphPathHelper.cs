/*
 * Turns entry paths and part lists into slash-joined relative path strings, skipping
 * protocol-specific leading parts or a trailing file segment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.Azure.IO.FS9;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Azure.Helper {

    public static class GraphPathHelper {

        public static IEnumerable<string> GetItemPath(this OneDriveEntry entry) {
            switch (entry.Protocol) {
                // The number of leading parts skipped depends on the protocol: three for onedrive,
                // five for sharepoint.
                case "onedrive": return entry.Parts.Skip(3);
                case "sharepoint": return entry.Parts.Skip(5);
                default: throw new NotSupportedException("Protocol not supported");
            }
        }
        public static string GetLiteralRelativePath(this EntryPath entryPath) {
            if (entryPath.Protocol == null)
                return "";
            // Strips the host and protocol text from the absolute URI, then trims the slashes and
            // colon left at the front.
            return entryPath.Uri.AbsoluteUri.Replace(entryPath.FullHost, "").Replace(entryPath.Protocol, "").TrimStart('/', ':');
        }
        public static string WithoutFile(this string path) {
            var fileName = Path.GetFileName(path);
            if (string.IsNullOrEmpty(fileName))
                return path.Trim('/');
            // For example, "a/b/c.txt" yields "a/b"; a trailing slash makes the file name empty,
            // so "a/b/" also yields "a/b".
            return path.Substring(0, path.Length - fileName.Length).Trim('/');
        }
        public static IEnumerable<string> WithoutFile(this IEnumerable<string> parts) {
            if (!parts.Any())
                return parts;
            // Drops only the last part; a single-part sequence becomes empty.
            return parts.Take(parts.Count() - 1);
        }
        public static string ToPathString(this IEnumerable<string> parts) {
            return string.Join("/", parts.Select((string s) => s)).Trim('/');
        }
    }
}
