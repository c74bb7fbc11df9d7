using System;

namespace GalrozaOne.Azure.Models;

public class Group : MappedObject
{
    /// <summary>
    /// Object ID
    /// </summary>
    [MappedProperty("id")] public string Id { get; set; }

    /// <summary>
    /// Display name
    /// </summary>
    [MappedProperty("displayName")] public string DisplayName { get; set; }

    /// <summary>
    /// Mail
    /// </summary>
    [MappedProperty("mail")] public string Mail { get; set; }

    /// <summary>
    /// Falls back in order: display name, then mail, then object ID, so a group without a display
    /// name still gets a name.
    /// </summary>
    public string EntryName => DisplayName ?? Mail ?? Id;
}
