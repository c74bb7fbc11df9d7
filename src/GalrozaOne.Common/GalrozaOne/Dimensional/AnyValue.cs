using System.Collections.Immutable;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using GalrozaOne.Cache;
using GalrozaOne.Collections;
using GalrozaOne.Globalization;
using GalrozaOne.MetaAssembly.Utility;

using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Dimensional;

/// <summary>
/// Numeric value
/// </summary>
[DataContract (Name = "AnyValue")]
public abstract class AnyValue : IFormattable
{
    /// <summary>
    /// The dimensions separator, when converting to string
    /// </summary>
    public const string DimensionsSeparator = "\u00a0";

    /// <summary>
    /// The 'divide' separator
    /// </summary>
    public const string DivideSeparator = "/";

    /// <summary>
    /// The 'dimension' separator
    /// </summary>
    public const string DimensionSeparator = ".";

    /// <summary>
    /// Dimensions
    /// </summary>
    private readonly ImmutableDictionary<Dimension, int> dimensionExponents;

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public abstract object RawValue { get; }

    /// <summary>
    /// Gets or sets the dimensions.
    /// </summary>
    /// <value>
    /// The dimensions.
    /// </value>
    public ImmutableDictionary<Dimension, int> Dimensions { get => dimensionExponents; init => dimensionExponents = value; }

    /// <summary>
    /// Gets the string value: the decimal point separator is ALWAYS a dot (regardless of culture)
    /// </summary>
    /// <value>
    /// The string value.
    /// </value>
    public abstract string StringValue { get; }

    /// <summary>
    /// The dimensions pool
    /// </summary>
    protected static readonly ICache<ImmutableDictionary<Dimension, int>, ImmutableDictionary<Dimension, int>> DimensionsPool =
        new MemoryCache<ImmutableDictionary<Dimension, int>, ImmutableDictionary<Dimension, int>>(100, true,
            DictionaryEqualityComparer<Dimension, int>.Default);

    /// <summary>
    /// Dictionary of types, keyed with their name
    /// Will be automatically populated: classes with <see cref="DimensionPropertiesAttribute"/> will be automatically retrieved
    /// </summary>
    private static volatile Dictionary<string, Type>? dimensionTypeCache;

    private static readonly object DimensionTypeLock = new();

    /// <summary>
    /// Loads all dimensioned types and return them in a dictionary
    /// </summary>
    private static IReadOnlyDictionary<string, Type> GetDimensionTypes()
    {
        // The dictionary is built on first use and then reused. After that it is kept up to date
        // by the assembly load handler.
        var types = dimensionTypeCache;
        if (types == null)
        {
            lock (DimensionTypeLock)
            {
                types = dimensionTypeCache;
                if (types == null)
                {
                    types = BuildDimensionTypes();
                    dimensionTypeCache = types;
                }
            }
        }
        return types;
    }

    private static Dictionary<string, Type> BuildDimensionTypes()
    {
        // Types are keyed by their DimensionPropertiesAttribute name. ToDictionary throws if two
        // assemblies loaded at this point register the same name.
        var types = AppDomainUtility.GetLoadableAssemblies(AppDomain.CurrentDomain)
            .SelectMany(GetAssemblyDimensionTypes)
            .ToDictionary(a => a.Name, a => a.Type);
        // Assemblies loaded later are scanned as they arrive, and a name that is already present
        // is replaced by the newer type.
        AppDomain.CurrentDomain.AssemblyLoad += (_, args) =>
        {
            var added = GetAssemblyDimensionTypes(args.LoadedAssembly).ToList();
            lock (DimensionTypeLock)
            {
                var updated = new Dictionary<string, Type>(dimensionTypeCache ?? types);
                foreach (var (name, type) in added)
                    updated[name] = type;
                dimensionTypeCache = updated;
            }
        };

        return types;
    }

    /// <summary>
    /// Gets the exported types from an assembly
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns>Dimensioned types</returns>
    private static IEnumerable<(string Name, Type Type)> GetAssemblyDimensionTypes(Assembly assembly)
    {
        return assembly.SafeGetTypes().Select(t => new { Type = t, Attribute = t.GetCustomAttribute<DimensionPropertiesAttribute>() })
            .Where(a => a.Attribute != null)
            .Select(a => (a.Attribute!.Name, a.Type));
    }

    /// <summary>
    /// Parses a string to return dimensions
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns>Dimensions</returns>
    /// <exception cref="System.FormatException"></exception>
    public static IEnumerable<KeyValuePair<Dimension, int>> FromLiteralDimensions(string s)
    {
        // A null or empty string gives no dimensions rather than an error.
        if (s.IsNullOrEmpty())
            yield break;
        bool isNegativeRole = false;
        var index = 0;
        while (true)
        {
            var dimNextDimIndexSep = SplitDimensionToken(s, index);
            var literalName = dimNextDimIndexSep.Literal;
            var nextSep = dimNextDimIndexSep.NextSeparator;
            var nextSepIndex = dimNextDimIndexSep.NextIndex;

            // The literal is split at the first exponent character, superscript digit or
            // superscript minus. Everything before it is the unit name and everything from it
            // onward is the exponent. For example, "s⁻²" gives s with exponent -2.
            var lastExponentIndex = literalName.IndexOf(l => "⁰¹²³⁴⁵⁶⁷⁸⁹".Contains(l) || l == '⁻');
            // A unit with no written exponent gets 1, or -1 if it came right after "/". A written
            // exponent is used as is and is never negated by a preceding "/".
            if (lastExponentIndex == null)
                yield return new(new(literalName), isNegativeRole ? -1 : 1);
            else
                yield return new(new(literalName[..lastExponentIndex.Value]),
                    literalName[lastExponentIndex.Value..].FromExponentString());

            if (nextSepIndex == null)
                yield break;

            // The "/" applies only to the unit right after it. The next "." resets it, so "m/s.kg"
            // gives m:1, s:-1, kg:1.
            isNegativeRole = nextSep == DivideSeparator;
            // Parsing goes on just past the separator that was found, using its length.
            index = nextSepIndex.Value + //
                nextSep!.Length;
        }
    }


    /// <summary>
    /// Gets a string representation of the current dimensions, suitable for displaying (not for parsing: use ToLiteralDimensions instead)
    /// </summary>
    /// <param name="formatProvider">The format provider.</param>
    /// <param name="quantity">if set to <c>true</c> the dimension forms a quantity (eg length, mass, money); otherwise it forms an intensity value (eg. density, speed).</param>
    /// <param name="shortLabel">if set to <c>true</c> short labels are provided (meaning 'g' for 'gramm'). If <c>null</c>, no unit is displayed.</param>
    /// <param name="quantityLocalizer">The quantity localizer.</param>
    /// <returns>Displayable string</returns>
    [CanBeNull]
    public string GetDimension(IFormatProvider formatProvider, bool? quantity = null, bool? shortLabel = null,
        Func<string, string?>? quantityLocalizer = null)
    {
        // Dimensions with a zero exponent are dropped, so a value whose exponents are all zero
        // counts as dimensionless and gets a null label.
        var dim = Dimensions.Where(a => a.Value != 0).Read();
        if (dim.Count == 0)
            return null!;
        // the divide separator is used only when there is at most one dividing dimension
        var isDivisible = dim.Count(a => a.Value < 0) < 2;
        // Sorting by exponent, highest first, puts positive dimensions before negative ones. Only
        // parts after the first may use the divide separator, so a label never starts with "/".
        // For example, {m:1, s:-1} gives ".m" and "/s", which joins to "m/s". {m:1, s:-1, kg:-1}
        // has two negative exponents, so it gives "m.s⁻¹.kg⁻¹".
        var labelArray = dim.OrderByDescending(a => a.Value)
                .SelectIndex((a, exp) => FormatDimensionPart(a, exp > 0 && isDivisible, formatProvider, quantityLocalizer, quantity, shortLabel)).Read();
        // Each part starts with a separator. Only the single leading "." is removed, so a "/" left
        // at the start stays as it is.
        return string.Join(string.Empty, labelArray).TrimStartOnce(DimensionSeparator, StringComparison.Ordinal);
    }

    /// <summary>
    /// Parses the next separator, splitting the string into translation unit and separator
    /// </summary>
    /// <param name="fullString">The full string.</param>
    /// <param name="index">The index, where starting looking.</param>
    /// <returns></returns>
    /// <exception cref="System.FormatException"></exception>
    private static (string Literal, string? NextSeparator, int? NextIndex) SplitDimensionToken(string fullString, int index)
    {
        var nextSeparatorIndex = fullString.IndexOfAny(new[] { DimensionSeparator, DivideSeparator }, index, out var nextSeparator);
        string literal;
        try
        {
            literal = nextSeparatorIndex == null ? fullString.Substring(index) : fullString.Substring(index, nextSeparatorIndex.Value - index);
        }
        catch (Exception ex)
        {
            // An offset that leads Substring to throw is reported as a FormatException on the
            // whole string, so callers only need to handle one exception type.
            throw new FormatException("“" + fullString + "” is invalid", ex);
        }
        return (literal, nextSeparator, nextSeparatorIndex);
    }

    /// <summary>
    /// Checks whether the specified value has the same dimensions
    /// </summary>
    /// <param name="a">First dimension set.</param>
    /// <param name="b">Other dimension set.</param>
    /// <returns>True if they have the same dimensions</returns>
    public static bool DimensionsEquals(AnyValue a, ImmutableDictionary<Dimension, int> b)
    {
        // With equal counts, finding every key of a in b with the same exponent is enough to prove
        // the two sets are equal.
        if (a.Dimensions.Count != b.Count)
            return false;
        foreach (var dim in a.Dimensions)
        {
            if (!b.TryGetValue(dim.Key, out var otherValueDim))
                return false;
            if (dim.Value != otherValueDim)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Checks whether the specified value has the same dimensions
    /// </summary>
    /// <param name="a">First value.</param>
    /// <param name="b">Other dimension set.</param>
    /// <returns>True if they have the same dimensions</returns>
    public static bool DimensionsEquals(AnyValue a, AnyValue b) =>
        DimensionsEquals(a, b.Dimensions);

    /// <summary>
    /// Returns a literal representation of this value
    /// </summary>
    /// <returns>Literal</returns>
    public virtual string ToLiteral() => ToString("-", CultureInfo.InvariantCulture);

    /// <summary>
    /// Gets the string representation of this.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="formatProvider">The format provider.</param>
    /// <returns>String representation</returns>
    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        return ToString(format, formatProvider, null);
    }

    /// <summary>
    /// Gets the string representation of this.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="formatProvider">The format provider.</param>
    /// <param name="unitLocalizer">The unit localizer.</param>
    /// <returns>
    /// String representation
    /// </returns>
    public abstract string ToString(string? format, IFormatProvider? formatProvider, Func<string, string?>? unitLocalizer);

    /// <summary>
    /// Creates a value from a string.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns>A value.</returns>
    /// <exception cref="FormatException"></exception>
    public static AnyValue FromString(string s) =>
        (AnyValue?)NumericValue<decimal>.TryParse(s) ?? AnyValue<string>.TryParse(s) ?? throw new FormatException("Unknown format for a Value");

    /// <summary>
    /// Creates a value from a string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="dimensions">The string.</param>
    /// <returns>A value</returns>
    /// <exception cref="FormatException"></exception>
    public static AnyValue FromValueDimensions(object value, string? dimensions) =>
        (AnyValue?)NumericValue<decimal>.TryParse(value, dimensions) ?? AnyValue<string>.TryParse(value, dimensions) ??
        throw new FormatException("Unknown format for a Value");

    private static string? FormatDimensionPart(KeyValuePair<Dimension, int> dim, bool isDividing, IFormatProvider formatProvider,
        Func<string, string?>? quantityLocalizer, bool? quantity, bool? shortLabel)
    {
        var label = dim.Key.Name;
        if (quantityLocalizer == null)
        {
            // A translator is looked up from the format provider only when no explicit localizer
            // is given. When neither is present, the raw dimension name is shown.
            var unitTranslatorFormatInfo = formatProvider.AsService<UnitTranslatorFormatInfo>();
            if (unitTranslatorFormatInfo != null)
            {
                var cultureInfo = formatProvider.GetFormat<CultureInfo>();
                label = unitTranslatorFormatInfo.GetUnit(label, cultureInfo, quantity, shortLabel);
            }
        }
        else
            label = quantityLocalizer(dim.Key.Name);
        // A localizer or translator that returns null hides this dimension. It adds nothing to the
        // label and does not raise an error.
        if (label == null)
            return "";
        switch (dim.Value)
        {
            case 1:
                return DimensionSeparator + label;
            // The "/" form is used only for exponent -1 when dividing is allowed. Any other
            // exponent, including -1 in a label with several negative parts, is written as a
            // superscript exponent.
            case -1 when isDividing:
                return DivideSeparator + label;
            default:
                return DimensionSeparator + label + dim.Value.ToExponentString();
        }
    }

    /// <summary>
    /// Tries to cast to a given type
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>New object eventually, null if not able</returns>
    [CanBeNull]
    public AnyValue TryCast(Type type)
    {
        // No conversion is needed when this value already has the target type, so the same
        // instance is returned.
        if (type.IsInstanceOfType(this))
            return this;
        try
        {
            // Generic targets are built with a (dimensions, value) constructor and non-generic
            // ones with a (value) constructor. Either way the decimal or string form is tried
            // first, then the type argument of the closest AnyValue<T> ancestor.
            var exactType = !type.IsGenericType;
            if (this is INumericValue numericValue)
                return CreateValueOfType(type, typeof(decimal), numericValue.DecimalValue, !exactType) //
                    ?? CreateValueOfType(type, GetValueUnderlyingType(type), numericValue.DecimalValue, !exactType);
            return CreateValueOfType(type, typeof(string), RawValue, !exactType) //
                ?? CreateValueOfType(type, GetValueUnderlyingType(type), RawValue, !exactType);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Tries to cast to exact type
    /// </summary>
    /// <returns>New object if it succeeded, null otherwise</returns>
    [CanBeNull]
    public AnyValue TryCastActualType()
    {
        // Only a value with exactly one dimension can be matched to a registered type, since the
        // lookup key is that dimension's name.
        if (Dimensions.Count != 1)
            return null;
        if (!GetDimensionTypes().TryGetValue(Dimensions.Keys.Single().Name, out var actualType))
            return null;
        return TryCast(actualType);
    }

    public TOtherValue TryCast<TOtherValue>()
        where TOtherValue : AnyValue =>
        (TOtherValue)TryCast(typeof(TOtherValue));

    // creates the value using a (dimensions, value) constructor or a (value) constructor
    private AnyValue CreateValueOfType(Type type, Type valueType, object raw, bool withDimensions)
    {
        try
        {
            if (withDimensions)
            {
                // The constructor is matched against the runtime type of Dimensions, so a
                // constructor that declares a different dictionary type is not found.
                if (type.GetConstructor(new[] { Dimensions.GetType(), valueType }) != null)
                    return (AnyValue)Activator.CreateInstance(type, Dimensions, System.Convert.ChangeType(raw, valueType))!;
            }
            else
            {
                if (type.GetConstructor(new[] { valueType }) != null)
                    return (AnyValue)Activator.CreateInstance(type, System.Convert.ChangeType(raw, valueType))!;
            }
        }
        catch
        {
            // ignored
        }
        return null;
    }

    /// <summary>
    /// Gets the best using the closest generic type of <see cref="AnyValue{TValue}"/>
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>Best raw type</returns>
    private static Type GetValueUnderlyingType(Type type)
    {
        Type? anyValueType = null;
        // The walk starts at the type itself, so a closed AnyValue<T> given directly yields its
        // own T.
        foreach (var ancestor in type.GetSelfAndAncestors())
        {
            anyValueType = ancestor;
            if (!anyValueType!.IsGenericType)
                continue;
            if (anyValueType.GetGenericTypeDefinition() == typeof(AnyValue<>))
                return anyValueType.GetGenericArguments()[0];
        }
        // default: string
        return typeof(string);
    }

    /// <summary>
    /// Casts the value to its serializable form
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>Value in the target type</returns>
    protected virtual object CastValueToTarget(Type type)
    {
        return RawValue;
    }
}
