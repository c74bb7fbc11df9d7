using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using GalrozaOne.Cache;
using GalrozaOne.Collections;
using GalrozaOne.Dimensional;
using GalrozaOne.Exceptions;
using GalrozaOne.Serialization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
// ReSharper disable MemberCanBePrivate.Global

namespace GalrozaOne.Log;

/// <summary>
/// A log9 entry: one event at a time.
/// </summary>
[DataContract(Name = "Log9Entry")]
[DebuggerDisplay("{DebugLiteral}")]
// ReSharper disable once MemberCanBeProtected.Global
public partial class Log9Entry : ILiteralParameter, IEquatable<Log9Entry>, ILiteralParameterFactory
{
    /// <summary>
    /// Variables that doen't need to be persisted.
    /// </summary>
    public const string VolatileValuePrefix = ".";
    /// <summary>
    /// Reusable strings (most with redundant names).
    /// </summary>
    private static readonly ICache<string, string> StringCache = new MemoryCache<string, string>(100);
    /// <summary>
    /// Escaping used by literals.
    /// </summary>
    private static readonly StringEscaping LiteralEscaping = new('|', true, " ", new Dictionary<char, string> { { '|', "|" }, { ' ', "_" } }, "u", null, null);
    /// <summary>
    /// Entry date and time.
    /// </summary>
    private readonly DateTimeOffset _time;
    /// <summary>
    /// Gets the event.
    /// </summary>
    private readonly Log9Event _event;
    /// <summary>
    /// The level, default is default ;)
    /// </summary>
    private readonly Log9Level _level = Log9Level.Default;
    /// <summary>
    /// Gets the kind.
    /// </summary>
    private readonly Log9Kind _kind;
    /// <summary>
    /// The values associated to this entry.
    /// </summary>
    private readonly ImmutableDictionary<string, AnyValue> _values =
        ImmutableDictionary<string, AnyValue>.Empty;

    /// <summary>
    /// Gets the group.
    /// </summary>
    private readonly Log9Group? _group;
    /// <summary>
    /// Needed for serialization.
    /// </summary>
    protected Log9Entry()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Log9Entry"/> class.
    /// </summary>
    /// <param name="event">The event.</param>
    /// <param name="level">The level.</param>
    /// <param name="kind">The kind.</param>
    /// <param name="group">The group.</param>
    /// <param name="value">The value.</param>
    /// <param name="time">The time.</param>
    /// <exception cref="System.ArgumentException">DateTimeOffset must be local (otherwise it's pointless</exception>
    public Log9Entry(Log9Event @event, Log9Level level, Log9Kind kind, Log9Group? group, AnyValue? value = null, DateTimeOffset? time = null)
    {
        Time = GetTime(time);
        Event = @event;
        Level = level;
        Kind = kind;
        Group = group;
        // A single value is stored under the empty key, which is the default name read by
        // TryGet<TValue>() and written by WithValue(AnyValue). Without a value the entry has an
        // empty dictionary, never null.
        var valueDictionary = new Dictionary<string, AnyValue>(LiteralComparer.Instance);
        if (value != null)
            valueDictionary[string.Empty] = value;
        Values = valueDictionary.ToImmutableDictionary(LiteralComparer.Instance);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Log9Entry"/> class.
    /// </summary>
    /// <param name="event">The event.</param>
    /// <param name="level">The level.</param>
    /// <param name="kind">The kind.</param>
    /// <param name="group">The group.</param>
    /// <param name="values">The values.</param>
    /// <param name="time">The time.</param>
    public Log9Entry(Log9Event @event, Log9Level level, Log9Kind kind, Log9Group? group, IReadOnlyDictionary<string, AnyValue> values, DateTimeOffset? time = null)
    {
        Time = GetTime(time);
        Event = @event;
        Level = level;
        Kind = kind;
        Group = group;
        Values = (values is Dictionary<string, AnyValue> { Comparer: LiteralComparer } ||
              values is ConcurrentDictionary<string, AnyValue> { Comparer: LiteralComparer } ||
              values is ImmutableDictionary<string, AnyValue> { KeyComparer: LiteralComparer })
            ? values.ToImmutableDictionary()
            : values.ToImmutableDictionary(LiteralComparer.Instance);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Log9Entry"/> class by a literal.
    /// </summary>
    /// <param name="literalParameter">The literal parameter.</param>
    /// <param name="context">The streaming context.</param>
    protected Log9Entry(string literalParameter, StreamingContext context)
    {
        (var time, var @event, var level, var kind, var group, var values) = GetLiteralParts(literalParameter);
        Time = time;
        Event = @event;
        Level = level;
        Kind = kind;
        Group = group;
        Values = values;
    }

    /// <summary>
    /// The serializable (“primary”) literal.
    /// </summary>
    [DataMember(Name = "", EmitDefaultValue = false)]
    [MessagePack.IgnoreMember]
    public string? SerializableLiteral
    {
        // The getter always returns null, so with EmitDefaultValue=false this member is never
        // written. It is only read, for data stored as one literal, and then it overwrites every
        // other field in one go.
        get => null;
        init
        {
            if (value != null)
            {
                (var time, var @event, var level, var kind, var group, var values) = GetLiteralParts(value);
                Time = time;
                Event = @event;
                Level = level;
                Kind = kind;
                Group = group;
                Values = values;
            }
        }
    }

    /// <summary>
    /// Gets the time.
    /// </summary>
    public virtual DateTimeOffset Time
    {
        get => _time;
        init => _time = value;
    }

    /// <summary>
    /// Gets or sets the serializable time.
    /// </summary>
    [DataMember(Name = "Time")]
    public string SerializableTime
    {
        get => Time.ToIsoString(9);
        init => Time = DateTimeOffset.Parse(value);
    }

    /// <summary>
    /// Gets the event.
    /// </summary>
    public virtual Log9Event Event
    {
        get => _event;
        init => _event = value;
    }

    /// <summary>
    /// Gets or sets the serializable event.
    /// </summary>
    [DataMember(Name = "Event")]
    public string SerializableEvent
    {
        get => Event.LiteralID;
        // An unknown event ID does not fail. It yields a temporary event, so entries from other
        // builds still deserialize.
        init => Event = Log9Event.TryGetOrCreate(Log9EventID.FromLiteralID(value), Log9Event.CreateTemporary);
    }

    /// <summary>
    /// Gets the level.
    /// </summary>
    public virtual Log9Level Level
    {
        get => _level;
        init => _level = value;
    }

    /// <summary>
    /// Gets or sets the serializable level.
    /// </summary>
    [DataMember(Name = "Level", EmitDefaultValue = false)]
    public virtual Log9Level? SerializableLevel
    {
        // Default maps to null so that EmitDefaultValue=false leaves it out. When reading, a
        // missing or null level becomes Default again.
        get => Level == Log9Level.Default ? null : Level;
        init => Level = value ?? Log9Level.Default;
    }

    /// <summary>
    /// Gets the kind.
    /// </summary>
    [DataMember(Name = "Kind", EmitDefaultValue = false)]
    public virtual Log9Kind Kind
    {
        get => _kind;
        init => _kind = value;
    }

    /// <summary>
    /// Gets the group.
    /// </summary>
    public virtual Log9Group? Group
    {
        get => _group;
        init => _group = value;
    }

    /// <summary>
    /// Gets or sets the serializable group.
    /// </summary>
    [DataMember(Name = "Group", EmitDefaultValue = false)]
    public string? SerializableGroup
    {
        get => Group?.ID;
        init => Group = Log9Group.FromString(value);
    }

    /// <summary>
    /// Gets the values, that might be persisted.
    /// </summary>
    public virtual ImmutableDictionary<string, AnyValue> Values
    {
        get => _values;
        init => _values = value;
    }

    /// <summary>
    /// Gets or sets the serializable values.
    /// </summary>
    [DataMember(Name = "Values", EmitDefaultValue = false)]
    public IDictionary<string, Dictionary<string, object>>? SerializableValues
    {
        // ReSharper disable once ValueParameterNotUsed
        get => null;
        // This is read-only input for the older shape, where each value is a dictionary with
        // "Value" and "Dimensions" keys. Output always goes through SerializableLiteralValues.
        init
        {
            // do not create empty dictionary
            if (value != null)
                Values = value.ToImmutableDictionary(kv => kv.Key, kv => FromDictionary(kv.Value), LiteralComparer.Instance);
        }
    }

    /// <summary>
    /// Gets or sets the serializable literal values.
    /// </summary>
    [DataMember(Name = "LiteralValues", EmitDefaultValue = false)]
    public IDictionary<string, object>? SerializableLiteralValues
    {
        // An empty Values gives null so that the member is left out. Each value is written as
        // invariant text with the "-" format and read back by AnyValue.FromString.
        get => Values.Count <= 0
            ? null
            : new SerializationDictionary(Values.ToDictionary(kv => kv.Key, kv => (object)kv.Value.ToString("-", CultureInfo.InvariantCulture)));

        // Each value must be a string, because the cast throws InvalidCastException for any other
        // object.
        init
        {
            // do not create empty dictionary
            if (value != null)
                Values = value.ToImmutableDictionary(
                    kv => kv.Key,
                    kv => AnyValue.FromString((string)kv.Value),
                    LiteralComparer.Instance);
        }
    }
    /// <summary>
    /// A “failsafe”, backcompatible, string comparer.
    /// </summary>
    private sealed class LiteralComparer: IEqualityComparer<string>
    {
        /// <summary>
        /// Keys are compared case-insensitively, and every char that is not a letter or digit
        /// counts as '-'. For example "File.Size", "file_size" and "FILE-SIZE" are the same key,
        /// but "FileSize" is not, because lengths must match.
        /// </summary>
        public static readonly LiteralComparer Instance = new();

        /// <inheritdoc />
        public bool Equals(string x, string y)
        {
            return FilteredLower(x).SequenceEqual(FilteredLower(y));
        }

        /// <inheritdoc />
        public int GetHashCode(string obj)
        {
            // The hash is built from the same filtered sequence as Equals, so equal keys always
            // hash alike. For example, "ab" gives ((0 rotl 1) ^ 97) = 97, then (97 rotl 1) ^ 98 =
            // 194 ^ 98 = 160.
            return FilteredLower(obj).Aggregate(0, (n, c) => n.RotateLeft(1) ^ c);
        }

        /// <summary>
        /// Filters out any unusual character.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private static IEnumerable<char> FilteredLower(string s)
        {
            foreach (var c in s)
                yield return char.IsLetterOrDigit(c) ? char.ToLower(c) : '-';
        }
    }

    /// <summary>
    /// Gets the debug literal.
    /// </summary>
    protected virtual string DebugLiteral =>
        Log9Event.TryGet<Log9Event>(Event.ID.ToArray()) is not { } knownEvent
            ? ToString()
            : $"“{knownEvent.FriendlyName}”: {ToString()}";

    /// <summary>
    /// Gets from string (noop).
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    private static string? GetFromString(string? s) => s == null ? null : StringCache.Get(s, static a => a);

    /// <summary>
    /// Gets the date time, either default or existing.
    /// </summary>
    /// <param name="dateTimeOffset">The date time offset.</param>
    /// <returns>The time, local.</returns>
    /// <exception cref="System.ArgumentException"></exception>
    private static DateTimeOffset GetTime(DateTimeOffset? dateTimeOffset)
    {
        // A missing time means "now", taken from GalrozaOne.Time rather than from the system clock
        // directly.
        if (!dateTimeOffset.HasValue)
            return GalrozaOne.Time.Now.DateTimeOffset;
        if (dateTimeOffset.Value.DateTime.Kind == DateTimeKind.Utc)
            throw new ArgumentException("DateTimeOffset must be local (otherwise it's pointless");
        return dateTimeOffset.Value;
    }

    /// <summary>
    /// Gets the literal parameter.
    /// </summary>
    /// <returns></returns>
    public virtual string ToLiteralParameter() => ToString();

    /// <summary>
    /// Gets the quote.
    /// </summary>
    /// <value>
    /// The quote.
    /// </value>
    public static Quote Quote => Quote.DoubleQuote;

    /// <summary>
    /// Gets from dictionary.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    /// <returns></returns>
    /// <exception cref="FormatException">Dictionary must contain a 'Value' and a 'Dimensions' key (as string)</exception>
    private static AnyValue FromDictionary(IDictionary<string, object> dictionary)
    {
        if (dictionary.TryGetValue("Value", out var value) &&
            dictionary.TryGetValue("Dimensions", out var deser) &&
            // ReSharper disable once MergeConditionalExpression
            deser is string dimensions)
            return AnyValue.FromValueDimensions(value, dimensions);

        throw new FormatException("Dictionary must contain a 'Value' and a 'Dimensions' key (as string)");
    }

    /// <summary>
    /// Returns a <see cref="string"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        // This writes the third literal format. Its tokens are time, event, level, kind, optional
        // group, then three tokens per value.
        List<string> items =
        [
            Time.ToString("O", CultureInfo.InvariantCulture)
        ];
        items.Add(Event.LiteralID);
        items.Add(GetLiteral(Level));
        items.Add(GetLiteral(Kind));
        if (Values.Count > 0)
        {
            // When values follow, the group slot is always filled, with "-" if there is none, so
            // that values always start at token 5 as the parser expects.
            items.Add(Group == null ? "-" : Group.ToString());
            // Keys are sorted so that the same entry always gives the same text. Each value
            // becomes key, literal and dimension, with "" when there is no dimension.
            items.AddRange(Values.OrderBy(kv => kv.Key).SelectMany(a => new[] { a.Key, GetLiteral(a.Value), a.Value?.GetDimension(CultureInfo.InvariantCulture) ?? "" }));
        }
        else
        {
            if (Group != null)
                items.Add(Group.ToString());
        }
        // The leading '@' is what GetLiteralParts uses to pick Parse3. Escaping turns spaces
        // inside tokens into "|_", so splitting on ' ' stays positional.
        return $"@{LiteralEscaping.EscapeJoin(' ', items)}";
    }

    /// <summary>
    /// Gets the literal.
    /// </summary>
    /// <param name="kind">The kind.</param>
    /// <returns></returns>
    private static string GetLiteral(Log9Kind kind)
    {
        // These symbols must match ParseKind. Any other kind is written by enum name, which
        // ParseKind falls back to.
        return kind switch
        {
            Log9Kind.Default => "-",
            Log9Kind.Details => "+",
            _ => kind.ToString()
        };
    }

    /// <summary>
    /// Gets the literal.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <returns></returns>
    private static string GetLiteral(Log9Level level)
    {
        // These symbols must match ParseLevel. Unlisted levels are written by enum name, which
        // ParseLevel falls back to.
        return level switch
        {
            Log9Level.LowDebug => "…",
            Log9Level.Debug => ".",
            Log9Level.Default => "-",
            Log9Level.Warning => "*",
            Log9Level.Error => "!",
            Log9Level.Failure => "¡",
            _ => level.ToString()
        };
    }

    /// <summary>
    /// Gets the value literal.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    private static string? GetLiteral(AnyValue value)
    {
        // The '#' and '`' prefixes are what GetValue dispatches on when parsing, so changing them
        // breaks reading stored literals.
        if (value is INumericValue numericValue)
            return "#" + numericValue.DecimalValue.ToString(CultureInfo.InvariantCulture);
        if (value.StringValue is { } stringValue)
            return "`" + stringValue;
        return null;
    }

    /// <summary>
    /// Writes this instance.
    /// </summary>
    public void Write() => Log9.Write(this);

    /// <summary>
    /// Froms the literal.
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <returns></returns>
    static ILiteralParameter ILiteralParameterFactory.FromLiteral(string literal) => FromLiteral(literal);

    /// <summary>
    /// Froms the literal.
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <returns></returns>
    public static Log9Entry FromLiteral(string literal)
    {
        // This goes through LazyLog9Entry, while FromString below parses every part immediately.
        return LazyLog9Entry.FromString(literal);
    }
    /// <summary>
    /// Froms the string.
    /// </summary>
    /// <param name="literal">The s.</param>
    /// <returns></returns>
    /// <exception cref="FormatException">Unknown literal</exception>
    public static Log9Entry FromString(string literal)
    {
        (var time, var @event, var level, var kind, var group, var values) = GetLiteralParts(literal);
        return new Log9Entry(@event, level, kind, group, values, time);
    }

    /// <summary>
    /// Gets the literal parts.
    /// </summary>
    /// <param name="literal">The literal string.</param>
    /// <returns>The parts.</returns>
    /// <exception cref="System.FormatException">Unknown literal</exception>
    private static (DateTimeOffset time, Log9Event @event, Log9Level level, Log9Kind kind, Log9Group? group, ImmutableDictionary<string, AnyValue> values) GetLiteralParts(string literal)
    {
        // Null and empty are rejected here, before literal[0] is indexed.
        if (literal.IsNullOrEmpty())
            throw new FormatException("Unknown literal");
        // The first char selects the format: '@' is the third format, '§' the second, and anything
        // else is the first, quote-separated format.
        return literal[0] switch
        {
            '@' => Parse3(literal),
            '§' => Parse2(literal),
            _ => Parse1(literal)
        };
    }

    /// <summary>
    /// Parse, third version.
    /// </summary>
    /// <param name="s">The ``s``.</param>
    /// <returns></returns>
    private static (DateTimeOffset time, Log9Event @event, Log9Level level, Log9Kind kind, Log9Group? group, ImmutableDictionary<string, AnyValue> values) Parse3(string s)
    {
        var parser = new Literal3Parser(s);
        return (parser.Time, parser.Event, parser.Level, parser.Kind, parser.Group, parser.Values);
    }

    /// <summary>
    /// Equalses the specified log.
    /// </summary>
    /// <param name="entry">The log.</param>
    /// <returns></returns>
    public virtual bool Equals(Log9Entry? entry)
    {
        if (entry == null)
            return false;
        if (!Time.Equals(entry.Time)) return false;
        if (!Event.Equals(entry.Event)) return false;
        if (Level != entry.Level) return false;
        if (Kind != entry.Kind) return false;
        if (!Group.SafeEquals(entry.Group)) return false;
        if (!DictionaryComparer.Default.Equals(Values, entry.Values)) return false;
        return true;
    }

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Log9Entry);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // Kind and Values are left out, which keeps equal entries hashing alike because every
        // hashed field is also compared in Equals.
        return
            Time.GetHashCode() ^
            Event.GetHashCode() ^
            Level.GetHashCode() ^
            Group.GetSafeHashCode();
    }

    /// <summary>
    /// Failures as error.
    /// </summary>
    /// <returns></returns>
    public Log9Entry FailureAsError()
    {
        return Level != Log9Level.Failure ? this
            : new Log9Entry(Event, Log9Level.Error, Kind, Group, Values, Time);
    }

    /// <summary>
    /// Gets a completely new log without previous encoded value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public Log9Entry WithValue(string key, AnyValue value)
    {
        // The collection initializer calls Add, which throws if the exact key already exists. Use
        // WithValues to replace a value.
        var values = new Dictionary<string, AnyValue>(Values)
        {
            { key, value }
        };
        return new Log9Entry(Event, Level, Kind, Group, values, Time);
    }

    /// <summary>
    /// Withes the value.
    /// </summary>
    /// <param name="log9Exception">The log9 exception.</param>
    /// <returns></returns>
    public Log9Entry WithValue(ILog9Exception log9Exception)
    {
        return log9Exception.WithValues(this);
    }

    /// <summary>
    /// Withes the value.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="instance">The instance.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public Log9Entry WithValue<TValue>(Instance<TValue> instance, TValue value)
        where TValue : AnyValue
    {
        return instance.Add(this, value);
    }

    /// <summary>
    /// Withes the value.
    /// </summary>
    /// <param name="v">The value.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public Log9Entry WithValue(AnyValue v, string name = "")
    {
        return WithValue(name, v);
    }

    /// <summary>
    /// Gets a completely new log without previous encoded value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    public Log9Entry WithoutValue(string key)
    {
        // The copy uses the default comparer, so Remove only matches the exact key, not other
        // spellings that LiteralComparer treats as equal.
        var values = new Dictionary<string, AnyValue>(Values);
        values.Remove(key);
        return new Log9Entry(Event, Level, Kind, Group, values, Time);
    }

    /// <summary>
    /// Gets a completely new log with another time.
    /// </summary>
    /// <param name="dateTimeOffset">The date time offset.</param>
    /// <returns></returns>
    public Log9Entry WithTime(DateTimeOffset dateTimeOffset)
    {
        return new Log9Entry(Event, Level, Kind, Group, Values, dateTimeOffset);
    }

    /// <summary>
    /// Withes the group.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <returns></returns>
    public Log9Entry WithGroup(Log9Group group)
    {
        return new Log9Entry(Event, Level, Kind, group, Values, Time);
    }

    /// <summary>
    /// Withes the kind.
    /// </summary>
    /// <param name="kind">The kind.</param>
    /// <returns></returns>
    public Log9Entry WithKind(Log9Kind kind)
    {
        return new Log9Entry(Event, Level, kind, Group, Values, Time);
    }

    /// <summary>
    /// Gets a completely new log without previous encoded value.
    /// </summary>
    /// <param name="values">The values.</param>
    /// <returns></returns>
    public Log9Entry WithValues(IEnumerable<KeyValuePair<string, AnyValue>> values)
    {
        var newValues = new Dictionary<string, AnyValue>(Values);
        // Later pairs overwrite both existing keys and earlier pairs with the same key.
        foreach (var value in values)
            newValues[value.Key] = value.Value;
        return new Log9Entry(Event, Level, Kind, Group, newValues, Time);
    }

    /// <summary>
    /// Creates a new log, shallow cloned; that means values are not cloned, for example.
    /// </summary>
    /// <returns></returns>
    public Log9Entry ShallowClone()
    {
        // Values is immutable, so the clone shares the same dictionary and value instances.
        return new Log9Entry(Event, Level, Kind, Group, Values, Time);
    }

    /// <summary>
    /// Gets the first value having has specified type or derived.
    /// </summary>
    /// <typeparam name="TValue">Value type</typeparam>
    /// <param name="name">The name.</param>
    /// <returns><c>null</c> if not found, <i>the</i> value else</returns>
    public TValue? TryGet<TValue>(string name = "")
        where TValue : AnyValue
    {
        // This returns null when the name is missing, when the value can't be cast to TValue, or
        // when the cast changed the dimensions.
        if (!Values.TryGetValue(name, out var value))
            return default;
        if (value.TryCast(typeof(TValue)) is not TValue assignableValue)
            return default;
        if (!AnyValue.DimensionsEquals(assignableValue, value))
            return default;
        return assignableValue;
    }

    /// <summary>
    /// Gets the formatted message from event definition.
    /// </summary>
    /// <param name="cultureInfo">The culture information.</param>
    /// <param name="kind">The kind.</param>
    /// <returns>
    /// The formatted message of the event
    /// </returns>
    public string? GetDescription(CultureInfo? cultureInfo = null, Log9EventDescriptionKind kind = Log9EventDescriptionKind.Default)
    {
        // This resolves placeholders for String2.Format. An unknown name returns false so that the
        // formatter can handle it.
        bool GetFormattedValue(string name, string format, out object? formattedValue)
        {
            if (!Values.TryGetValue(name, out var value))
            {
                formattedValue = null;
                return false;
            }
            var typedValue = value.TryCastActualType() ?? value;
            formattedValue = typedValue.ToString(format, cultureInfo, _ => null);
            return true;
        }

        // With no culture given, the UI culture of the current fiber is used.
        cultureInfo ??= Fiber.CurrentUICulture;
        var description = Event.GetDescription(cultureInfo, kind);
        return description == null
            ? null
            : String2.Format(cultureInfo, description, GetFormattedValue);
    }


    /// <summary>
    /// Gets the help link, in case of failure.
    /// Prioritizes the Event type.
    /// </summary>
    /// <param name="cultureInfo">The culture information.</param>
    /// <param name="kind">The kind.</param>
    /// <returns></returns>
    public (string? resource, string? link) GetHelpLink(CultureInfo? cultureInfo = null, Log9EventDescriptionKind kind = Log9EventDescriptionKind.Default)
    {
        var (resource, link) = Event.GetHelpLink(cultureInfo, kind);
        // The event's own help link wins. The error value is only consulted when the event gives
        // no resource.
        if (resource == null)
        {
            var error = ValueInstance.Error.TryGet(this);
            if (error != null)
                (resource, link) = error.Value.GetHelpLink(cultureInfo, kind);
        }
        return (resource, link);
    }
}
