using System;
using System.Linq;
using GalrozaOne.Utility;

namespace GalrozaOne.Convert;
/// <summary>
/// A bunch of simple converters
/// </summary>
public static partial class Converters
{
    /// <summary>
    /// A converter from string[] to string
    /// </summary>
    public static readonly IPairConverter StringArrayToString =
        new InlinePairConverter<string[], string>(a => string.Join(Environment.NewLine, a));

    /// <summary>
    /// A converter from string to string[]
    /// </summary>
    public static readonly IPairConverter StringToStringArray =
    new InlinePairConverter<string, string[]>(a => a.Split(Environment.NewLine).ToArray());

    /// <summary>
    /// Converters from/to string to/from string[]
    /// </summary>
    public static readonly IPairConverter[] StringArrayXString =
        [StringArrayToString, StringToStringArray];

    /// <summary>
    /// A converter from strings (array or IEnumerable) to string
    /// </summary>
    public static readonly IConverter StringsToString =
        new EnumerableToStringConverter();

    /// <summary>
    /// A converter from string to strings (array or IEnumerable)
    /// </summary>
    public static readonly IConverter StringToStrings =
        new StringCollectionConverter();

    /// <summary>
    /// Converters from/to string to/from string[]
    /// </summary>
    public static readonly IConverter[] StringsXString =
        [StringsToString, StringToStrings];

    /// <summary>
    /// A converter from URI to string
    /// </summary>
    public static readonly IPairConverter UriToString =
        new InlinePairConverter<Uri, string>(a => a.ToString());

    /// <summary>
    /// A converter from string to Uri
    /// </summary>
    public static readonly IPairConverter StringToUri =
        new InlinePairConverter<string, Uri>(a => new Uri(a, UriKind.RelativeOrAbsolute));

    /// <summary>
    /// Converters from/to URI to/from string
    /// </summary>
    public static readonly IPairConverter[] UriXString =
        [UriToString, StringToUri];

    /// <summary>
    /// A converter from TimeSpan to string
    /// </summary>
    public static readonly IPairConverter TimeSpanToString =
        new InlinePairConverter<TimeSpan, string>(a => a.ToString());

    /// <summary>
    /// A converter from string to TimeSpan
    /// </summary>
    public static readonly IPairConverter StringToTimeSpan =
        new InlinePairConverter<string, TimeSpan>(TimeSpan.Parse);

    /// <summary>
    /// Converters from/to TimeSpan to/from string
    /// </summary>
    public static readonly IPairConverter[] TimeSpanXString =
        [TimeSpanToString, StringToTimeSpan];

    /// <summary>
    /// A converter from DateTime to Iso (8601) string
    /// </summary>
    public static readonly IPairConverter DateTimeToIsoString =
        new InlinePairConverter<DateTime, string>(a => a.ToIsoString());

    /// <summary>
    /// A converter from Iso (8601) string to DateTime
    /// </summary>
    public static readonly IPairConverter IsoStringToDateTime =
        new InlinePairConverter<string, DateTime>(a =>
        {
            // TryParseIso reports failure as a null result rather than by throwing, so the
            // converter turns that null into a FormatException itself.
            var parseIso = DateTimeUtility.TryParseIso(a);
            // A null result means the text is not accepted ISO 8601. Returning the default
            // DateTime here would hand callers a real-looking date, so the converter throws
            // instead.
            if (!parseIso.HasValue)
                throw new FormatException();
            // HasValue was checked just above, so GetValueOrDefault always returns the parsed
            // value here and never the default.
            return parseIso.GetValueOrDefault();
        });

    /// <summary>
    /// A converter from DateTimeOffset to Iso (8601) string
    /// </summary>
    public static readonly IPairConverter DateTimeOffsetToIsoString =
        new InlinePairConverter<DateTimeOffset, string>(a => a.ToIsoString());

    /// <summary>
    /// A converter from Iso (8601) string to DateTimeOffset
    /// </summary>
    public static readonly IPairConverter IsoStringToDateTimeOffset =
        new InlinePairConverter<string, DateTimeOffset>(a =>
        {
            // This mirrors the DateTime converter, but it parses into a DateTimeOffset, so the
            // offset carried in the text is kept in the result.
            var parseIso = DateTimeOffsetUtility.TryParseIso(a);
            // When the text does not parse, the converter throws a FormatException, the same
            // failure a caller gets from the DateTime converter above.
            if (!parseIso.HasValue)
                throw new FormatException();
            // HasValue was checked just above, so the parsed offset is returned as is and the
            // default value is never reached.
            return parseIso.GetValueOrDefault();
        });

    /// <summary>
    /// Converters from/to DateTime to/from Iso (8601) string
    /// </summary>
    public static readonly IPairConverter[] DateTimeXIsoString =
        [DateTimeToIsoString, IsoStringToDateTime];

    /// <summary>
    /// Converters from/to DateTimeOffset to/from Iso (8601) string
    /// </summary>
    public static readonly IPairConverter[] DateTimeOffsetXIsoString =
        [DateTimeOffsetToIsoString, IsoStringToDateTimeOffset];

    /// <summary>
    /// A converter from Enum to everything (same as <see cref="FromEnumConverter"/>)
    /// </summary>
    public static readonly IConverter EnumToAny =
        new FromEnumConverter();

    /// <summary>
    /// A converter from something to Enum (same as <see cref="ToEnumConverter"/>)
    /// </summary>
    public static readonly IConverter AnyToEnum =
        new ToEnumConverter();

    /// <summary>
    /// Converters from/to Enum to/from anything
    /// </summary>
    public static readonly IConverter[] EnumXAny =
        [EnumToAny, AnyToEnum];

    /// <summary>
    /// A converter from Guid to string
    /// </summary>
    public static readonly IPairConverter GuidToString =
        new InlinePairConverter<Guid, string>(a=>a.ToString());

    /// <summary>
    /// A converter from string to Guid
    /// </summary>
    public static readonly IPairConverter StringToGuid =
        new InlinePairConverter<string, Guid>(Guid.Parse);

    /// <summary>
    /// Converters from/to string to/from Guid
    /// </summary>
    public static readonly IPairConverter[] GuidXString =
        [GuidToString, StringToGuid];
}
