/*
 * Mapped model exposing the underlying "value" entry as a nullable collection of Permission
 * objects.
 */
namespace GalrozaOne.AzureFileSystem.Models;

public class Permissions : MappedObject
{
    private ICollection<Permission>? value;

    [MappedProperty("value")]
    public ICollection<Permission>? Value { get => value;
                                            set => this.value = value; }
}
