/*
 * Holds a drive item's fields, each bound by MappedProperty to a JSON key, and derives file-system
 * attributes from which metadata parts are present.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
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
        public AzureItemMetadataModel Folder { get; set; }

        [MappedProperty("file")]
        public AzureItemMetadataModel File { get; set; }

        [MappedProperty("package")]
        public Package Package { get; set; }

        [MappedProperty("size")]
        public long Size { get; set; }

        /// <summary>
        /// A non-null Folder gives Directory; otherwise a present Package also gives Directory, and
        /// anything else, such as a plain file, gives None.
        /// </summary>
        public FileAttributes Attributes
        {
            get
            {
                if (Folder != null)
                    return FileAttributes.Directory;
                if (Package == null)
                    return FileAttributes.None;
                return FileAttributes.Directory;
            }
        }
    }
}
