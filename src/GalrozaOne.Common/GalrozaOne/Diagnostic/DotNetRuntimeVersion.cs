/*
 * Parses one line of a runtime listing into a runtime kind, a version and a directory. Any line
 * that fails the pattern, the version parse or the runtime lookup yields null instead of throwing.
 */
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Diagnostic;

/// <summary>
/// Dotnet runtime version.
/// </summary>
public record DotNetRuntimeVersion(DotNetRuntime Runtime, Version Version, string VersionDirectory)
{
    /// <summary>
    /// The line needs three dot-separated word parts, a version token and a bracketed path. Only
    /// the middle part and the last two are read.
    /// </summary>
    private static readonly Regex _lineRegex = RegexFactory.Create("^\\s*(?<Editor>\\w+)\\.(?<Runtime>\\w+)\\.(?<Type>\\w+)\\s+(?<Version>\\S+)\\s+\\[(?<Path>([^\\]])+)\\]\\s*$");

    public static DotNetRuntimeVersion? TryParse(string line)
    {
        var match = _lineRegex.Match(line);
        if (!match.Success)
            return null;
        if (!Version.TryParse(match.Groups["Version"].Value, out var version))
            return null;
        if (!EnumUtility.TryParse<DotNetRuntime>(match.Groups["Runtime"].Value, true, out var runtime))
            return null;
        var directory = match.Groups["Path"].Value;
        // For the path /opt/rt and version 8.0.1, VersionDirectory becomes /opt/rt/8.0.1.
        return new DotNetRuntimeVersion(runtime, version, Path.Combine(directory, version.ToString()));
    }
}
