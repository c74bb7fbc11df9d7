/*
 * Holds a user's display name, id and principal name, each tagged with its JSON key, and uses the
 * principal name as its listing name.
 */
namespace GalrozaOne.AzureFileSystem.Models;

public class User : MappedObject
{
    private string _displayName;
    private string _id;
    private string _userPrincipalName;

    [MappedProperty("displayName")]
    public string DisplayName
    {
        get => _displayName;
        set => _displayName = value;
    }

    [MappedProperty("id")]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    [MappedProperty("userPrincipalName")]
    public string PrincipalName
    {
        get => _userPrincipalName;
        set => _userPrincipalName = value;
    }

    public string EntryName
    {
        // No fallback here, unlike Site: this is null whenever the principal name was never set.
        get => PrincipalName;
    }
}
