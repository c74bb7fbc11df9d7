/*
 * Holds a site's web URL, id, display name and name, each tagged with the JSON key it maps from,
 * and picks a name to list the site under.
 */
using System;

namespace GalrozaOne.AzureFileSystem.Models;

[System.Diagnostics.DebuggerDisplay("{WebUrl}")]
public class Site : MappedObject
{
    private Uri _webUrl;
    private string _id;
    private string _displayName;
    private string _name;

    [MappedProperty("webUrl")]
    public Uri WebUrl
    {
        get => _webUrl;
        set => _webUrl = value;
    }

    [MappedProperty("id")]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    [MappedProperty("displayName")]
    public string DisplayName
    {
        get => _displayName;
        set => _displayName = value;
    }

    [MappedProperty("name")]
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string EntryName
    {
        // Falls back to Id only when Name is null; an empty Name is still returned.
        get => Name ?? Id;
    }
}
