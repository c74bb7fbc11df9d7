/*
 * Builds an absolute entry path from a span of segments.
 */
namespace GalrozaOne.IO.FS9;

public static class EntryPathBuilder
{
    public static EntryPath Create(ReadOnlySpan<string> parts)
    {
        return EntryPath.Absolute(parts);
    }
}
