using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Values;

/// <summary>
/// String representation of a path
/// </summary>
[DataContract(Name = "PathValue")]
[DimensionProperties("path")]
public class PathValue : AnyValue<EntryPath>
{
    /// <summary>
    /// The path is parsed with the given kernel type, and that same kernel type is kept for
    /// display.
    /// </summary>
    public PathValue(string? rawValue, OSKernelType? kernelType) : base("path",
        StringToPath(rawValue, kernelType))
    {
        KernelType = kernelType;
    }

    public PathValue(EntryPath path, OSKernelType? kernelType = null) : base("path", path)
    {
        KernelType = kernelType;
    }

    /// <summary>
    /// The kernel type, used for path parsing and representation
    /// </summary>
    [DataMember(Name = "KernelType", EmitDefaultValue = false)]
    public OSKernelType? KernelType { get; init; }

    public override string StringValue
    {
        // The stored KernelType, possibly null, decides whether the path is shown in platform form
        // or as a URI.
        get { return Value.ToPlatformOrUri(KernelType); }
    }

    /// <summary>
    /// Defines an implicit conversion of a <see cref="EntryPath"/> to a <see cref="PathValue"/>
    /// </summary>
    public static implicit operator PathValue(EntryPath p)
    {
        return new(p);
    }

    private static EntryPath StringToPath(string? a, OSKernelType? b)
    {
        // Null text gives a null path.
        if (a == null)
            return null;
        // Only the text before the first NUL separator is parsed. Whatever follows it is ignored.
        var firstPart = a.SplitHalf(ProtectedPathSeparator).Item1;
        // Without a kernel type, the current platform kernel is used for parsing, but KernelType
        // itself stays null.
        OSKernelType kernelType = b ?? PlatformProvider.Kernel;
        return EntryPath.FromUriOrPlatform(firstPart, kernelType);
    }

    public const char ProtectedPathSeparator = '\0';
}
