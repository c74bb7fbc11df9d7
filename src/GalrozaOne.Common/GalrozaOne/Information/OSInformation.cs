using GalrozaOne.Information.Platform;

namespace GalrozaOne.Information;

/// <summary>
/// OS Information static class
/// </summary>
public static class OSInformation
{
    /// <summary>
    /// Gets the implementation.
    /// </summary>
    /// <returns></returns>
    private static IOSInformation GetOSInformation() => PlatformProvider.GetImplementation<IOSInformation>();

    /// <summary>
    /// Gets the system.
    /// </summary>
    /// <value>
    /// The system.
    /// </value>
    public static SystemInformation System => GetOSInformation().SystemInformation;

    /// <summary>
    /// Gets the name of the machine.
    /// </summary>
    /// <value>
    /// The name of the machine.
    /// </value>
    public static string MachineName => GetOSInformation().MachineName;

    /// <summary>
    /// Gets the product identifier.
    /// </summary>
    /// <value>
    /// The product identifier.
    /// </value>
    public static string ProductID => GetOSInformation().ProductID;

    /// <summary>
    /// Gets the name of the platform.
    /// </summary>
    /// <value>
    /// The name of the platform.
    /// </value>
    public static string PlatformName => GetOSInformation().PlatformName;

    /// <summary>
    /// Gets the physical ram.
    /// </summary>
    /// <value>
    /// The physical ram.
    /// </value>
    public static long? PhysicalRam => GetOSInformation().PhysicalRam;

    /// <summary>
    /// Gets the machine hash/id.
    /// </summary>
    /// <param name="maximum">Maximum ID value</param>
    /// <value>
    /// The machine hash.
    /// </value>
    public static int GetMachineHash(int maximum = int.MaxValue)
    {
        var hash = MachineHash;
        // Takes the first four hash bytes big-endian and clears the top bit so the value is
        // non-negative, then reduces it to 0..maximum-1. For example, bytes 81 00 00 05 give
        // 0x01000005 = 16777221, and with maximum 100 the result is 21. A maximum of zero throws
        // DivideByZeroException.
        return ((hash[0] & 0x7F) << 24 | hash[1] << 16 | hash[2] << 8 | hash[3]) % maximum;
    }

    /// <summary>
    /// Computed on first use. Concurrent first calls may each compute it, but they get equal bytes
    /// while ProductID is unchanged.
    /// </summary>
    private static byte[]? _machineHash;

    /// <summary>
    /// Gets the machine hash array.
    /// </summary>
    /// <value>
    /// The machine hash array.
    /// </value>
    public static byte[] MachineHash
    {
        get
        {
            if (_machineHash is null)
            {
                // The hash depends only on ProductID.
                var machineHash = global::System.Text.Encoding.UTF8.GetBytes(ProductID);
                using var sha1 = global::System.Security.Cryptography.SHA1.Create();
                // SHA-1 yields 20 bytes, so indexes 0 to 3 in GetMachineHash are always present.
                _machineHash = sha1.ComputeHash(machineHash);
            }

            return _machineHash!;
        }
    }

    /// <summary>
    /// Gets the number of processors.
    /// </summary>
    /// <value>
    /// The number of processors.
    /// </value>
    public static int NumberOfProcessors => GetOSInformation().NumberOfProcessors;

    /// <summary>
    /// Gets the antiviruses.
    /// </summary>
    /// <value>
    /// The antiviruses.
    /// </value>
    public static System.Collections.Immutable.ImmutableArray<string>? GetAntiviruses() => GetOSInformation().GetAntiviruses();

    /// <summary>
    /// Gets the upgrades status.
    /// </summary>
    /// <returns></returns>
    public static UpgradesStatus GetUpgradesStatus() => GetOSInformation().GetUpgradesStatus();
}
