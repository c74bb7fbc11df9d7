/*
 * Pairs an entry path with its tar catalog entry and exposes the entry's timestamp as a DateTime
 * through DateTimeUtility.
 */
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using System;

namespace GalrozaOne.IO.FS9.Tar
{
    [NotSerializable]
    public sealed class TarEntry : EntryPath
    {
        private readonly CatalogTarEntry catalogEntry;

        public TarEntry(EntryPath path, CatalogTarEntry catalogEntry)
            : base(path)
        {
            this.catalogEntry = catalogEntry;
        }

        public CatalogTarEntry CatalogEntry => catalogEntry;

        public DateTime Version => DateTimeUtility.ToDateTime(CatalogEntry.TimeStamp);
    }
}
