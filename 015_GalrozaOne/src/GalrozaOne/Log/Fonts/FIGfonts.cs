namespace GalrozaOne.Log.Fonts;

/// <summary>
/// Holds the FIGlet fonts embedded in this assembly (resources named after this namespace, such as “small.zip”).
/// </summary>
public static class FIGfonts
{
}
