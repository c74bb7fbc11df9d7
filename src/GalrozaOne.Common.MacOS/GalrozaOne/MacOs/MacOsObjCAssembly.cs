namespace GalrozaOne.MacOs;

/// <summary>
/// Carries no members; only its type identity is meant to be referenced.
/// </summary>
public class MacOsObjCAssembly
{
	// This class just exists as a reference for code that needs to detect if the reference to GalrozaOne.MacOs.ObjC exists.
}
