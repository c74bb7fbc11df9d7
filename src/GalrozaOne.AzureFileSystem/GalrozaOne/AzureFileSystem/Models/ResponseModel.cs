/*
 * Mapped model exposing a paged response's OData "@odata.nextLink" entry as NextLink.
 */
namespace GalrozaOne.AzureFileSystem.Models;

public class ResponseModel : MappedObject
{
    private string? nextLink;

    [MappedProperty("@odata.nextLink")]
    public string? NextLink { get => nextLink; set => nextLink = value; }
}
