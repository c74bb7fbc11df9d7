/*
 * Builds pair converters on top of IConvertible. The generic overload yields one converter per
 * primitive target for a source type known at compile time. The Type-based overload does the same
 * for a source type known only at run time. GetKnownConverters feeds a fixed list of primitive
 * types through the Type-based overload to build a cross-conversion table. Each conversion passes
 * the optional format provider to the IConvertible call, so culture can affect how numbers, dates
 * and strings are parsed and formatted. All three methods are lazy iterators, so no converter is
 * built until a caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Convert;

/// <summary>
/// A bunch of simple converters
/// </summary>
public static partial class Converters
{
    /// <summary>
    /// Gets the converters.
    /// </summary>
    /// <typeparam name="TConvertible">The type of the convertible.</typeparam>
    /// <param name="formatProvider">The format provider.</param>
    /// <returns></returns>
    public static IEnumerable<IPairConverter> GetConverters<TConvertible>(IFormatProvider? formatProvider = default)
        where TConvertible:IConvertible
    {
        // Each lambda captures formatProvider and calls the matching IConvertible method when the
        // conversion runs. Failures such as InvalidCastException or OverflowException come from
        // that call and are not caught here.
        yield return new InlinePairConverter<TConvertible, bool>(a => a.ToBoolean(formatProvider));
        yield return new InlinePairConverter<TConvertible, byte>(a => a.ToByte(formatProvider));
        yield return new InlinePairConverter<TConvertible, sbyte>(a => a.ToSByte(formatProvider));
        yield return new InlinePairConverter<TConvertible, char>(a => a.ToChar(formatProvider));
        yield return new InlinePairConverter<TConvertible, DateTime>(a => a.ToDateTime(formatProvider));
        yield return new InlinePairConverter<TConvertible, decimal>(a => a.ToDecimal(formatProvider));
        yield return new InlinePairConverter<TConvertible, double>(a => a.ToDouble(formatProvider));
        yield return new InlinePairConverter<TConvertible, float>(a => a.ToSingle(formatProvider));
        yield return new InlinePairConverter<TConvertible, short>(a => a.ToInt16(formatProvider));
        yield return new InlinePairConverter<TConvertible, ushort>(a => a.ToUInt16(formatProvider));
        yield return new InlinePairConverter<TConvertible, int>(a => a.ToInt32(formatProvider));
        yield return new InlinePairConverter<TConvertible, uint>(a => a.ToUInt32(formatProvider));
        yield return new InlinePairConverter<TConvertible, long>(a => a.ToInt64(formatProvider));
        yield return new InlinePairConverter<TConvertible, ulong>(a => a.ToUInt64(formatProvider));
        yield return new InlinePairConverter<TConvertible, string>(a => a.ToString(formatProvider));
    }

    /// <summary>
    /// Gets the converters.
    /// </summary>
    /// <param name="convertibleType">Type of the convertible.</param>
    /// <param name="formatProvider">The format provider.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static IEnumerable<IPairConverter> GetConverters(Type convertibleType, IFormatProvider? formatProvider = default)
    {
        // This method is an iterator, so the check runs on the first MoveNext and not when the
        // method is called: passing a non-IConvertible type throws ArgumentException only once the
        // result is enumerated.
        if (!typeof(IConvertible).IsAssignableFrom(convertibleType))
            throw new ArgumentException();
        // The value arrives as object and is cast to IConvertible before the call. Unlike the
        // generic overload, this list has no DateTime target, so nothing built from it converts
        // into DateTime.
        yield return new InlinePairConverter<bool>(a => ((IConvertible)a).ToBoolean(formatProvider), convertibleType);
        yield return new InlinePairConverter<byte>(a => ((IConvertible)a).ToByte(formatProvider), convertibleType);
        yield return new InlinePairConverter<sbyte>(a => ((IConvertible)a).ToSByte(formatProvider), convertibleType);
        yield return new InlinePairConverter<char>(a => ((IConvertible)a).ToChar(formatProvider), convertibleType);
        yield return new InlinePairConverter<decimal>(a => ((IConvertible)a).ToDecimal(formatProvider), convertibleType);
        yield return new InlinePairConverter<double>(a => ((IConvertible)a).ToDouble(formatProvider), convertibleType);
        yield return new InlinePairConverter<float>(a => ((IConvertible)a).ToSingle(formatProvider), convertibleType);
        yield return new InlinePairConverter<short>(a => ((IConvertible)a).ToInt16(formatProvider), convertibleType);
        yield return new InlinePairConverter<ushort>(a => ((IConvertible)a).ToUInt16(formatProvider), convertibleType);
        yield return new InlinePairConverter<int>(a => ((IConvertible)a).ToInt32(formatProvider), convertibleType);
        yield return new InlinePairConverter<uint>(a => ((IConvertible)a).ToUInt32(formatProvider), convertibleType);
        yield return new InlinePairConverter<long>(a => ((IConvertible)a).ToInt64(formatProvider), convertibleType);
        yield return new InlinePairConverter<ulong>(a => ((IConvertible)a).ToUInt64(formatProvider), convertibleType);
        yield return new InlinePairConverter<string>(a => ((IConvertible)a).ToString(formatProvider), convertibleType);
    }

    /// <summary>
    /// Gets all known convertible types w.r.t. format provider.
    /// </summary>
    /// <param name="formatProvider">The format provider.</param>
    /// <returns></returns>
    public static IEnumerable<IPairConverter> GetKnownConverters(IFormatProvider? formatProvider = default)
    {
        // With 15 source types and 14 targets each, this yields 210 converters before filtering.
        // The Where then drops pairs whose source and target match, such as int to int, so callers
        // never receive identity conversions.
        var converters =
            new[]
            {
                typeof(bool),
                typeof(sbyte),
                typeof(byte),
                typeof(short),
                typeof(ushort),
                typeof(int),
                typeof(uint),
                typeof(long),
                typeof(ulong),
                typeof(float),
                typeof(double),
                typeof(decimal),
                typeof(DateTime),
                typeof(char),
                typeof(string)
            }.SelectMany(a => GetConverters(a, formatProvider)).Where(a => a.SourceType != a.TargetType);
        // Union adds a bool-to-string converter that writes lowercase "true" or "false", whereas
        // bool's IConvertible ToString gives "True" or "False". Union also removes duplicates from
        // the whole sequence, and whether it keeps both bool-to-string converters depends on the
        // equality InlinePairConverter uses.
        return converters
            .Union(new[] { new InlinePairConverter<bool, string>(a => a ? "true" : "false") });
    }

}
