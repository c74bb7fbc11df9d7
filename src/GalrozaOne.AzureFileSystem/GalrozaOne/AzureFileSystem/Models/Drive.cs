/*
 * Maps a drive record's id and name through MappedProperty attributes and presents it as a volume
 * entry that carries its name and no attributes.
 */
using System;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.AzureFileSystem.Models
{
    public class Drive : MappedObject
    {

        [MappedProperty("id")]
        public string Id { get; set; }

        [MappedProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Reads Name on each access, so it stays null until Name is set.
        /// </summary>
        public string EntryName => Name;

        public EntryVersionType Type => EntryVersionType.Volume;

        public EntryVersionAttributes Attributes => EntryVersionAttributes.None;

    }
}
