/*
 * Holds the scheme name and the "s9" version segment as constants.
 */
namespace GalrozaOne.Server;

public static class ServerDefinitions
{
    public const string Scheme = "prilanix";
    public const string VersionS9 = "s9";
}
