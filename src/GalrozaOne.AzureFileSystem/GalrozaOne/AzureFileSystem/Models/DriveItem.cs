/*
 * Holds one drive item's fields, filled from mapped keys such as "id", "name" and "size". It
 * derives the item's entry type from which metadata objects are set, and reports no attributes.
 */
using System;
using GalrozaOne.AzureFileSystem.Models.Enums;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.AzureFileSystem.Models
{
    public class DriveItem : MappedObject
    {

        [MappedProperty("id")]
        public string ID { get; set; }

        [MappedProperty("lastModifiedDateTime")]
        public DateTime LastModifiedDateTime { get; set; }

        [MappedProperty("name")]
        public string Name { get; set; }

        [MappedProperty("folder")]
        public AzureItemMetadataModel? Folder { get; set; }

        /// <summary>
        /// EntryType never reads File; an item counts as a file only when Folder and Package are
        /// both null.
        /// </summary>
        [MappedProperty("file")]
        public AzureItemMetadataModel? File { get; set; }

        [MappedProperty("package")]
        public Package? Package { get; set; }

        [MappedProperty("size")]
        public long Size { get; set; }
        /// <summary>
        /// Fixed at none, whatever was mapped.
        /// </summary>
        public EntryVersionAttributes Attributes => EntryVersionAttributes.None;

        public EntryVersionType EntryType
        {
            get
            {
                // A package is listed as a directory like a folder, so its children are walked; an
                // item with neither is a file.
                if (Folder != null || Package != null) { return EntryVersionType.Directory; }
                return EntryVersionType.File;
            }
        }


    }
}
