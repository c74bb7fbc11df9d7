using System;
using System.Collections.Generic;
using GalrozaOne.Convert;

/// <summary>
/// String collection converter
/// Used for strings containing new lines (read: single configuration strings)
/// </summary>
internal sealed class StringCollectionConverter : IConverter
{
    /// <summary>
    /// Applies only when the target is a string sequence and the source can first be turned into a
    /// string.
    /// </summary>
    bool IConverter.CanConvert(object o, Type from, Type to, MultiConverter multiConverter)
        => typeof(IEnumerable<string>).IsAssignableFrom(to) && multiConverter.TryConvertToString(o, from, out var _);

    object IConverter.Convert(object o, Type from, Type to, MultiConverter multiConverter)
    {
        multiConverter.TryConvertToString(o, from, out var s);
        // Lines are split on the platform newline keeping empty entries, so an empty string gives
        // one empty item.
        return s.Split(Environment.NewLine, StringSplitOptions.None).ConvertCollection(to);
    }
}
