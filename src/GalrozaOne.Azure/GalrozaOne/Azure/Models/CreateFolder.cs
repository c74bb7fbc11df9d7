using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Create a folder
/// </summary>
public class CreateFolder: MappedObject
{
    private string? _name;

    /// <summary>
    /// Gets and sets the folder's name as shown to the user.
    /// </summary>
    [MappedProperty("name")]
    public string? Name
    {
        get => _name;
        set => _name = value;
    }

    /// <summary>
    /// Kept separate from Name: the "name" and "displayName" keys are mapped independently and
    /// neither is filled from the other.
    /// </summary>
    private string? _displayname;

    /// <summary>
    /// Gets and sets the folder's displayed name as shown to the user.
    /// </summary>
    [MappedProperty("displayName")]
    public string? DisplayName
    {
        get => _displayname;
        set => _displayname = value;
    }

    /// <summary>
    /// Defaults to the enum's zero value when not set, so that value is always written under the
    /// conflictBehavior key.
    /// </summary>
    private ConflictBehavior _conflictBehavior;

    /// <summary>
    /// Gets and Sets the conflictbehavior.
    /// </summary>
    [MappedProperty("@microsoft.graph.conflictBehavior")]
    public ConflictBehavior ConflictBehavior
    {
        get => _conflictBehavior;
        set => _conflictBehavior = value;
    }

    /// <summary>
    /// An empty object here marks the item as a folder; left null, the folder key holds no value.
    /// </summary>
    private object? _folder;

    /// <summary>
    /// Gets and Sets the folder.
    /// </summary>
    [MappedProperty("folder")]
    public object? Folder
    {
        get => _folder;
        set => _folder = value;
    }

    private Package? _package;

    /// <summary>
    /// Gets and sets the Package.
    /// </summary>
    [MappedProperty("package")]
    public Package? Package
    {
        get => _package;
        set => _package = value;
    }
}
