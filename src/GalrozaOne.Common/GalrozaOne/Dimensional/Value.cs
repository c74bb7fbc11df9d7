using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using GalrozaOne.Cache;
using GalrozaOne.Collections;
using GalrozaOne.Globalization;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;

#nullable enable

namespace GalrozaOne.Dimensional;

/// <summary>
/// Represents a value with an optional dimension.
/// </summary>
/// <seealso cref="IFormattable" />
public abstract class Value : IFormattable, IEquatable<Value>
{
    /// <summary>
    /// Value serialization key.
    /// </summary>
    protected const string ValueKey = nameof(Value);

    /// <summary>
    /// Separator between value and dimensions.
    /// </summary>
    public const string DimensionsSeparator = "\u00A0";
    /// <summary>
    /// Divide operator separator.
    /// </summary>
    public const string DivideSeparator = "/";
    /// <summary>
    /// Dimension separator.
    /// </summary>
    /// <remarks>
    /// Should not be used, exposed for extension reasons.
    /// </remarks>
    public const string DimensionSeparator = ".";

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public abstract object RawValue { get; }

    /// <summary>
    /// Gets the string value.
    /// </summary>
    /// <value>
    /// The string value.
    /// </value>
    public abstract string StringValue { get; }

    /// <summary>
    /// The dimensions.
    /// </summary>
    readonly ImmutableDictionary<Dimension, int> _dimensions;

    /// <summary>
    /// Equal dimension dictionaries share one cached instance, compared by content. This holds up
    /// to 100 entries, so values with the same dimensions can reuse a single dictionary.
    /// </summary>
    private static readonly ICache<ImmutableDictionary<Dimension, int>, ImmutableDictionary<Dimension, int>> DimensionDictionaryCache
        = new MemoryCache<ImmutableDictionary<Dimension, int>, ImmutableDictionary<Dimension, int>>(100, true,
            DictionaryEqualityComparer<Dimension, int>.Default);

    /// <summary>
    /// Gets the dimensions.
    /// </summary>
    /// <value>
    /// The dimensions.
    /// </value>
    public IEnumerable<KeyValuePair<Dimension, int>> Dimensions => _dimensions;

    /// <summary>
    /// Gets the sorted dimensions.
    /// </summary>
    protected IEnumerable<KeyValuePair<Dimension, int>> SortedDimensions => _dimensions.OrderByDescending(a => a.Value);

    /// <summary>
    /// Caches the specified dimension dictionary.
    /// </summary>
    /// <param name="d">The dimension dictionary.</param>
    /// <returns></returns>
    private static ImmutableDictionary<Dimension, int> Cache(ImmutableDictionary<Dimension, int> d)
        => DimensionDictionaryCache.Get(d, k => k);

    /// <summary>
    /// Tries the cast to the specific type TValue, returns null on failure.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="constructorArguments">The constructor arguments.</param>
    /// <returns></returns>
    public TValue? TryCast<TValue>(params object[] constructorArguments) where TValue : Value
        => (TValue?)TryCast(typeof(TValue), constructorArguments);

    /// <summary>
    /// Tries the cast to the specific type TValue, returns null on failure.
    /// </summary>
    /// <param name="type">The type of the value.</param>
    /// <param name="constructorArguments">The constructor arguments.</param>
    /// <returns></returns>
    public object? TryCast(Type type, params object[] constructorArguments)
    {
        // An instance that already has the requested type is returned as is, without constructing
        // anything.
        if (type.IsAssignableFrom(GetType()))
            return this;
        try
        {
            // The target type must have a constructor that takes the raw value first, followed by
            // the extra arguments in order.
            var args = new object[constructorArguments.Length + 1];
            args[0] = RawValue;
            Array.Copy(constructorArguments, 0, args, 1, constructorArguments.Length);
            // Any failure, whether there is no matching constructor or the constructor throws,
            // ends as null rather than an exception.
            return Activator.CreateInstance(type, args);
        }
        catch
        {
            // ignored
        }

        return null;
    }

    /// <summary>
    /// Casts the specific type TValue, throws InvalidCastException on failure.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="constructorArguments">The constructor arguments.</param>
    /// <returns></returns>
    public TValue Cast<TValue>(params object?[]? constructorArguments) where TValue : Value
    {
        var result = (TValue?)TryCast(typeof(TValue), constructorArguments);
        if (result == null)
            throw new InvalidCastException($"Can not cast {RawValue} to {typeof(TValue)}");
        return result;
    }

    /// <summary>
    /// Checks that the dimensions of 2 quantities are equal
    /// </summary>
    /// <param name="a">First value.</param>
    /// <param name="b">The value to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the object is equal.
    /// </returns>
    public static bool DimensionsEquals(Value a, Value b)
    {
        // Comparing the counts first, then looking up each key of a, is enough for equality
        // because neither dictionary holds duplicate keys.
        if (a._dimensions.Count != b._dimensions.Count)
            return false;
        foreach (var dimension in a._dimensions)
        {
            if (!b._dimensions.TryGetValue(dimension.Key, out var bValue) ||
                dimension.Value != bValue)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Value"/> class.
    /// </summary>
    /// <param name="dimensions">The dimensions.</param>
    protected Value(IEnumerable<KeyValuePair<Dimension, int>>? dimensions)
        => _dimensions = dimensions?
                .Where(a => a.Value != 0)
                .ToImmutableDictionary(a => a.Key, a => a.Value)
                .Apply(Cache)
            ?? ImmutableDictionary<Dimension, int>.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="Value"/> class.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    protected Value(Dimension? dimension)
        => _dimensions = string.IsNullOrEmpty(dimension?.Name)
            ? ImmutableDictionary<Dimension, int>.Empty
            : ImmutableDictionary.CreateRange(new[] { new KeyValuePair<Dimension, int>(dimension, 1) }).Apply(Cache);

    /// <summary>
    /// Returns a string that respects the formatProvider and unit localizer.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="formatProvider">The format provider.</param>
    /// <param name="unitLocalizer">The unit localizer.</param>
    /// <returns></returns>
    public abstract string ToString(string? format, IFormatProvider? formatProvider, Func<string, string>? unitLocalizer);

    /// <summary>
    /// Returns a string that respects the formatProvider.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="formatProvider">The format provider.</param>
    /// <returns></returns>
    public string ToString(string? format, IFormatProvider? formatProvider)
        => ToString(format, formatProvider, null);

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
        => ToString(null, GalrozaOne.Threading.Fiber.CurrentUICulture);

    /// <summary>
    /// Returns a literal suffix that could be parsed by <see cref="FromString(string, string?)"/>.
    /// </summary>
    /// <returns></returns>
    public string ToLiteral()
        => ToString("-", CultureInfo.InvariantCulture);

    /// <summary>
    /// Gets a dimension string using the specified values.
    /// </summary>
    /// <param name="formatProvider">Format provider.</param>
    /// <param name="quantity">Whether to use short quantity, or default.</param>
    /// <param name="shortLabel">Whether to use short label, or default.</param>
    /// <param name="quantityLocalizer">The quantity localizer.</param>
    /// <returns></returns>
    [CanBeNull]
    public string GetDimension(IFormatProvider? formatProvider, bool? quantity = null, bool? shortLabel = null, Func<string, string?>? quantityLocalizer = null)
    {
        // Read materializes the filtered sequence once, so it can be counted and enumerated again
        // without repeating the query.
        var compressedDimensions = Dimensions
            .Where(a => a.Value != 0)
            .Read();
        if (compressedDimensions.Count == 0)
            return null;
        // A "/" form is used only when at most one dimension has a negative exponent. With two or
        // more, every negative exponent is written as a superscript, which avoids an ambiguous
        // "a/b/c".
        var isNotEmpty = compressedDimensions.Count(a => a.Value < 0) < 2;

        string GetDimension(KeyValuePair<Dimension, int> a, int i)
            => GetDimensionLiteral(a, i > 0 && isNotEmpty, formatProvider, quantityLocalizer, quantity, shortLabel);

        var dimensions = compressedDimensions
            .OrderByDescending(a => a.Value)
            .SelectIndex(GetDimension)
            .Read();
        // Every fragment begins with "." or "/". Only one leading "." is trimmed, so "m.s⁻¹" comes
        // out rather than ".m.s⁻¹".
        return string.Join("", dimensions).TrimStartOnce(DimensionSeparator, StringComparison.Ordinal);
    }

    private static string? GetDimensionLiteral(KeyValuePair<Dimension, int> absDimension, bool dividerAllowed, IFormatProvider formatProvider, Func<string, string?>? quantityLocalizer, bool? quantity, bool? shortLabel)
    {
        var unitLabel = absDimension.Key.Name;
        if (quantityLocalizer != null)
            unitLabel = quantityLocalizer(absDimension.Key.Name);
        else
        {
            var unitsTranslator = formatProvider.AsService<UnitTranslatorFormatInfo>();
            if (unitsTranslator != null)
            {
                var culture = formatProvider.GetFormat<CultureInfo>();
                unitLabel = unitsTranslator.GetUnit(unitLabel, culture, quantity, shortLabel);
            }
        }

        // A localizer or translator that returns null for a unit drops that dimension from the
        // text entirely.
        if (unitLabel == null)
            return "";
        var exponent = absDimension.Value;
        if (exponent == 1)
            // normal dimension
            return DimensionSeparator + unitLabel;
        // This branch is reached only when dividers are allowed, which means the dimension is not
        // first and at most one exponent is negative.
        if (exponent == -1 && dividerAllowed)
            // a div /unit/
            return DivideSeparator + unitLabel;
        // unit² or unit³
        return DimensionSeparator + unitLabel + exponent.ToExponentString();
    }

    /// <summary>
    /// Gets the unit suffix.
    /// </summary>
    /// <param name="formatProvider">Format provider.</param>
    /// <param name="quantity">Whether to use short quantity, or default.</param>
    /// <param name="shortLabel">Whether to use short label, or default.</param>
    /// <param name="unitLocalizer">Unit localizer.</param>
    /// <returns></returns>
    protected string GetLiteralUnitSuffix(IFormatProvider? formatProvider, bool? quantity = null, bool? shortLabel = null, Func<string, string>? unitLocalizer = null)
    {
        var dimensions = GetDimension(formatProvider, quantity, shortLabel, unitLocalizer);
        // A dimensionless value gets no suffix at all, not even the separator.
        return dimensions.IsNullOrEmpty() ? "" : DimensionsSeparator + dimensions;
    }

    /// <summary>
    /// Gets the literal value and dimensions.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    protected static (string value, string? dimensions) GetLiteralValueAndDimensions(string s)
    {
        // The last non-breaking space is used, so any such space inside the value part stays with
        // the value. Input without one has no dimensions.
        var i = s.LastIndexOf(DimensionsSeparator, StringComparison.Ordinal);
        if (i < 0)
            return (s, null);
        return (s[..i], s[(i + DimensionsSeparator.Length)..]);
    }

    /// <summary>
    /// Converts dimensions part of a literal value to an object.
    /// </summary>
    /// <param name="s">The literal dimensions string.</param>
    /// <returns></returns>
    public static IEnumerable<KeyValuePair<Dimension, int>> FromLiteralDimensions(string s)
    {
        var str = s;
        if (string.IsNullOrEmpty(str))
            yield break;
        var isDivide = false;
        var startIndex = 0;
        while (true)
        {
            var (dimension, separator, nextIndex) = GetDimensionSeparatorIndex(str, startIndex);

            // A character belongs to the exponent once it is a superscript digit or the
            // superscript minus, so "m²" splits into "m" and an exponent of 2, while "s⁻¹" splits
            // into "s" and -1.
            var exponentIndex = dimension.IndexOf(a => "⁰¹²³⁴⁵⁶⁷⁸⁹".Contains(a) || a == '⁻');
            // A part without an exponent gets -1 only when the separator before it was "/", so
            // "m/s" reads as m¹ and s⁻¹. An explicit exponent is taken as written and ignores any
            // preceding "/".
            if (exponentIndex == null)
                yield return new(new Dimension(dimension), isDivide ? -1 : 1);
            else
                yield return new(
                    new Dimension(dimension[..exponentIndex.Value]),
                    dimension[exponentIndex.Value..].FromExponentString());
            if (nextIndex == null)
                yield break;
            isDivide = separator == DivideSeparator;
            // Parsing resumes just past the separator. The separator is non-null here because a
            // next index was found.
            startIndex = nextIndex.Value + separator!.Length;
        }
    }

    private static (string Part, string? Separator, int? Index) GetDimensionSeparatorIndex(string str, int startIndex)
    {
        var next = str.IndexOfAny(new[] { DimensionSeparator, DivideSeparator }, startIndex, out var separator);
        string part;
        try
        {
            part = next == null ? str[startIndex..] : str[startIndex..next.Value];
        }
        catch (Exception ex)
        {
            // An invalid range while slicing is reported as a FormatException about the whole
            // input.
            throw new FormatException($"“{str}” is invalid", ex);
        }

        return (part, separator, next);
    }

    /// <summary>
    /// Returns the dimension value.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    /// <returns></returns>
    public int GetDimension(Dimension dimension)
        => _dimensions.TryGetValue(dimension, out var i) ? i : 0;

    #region Parsing

    /// <summary>
    /// Parse a value from string, using standard decimal number parsing, followed by {space} followed by dimensions, unit separated by '.', exposant by '²' etc.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    /// <exception cref="FormatException">Unknown format for a Value</exception>
    public static Value FromString(string s)
        => (Value?)DecimalValue.TryParse(s) ??
            LiteralValue.TryParse(s) ??
            throw new FormatException("Unknown format for a Value");

    /// <summary>
    /// Converts string parts to value.
    /// </summary>
    /// <param name="literalValue">The literal value (without dimensions).</param>
    /// <param name="literalDimension">The literal dimension(s).</param>
    /// <returns></returns>
    /// <exception cref="FormatException">Unknown format for a Value</exception>
    public static Value FromString(string literalValue, string? literalDimension)
        => (Value?)DecimalValue.TryParse(literalValue, literalDimension) ??
            LiteralValue.TryParse(literalValue, literalDimension) ??
            throw new FormatException("Unknown format for a Value");

    /// <summary>
    /// Converts to a value dimension pair.
    /// </summary>
    /// <returns></returns>
    public (object value, string dimensions) ToValueDimensionsString(IFormatProvider? formatProvider = null)
        => (RawValue, GetDimension(formatProvider));

    /// <summary>
    /// Converts a value dimension pair to a value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="dimensions">The dimensions.</param>
    /// <returns></returns>
    /// <exception cref="FormatException">Unknown format for a Value</exception>
    public static Value FromValueDimensions(object value, string dimensions)
        => (Value?)DecimalValue.TryParse(value, dimensions) ??
            LiteralValue.TryParse(value, dimensions) ??
            throw new FormatException("Unknown format for a Value");
    #endregion

    #region Overrides

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
    /// </returns>
    public bool Equals(Value? other)
    {
        if (other == null)
            return false;
        // Values are equal only when both the raw value and every dimension exponent match. "1 m"
        // differs from "1 s".
        return
            RawValue.SafeEquals(other.RawValue) &&
            DimensionsEquals(this, other);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    ///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
        => Equals(obj as Value);

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
        => RawValue.GetSafeHashCode() ^ SortedDimensions.Aggregate(0, (a, b) => a.RotateLeft(1) ^ b.Key.GetHashCode());
    #endregion
}
