/*
 * Turns Samba configuration files supplied by the subclass into shares, pairing each section
 * header with its first "path" value and placing the share at the given entry path plus the
 * section name. Shares repeated across files are dropped, and missing files add nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using File = System.IO.File;
using Directory = System.IO.Directory;
using StreamReader = System.IO.StreamReader;

namespace GalrozaOne.Linux.IO.FS9
{
    public abstract class SambaShareFileSystem9 : ShareFileSystem9
    {
        protected abstract IEnumerable<string> GetSambaConfigurationFiles();
        protected override IEnumerable<Share> LoadShares(EntryPath entryPath) => GetSambaConfigurationFiles().SelectMany(s => GetShares(s, entryPath)).Distinct().List();

        private static IEnumerable<Share> GetShares(string sambaConf, EntryPath entryPath)
        {
            string? name = null;
            if (!File.Exists(sambaConf))
                yield break;
                
            using var r = new StreamReader(File.OpenRead(sambaConf));
            while (true)
            {
                var line = r.ReadLine();
                if (line is null)
                    yield break;
                line = line.Trim();
                if (line.StartsWith("["))
                    name = line.TrimStart('[').TrimEnd(']').Trim();
                else
                {
                    var h = line.Split("=", 2).Select(l=>l.Trim()).List();
                    // Split with a count of 2 keeps any further "=" inside the value, while other
                    // keys and paths that come before any section are skipped.
                    if (h.Count != 2 || h[0] != "path" || name == null)
                        continue;
                    var backingPath = h[1];
                    // A path containing "%" is skipped and its section forgotten, so that section
                    // yields no share.
                    if (backingPath.Contains("%"))
                    {
                        name = null;
                        continue;
                    }
                    yield return new Share(entryPath / name, EntryPath.FromCurrentPlatform(backingPath));
                    // Clearing the name lets only a section's first path produce a share.
                    name = null;
                }
            }
        }
    }
}
