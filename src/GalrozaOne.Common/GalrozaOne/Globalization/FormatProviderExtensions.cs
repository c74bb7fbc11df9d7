/*
 * Fetches typed format objects from an IFormatProvider, falling back to the culture formats that
 * Fiber.GetCulture resolves, and reads the DateTimeKind from a TimeZoneFormatInfo.
 */
using System.Globalization;
using GalrozaOne.Threading;

namespace GalrozaOne.Globalization;

public static class FormatProviderExtensions
{
    public static TFormatInfo? GetFormat<TFormatInfo>(this IFormatProvider formatProvider)
        where TFormatInfo : class
    {
        // A provider that is itself the requested type is returned directly, without calling its
        // GetFormat.
        if (formatProvider is TFormatInfo formatInfo)
            return formatInfo;
        return formatProvider?.GetFormat(typeof(TFormatInfo)) as TFormatInfo;
    }

    public static TFormatInfo? GetFormatWithDefault<TFormatInfo>(this IFormatProvider? formatProvider)
        where TFormatInfo : class
    {
        var defaultInfo = (formatProvider?.GetFormat<TFormatInfo>());
        if (defaultInfo != null)
            return defaultInfo;

        var (culture, formats)= Fiber.GetCulture(null, formatProvider?.GetFormat<CultureInfo>());
        return formats?.GetFormat(typeof(TFormatInfo)) as TFormatInfo;
    }

    public static DateTimeKind GetDateTimeKind(this IFormatProvider? formatProvider, DateTimeKind unspecified = DateTimeKind.Unspecified)
    {
        // A null provider is replaced with Fiber.CurrentCulture. If no TimeZoneFormatInfo is found
        // either way, the unspecified argument is returned.
        formatProvider ??= Fiber.CurrentCulture;
        return formatProvider.GetFormatWithDefault<TimeZoneFormatInfo>()?.DateTimeKind ?? unspecified;
    }
}
