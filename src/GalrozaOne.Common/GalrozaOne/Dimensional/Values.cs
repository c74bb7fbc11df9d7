/*
 * Parses a key=value literal, or a bare value, into a key/value pair whose value comes from
 * AnyValue.FromString, and writes pairs back as literals. A bare value gets DefaultValueKey as its
 * key, and ToLiteral drops that key again, so the two directions mirror each other.
 */
using GalrozaOne.Utility;
namespace GalrozaOne.Dimensional;
public static class Values
{
    public const string DefaultValueKey = "";
    public const string CommentValueKey = ".comment";
    public const string NamedDimensionSeparator = "=";

    /// <summary>
    /// Converts from literal value.
    /// A named value can be provided: parameter=value.
    /// Else, noted value is empty ("" dimension)
    /// </summary>
    /// <param name="namedLiteralValue">The named literal value.</param>
    /// <exception cref="System.FormatException"></exception>
    public static KeyValuePair<string, AnyValue> FromLiteralValue(string namedLiteralValue)
    {
        // Only the first separator splits: "width=10" has index 5, giving "width" and "10", while
        // "a=b=c" gives key "a" and value text "b=c".
        var index = namedLiteralValue.IndexOf(NamedDimensionSeparator, StringComparison.OrdinalIgnoreCase);
        return index < 0
            ? FromLiteralValueArray(namedLiteralValue.ToSingleton())
            : FromLiteralValueArray([namedLiteralValue.Substring(0, index), namedLiteralValue.Substring(index + 1)]);
    }

    private static KeyValuePair<string, AnyValue> FromLiteralValueArray(string[] literalValueArray)
        => literalValueArray switch
        {
            [var v] => new KeyValuePair<string, AnyValue>(DefaultValueKey, AnyValue.FromString(v)),
            [var k, var v] => new KeyValuePair<string, AnyValue>(k, AnyValue.FromString(v)),
            _ => throw new FormatException()
        };

    public static string ToLiteral(this KeyValuePair<string, AnyValue> keyValuePair)
    {
        return keyValuePair.Key == DefaultValueKey
            ? keyValuePair.Value.ToLiteral()
            : $"{keyValuePair.Key}{Values.NamedDimensionSeparator}{keyValuePair.Value.ToLiteral()}";
    }

    /// <summary>
    /// Yields the key and the value literal as separate strings, or only the value literal for the
    /// default key.
    /// </summary>
    public static IEnumerable<string> ToLiteral3(this KeyValuePair<string, AnyValue> keyValuePair)
    {
        if (keyValuePair.Key != DefaultValueKey)
            yield return keyValuePair.Key;
        yield return keyValuePair.Value.ToLiteral();
    }
}
