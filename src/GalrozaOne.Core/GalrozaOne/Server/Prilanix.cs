using System.Collections.Immutable;
using GalrozaOne.Utility;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Server;

/// <summary>
/// Prilanix constants
/// </summary>
public static class Prilanix
{
    /// <summary>
    /// The server revision number.
    /// </summary>
    public const int ServerRevisionNumber = 1;

    /// <summary>
    /// The MTU size which should be used on box.
    /// </summary>
    public const int OnBoxMtu = 1450;

    /// <summary>
    /// The common name feature revision (2 component version ~ release)
    /// </summary>
    public static readonly Version CommonNameFeature = new(10, 14);

    /// <summary>
    /// The common name feature revision (2 component version ~ release)
    /// </summary>
    public static readonly Version AssignAccountFeature = new(10, 14);

    /// <summary>
    /// The API entitlement feature revision.
    /// </summary>
    public static readonly Version ApiEntitlementFeature = new(2026, 04, 08, 1);

    /// <summary>
    /// The tags feature revision.
    /// </summary>
    public static readonly Version TagsFeature = new(2026, 04, 17, 1);

    /// <summary>
    /// Support for tags in Disk24_IO_Info_Status and Disk24_IO_FileSystem_Info.
    /// </summary>
    public static readonly Version TagsFromStatusFeature = new(2026, 05, 28, 1);

    /// <summary>
    /// GetDirectoriesChildren feature
    /// </summary>
    public static readonly Version GetDirectoriesChildrenFeature = new(2026, 09, 04, 1);

    /// <summary>
    /// SetConsoleUrl feature 
    /// </summary>
    public static readonly Version SetConsoleUrl = new(2026, 11, 16, 1);

    /// <summary>
    /// The API level.
    /// </summary>
    public static readonly Version ApiLevel = SetConsoleUrl;

    /// <summary>
    /// The optimal fragment size for online
    /// </summary>
    public static readonly int OnlineFragmentSize = UnitsUtility.MiB(2);

    /// <summary>
    /// The optimal fragment size for on-box
    /// </summary>
    public static readonly int OnBoxFragmentSize = UnitsUtility.MiB(50);

    /// <summary>
    /// Checks if specified feature is supported
    /// </summary>
    /// <param name="currentServerVersion">The server version.</param>
    /// <param name="requestedFeature">The requested feature.</param>
    /// <returns></returns>
    public static bool SupportsServerFeature(this Version currentServerVersion, Version requestedFeature)
        => requestedFeature.Revision == -1 && currentServerVersion.Revision == -1
            ? currentServerVersion >= requestedFeature
            : currentServerVersion.Revision == ServerRevisionNumber
                ? currentServerVersion >= requestedFeature
                : throw new InvalidOperationException("Mismatch agent/server API version");
}
