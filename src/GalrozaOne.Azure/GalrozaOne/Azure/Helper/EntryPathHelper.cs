/*
 * Extension helpers that read identifiers out of the third part (index 2) of an EntryPath.
 */
using GalrozaOne.IO.FS9;
using System;
using GalrozaOne.Azure.IO.FS9;

namespace GalrozaOne.Azure.Helper {
    public static class EntryPathHelper {
        public const char Separator = '⧸';
        public static string GetResourceID(this EntryPath entryPath) {
            switch (entryPath.Protocol) {
                case "onedrive":
                    return entryPath[2];
                default:
                    throw new NotSupportedException("Protocol not handled");
            }
        }
        public static string GetDriveId(this EntryPath entry) {
            var g = entry[2];
            // Returns the text after the first Separator; with no Separator, IndexOf gives -1, so
            // the whole part is returned.
            return g.Substring(g.IndexOf(Separator)+1);
        }
    }
}
