namespace GalrozaOne.Azure;

/// <summary>
/// Marks the Azure plug-in assembly, so that a program can name it and keep it.
/// </summary>
public static class AzureAssembly
{
}
