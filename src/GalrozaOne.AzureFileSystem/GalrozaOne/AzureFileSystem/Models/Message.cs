/*
 * Mail message model whose mapped properties read and write named entries of the underlying
 * MappedObject through MappedPropertyAttribute instead of plain fields. Length is worked out from
 * the extended properties, and GetEntryName turns the subject and internet message ID into an
 * entry name.
 */
using GalrozaOne.AzureFileSystem.IO.FS9;
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

public class Message : MappedObject
{
    private string? id;
    private string? internetMessageId;
    private DateTime? lastModifiedDateTime;
    private string? subject;
    private SingleValueLegacyExtendedProperty[]? singleValueExtendedProperties;

    [MappedProperty("id")]
    public string? ID { get => id;
                       set => id = value; }
    [MappedProperty("internetMessageId")]

    public string? InternetMessageID { get => internetMessageId; 
                                       set => internetMessageId = value; }

    [MappedProperty("lastModifiedDateTime")]
    public DateTime? LastModifiedDateTime { get => lastModifiedDateTime;
                                            set => lastModifiedDateTime = value; }

    [MappedProperty("subject")]
    public string? Subject { get => subject;
                              set => subject = value; }

    [MappedProperty("singleValueExtendedProperties")]
    public SingleValueLegacyExtendedProperty[]? SingleValueExtendedProperties { get => singleValueExtendedProperties;
                                                                                set => singleValueExtendedProperties = value; }

    /// <summary>
    /// Not serialized. Returns the numeric value of the extended property whose parsed ID is 0xE08,
    /// or null when the array is missing, no such property exists, or its value does not parse as a
    /// long.
    /// </summary>
    [JsonIgnore]
    public  long? Length
    {
        get
        {
            var lengthProperty = SingleValueExtendedProperties?.FirstOrDefault(o => o.ID == 0xE08);
            if (lengthProperty == null)
                return null;
            if (long.TryParse(lengthProperty.Value, out var length))
                return length;
            return null;
        }
    }

    /// <summary>
    /// The extension defaults to empty, so callers may leave it out.
    /// </summary>
    public OutlookEntryName GetEntryName(string extension = "") => new(Subject, InternetMessageID, extension);
}
