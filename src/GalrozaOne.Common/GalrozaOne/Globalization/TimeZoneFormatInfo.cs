namespace GalrozaOne.Globalization;

/// <summary>
/// Format information telling how dates without time zone are to be read: local, UTC or unspecified.
/// </summary>
public class TimeZoneFormatInfo : IFormatProvider
{
    /// <summary>
    /// The kind given to dates that carry none.
    /// </summary>
    public DateTimeKind DateTimeKind { get; init; }

    /// <inheritdoc />
    public object? GetFormat(Type? formatType) => formatType == typeof(TimeZoneFormatInfo) ? this : null;
}
