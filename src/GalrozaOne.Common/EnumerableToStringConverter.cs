using System;
using System.Collections;
using System.Collections.Generic;
using GalrozaOne.Convert;

/// <summary>
/// Converts a sequence of strings to a single text, one item per line.
/// </summary>
internal sealed class EnumerableToStringConverter : IConverter
{
    /// <summary>
    /// Only the declared source type is checked, so any sequence of strings qualifies, including
    /// arrays and lists.
    /// </summary>
    bool IConverter.CanConvert(object value, Type sourceType, Type targetType, MultiConverter multiConverter)
    {
        return typeof(IEnumerable<string>).IsAssignableFrom(sourceType);
    }

    object IConverter.Convert(object value, Type sourceType, Type targetType, MultiConverter multiConverter)
    {
        // The joined text is passed on to the converter so the target type need not be string
        // itself; if that conversion fails, an exception is thrown.
        if (!multiConverter.TryConvert<string>(string.Join(Environment.NewLine, ConvertItems(value, multiConverter)), targetType, out var converted))
            throw new InvalidCastException($"Cannot convert {sourceType} to {targetType}.");
        return converted;
    }

    /// <summary>
    /// Converts each item of the source to its string form.
    /// </summary>
    /// <param name="source">The source sequence.</param>
    /// <param name="multiConverter">The converter used for items.</param>
    /// <returns>The converted items</returns>
    private static IEnumerable<string> ConvertItems(object source, MultiConverter multiConverter)
    {
        foreach (var item in (IEnumerable)source)
        {
            // Each item is converted by its runtime type, so a null item would throw here before
            // conversion.
            multiConverter.TryConvertToString(item, item.GetType(), out var text);
            yield return text;
        }
    }
}
