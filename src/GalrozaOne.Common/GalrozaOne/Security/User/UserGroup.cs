/*
 * Pairs a numeric group id with its name; both stay settable.
 */
namespace GalrozaOne.Security.User;

public class UserGroup
{
    public UserGroup(int id, string name)
    {
        Id = id;
        Name = name;
    }

    public int Id { get; set; }
    public string Name { get; set; }
}
