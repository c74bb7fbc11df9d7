// ReSharper disable once CheckNamespace

namespace GalrozaOne.Memory;

/// <summary>
/// One audit entry: an object type, its count, a unit and whether the entry reports an error.
/// </summary>
public class MemoryAuditLine
{
    private readonly bool isError;
    private readonly string type;
    private readonly long count;
    private readonly string unit;

    public MemoryAuditLine(string type, long count, string unit, bool isError)
    {
        this.type = type;
        this.count = count;
        this.unit = unit;
        this.isError = isError;
    }

    public bool IsError
        => isError;
    public string Type
        => type;
    public long Count
        => count;
    public string Unit
        => unit;
}

public class MemoryCollectEventArgs : EventArgs
{
    private readonly List<MemoryAuditLine> memoryAuditLines;

    public MemoryCollectEventArgs()
    {
        memoryAuditLines = new();
    }

    /// <summary>
    /// Returns the live list rather than a copy, so internal readers see every line added through
    /// AddLine.
    /// </summary>
    internal List<MemoryAuditLine> GetLines()
        => memoryAuditLines;

    /// <summary>
    /// A missing unit is stored as null despite the non-nullable parameter, so readers of Unit must
    /// allow null.
    /// </summary>
    public void AddLine(string objectType, long objectCount, string? objectUnit = default, bool isError = false)
        => GetLines().Add(new(objectType, objectCount, objectUnit!, isError));
}
