namespace GalrozaOne.Core.External.Resources;

/// <summary>
/// Anchor of the embedded icons of the external component types (database.png), which sit beside it.
/// </summary>
public static class ExternalComponentTypeResource
{
}
