/*
 * Holds a mail message's ID, internet message ID, subject, last-modified time and extended
 * properties, each tagged with a MappedProperty key such as "internetMessageId". Length is not
 * stored but derived on demand from the extended properties, and JsonIgnore keeps it out of
 * Newtonsoft serialization. GetEntryName passes Subject, InternetMessageID and an extension to
 * OutlookEntryName.
 */
using System;
using System.Linq;
using GalrozaOne.Azure.IO.FS9;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
{
    public class Message : MappedObject
    {
        private string _id;
        private string _internetMessageId;
        private DateTime? _lastModifiedDateTime;
        private string _subject;
        private SingleValueLegacyExtendedProperty[] _singleValueExtendedProperties;

        [MappedProperty("id")]
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [MappedProperty("internetMessageId")]
        public string InternetMessageID
        {
            get { return _internetMessageId; }
            set { _internetMessageId = value; }
        }

        [MappedProperty("lastModifiedDateTime")]
        public DateTime? LastModifiedDateTime
        {
            get { return _lastModifiedDateTime; }
            set { _lastModifiedDateTime = value; }
        }

        [MappedProperty("subject")]
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        [MappedProperty("singleValueExtendedProperties")]
        public SingleValueLegacyExtendedProperty[] SingleValueExtendedProperties
        {
            get { return _singleValueExtendedProperties; }
            set { _singleValueExtendedProperties = value; }
        }

        [JsonIgnore]
        public long? Length
        {
            get
            {
                // Only the first entry with ID 3592 counts. A null property array, no matching
                // entry or a null Value all give null here, so callers must handle a missing
                // length.
                var property = SingleValueExtendedProperties?.FirstOrDefault(o => o.ID == 3592)?.Value;
                if (property == null)
                    return null;

                // A Value that is not a whole number within long's range, such as "12.5" or "abc",
                // also gives null rather than throwing; "2048" gives 2048.
                if (long.TryParse(property, out var length))
                    return length;

                return null;
            }
        }

        public OutlookEntryName GetEntryName(string extension = "") => new OutlookEntryName(Subject, InternetMessageID, extension);
    }
}
