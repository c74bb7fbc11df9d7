/*
 * Mapped model exposing the underlying "type" entry as PackageType through MappedPropertyAttribute
 * advice.
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

public class Package : MappedObject
{
    private string? type;

    [MappedProperty("type")]
    public string? PackageType { get => type;
                                  set => type = value; }
}
