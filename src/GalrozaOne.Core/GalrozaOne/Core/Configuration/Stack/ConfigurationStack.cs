using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using GalrozaOne.Net.Http;
using GalrozaOne.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// The configuration read through layers of sources. Sources are given in priority order: the first source that
    /// holds a key gives its value (top-down), unless the caller asks for <see cref="ConfigurationGetFlags.BottomUp"/>.
    /// Values are stored as literals (one or several per key) and converted to the type the caller asks for.
    /// Changes are written to the first source that has a writer.
    /// </summary>
    public class ConfigurationStack
    {
        private readonly ImmutableArray<IConfigurationSource> _sources;
        private readonly Dictionary<string, object?> _volatileValues = new();

        private ConfigurationStack(IEnumerable<IConfigurationSource> sources)
        {
            // a missing source (such as a debug-only one) is no layer
            _sources = sources.Where(s => s != null).ToImmutableArray();
            foreach (var source in _sources)
                source.ExternalChange += OnExternalChange;
        }

        /// <summary>
        /// Raised when a value is set, or when a source says that it changed outside.
        /// </summary>
        public event EventHandler<ConfigurationStackChangeEventArgs>? ChangedNotification;

        /// <summary>
        /// Raised when a stored value can't be read as the type asked for (the default value is returned then).
        /// </summary>
        public event EventHandler<ConfigurationStackErrorEventArgs>? Error;

        public IReadOnlyList<IConfigurationSource> Sources => _sources;

        public static ConfigurationStack FromSources(params IConfigurationSource[] sources) => new(sources);

        /// <summary>
        /// A stack over the given sources, in their priority order, above this stack's own sources. Its changes are
        /// this stack's changes too: a value it writes lands in a source below, that both read.
        /// </summary>
        public ConfigurationStack WithNewSources(params IConfigurationSource[] sources)
        {
            var stack = new ConfigurationStack(sources.Concat(_sources));
            stack.ChangedNotification += (_, e) => OnChanged(e);
            return stack;
        }

        /// <summary>
        /// This stack with a source in front of all others: it is read first and takes every write.
        /// </summary>
        public ConfigurationStack WithPrependWriter(IConfigurationSource writerSource) => new(_sources.Insert(0, writerSource));

        private IConfigurationSource? WriterSource => _sources.FirstOrDefault(s => s.Writer != null);

        public ConfigurationSourcedValue<TValue> Get<TValue>(string key, TValue defaultValue, ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => Get(new[] { key }, defaultValue, flags);

        /// <summary>
        /// Reads the first of the keys found, layer by layer: in each layer the keys are tried in their order.
        /// </summary>
        public ConfigurationSourcedValue<TValue> Get<TValue>(IEnumerable<string> keys, TValue defaultValue, ConfigurationGetFlags flags = ConfigurationGetFlags.None)
        {
            var keyList = keys.ToList();
            var (value, source) = GetStored(keyList, defaultValue, flags);
            // a dictionary or a set is read live (empty when none is stored): what is set in it or removed from it is written back
            var liveType = !typeof(TValue).IsInterface || !typeof(TValue).IsGenericType ? null
                : typeof(TValue).GetGenericTypeDefinition() == typeof(IDictionary<,>) ? typeof(ConfigurationDictionary<,>)
                : typeof(TValue).GetGenericTypeDefinition() == typeof(ISet<>) ? typeof(ConfigurationSet<>) : null;
            if (liveType != null)
                value = (TValue)Activator.CreateInstance(liveType.MakeGenericType(typeof(TValue).GetGenericArguments()), this, keyList, value)!;
            return new(value, source);
        }

        private ConfigurationSourcedValue<TValue> GetStored<TValue>(List<string> keyList, TValue defaultValue, ConfigurationGetFlags flags)
        {
            var writerSource = WriterSource;
            IEnumerable<IConfigurationSource> sources = _sources;
            if (flags.HasFlag(ConfigurationGetFlags.BottomUp))
                sources = sources.Reverse();
            foreach (var source in sources)
            {
                var isWriter = ReferenceEquals(source, writerSource);
                if (isWriter && flags.HasFlag(ConfigurationGetFlags.NoWriter))
                    continue;
                if (!isWriter && flags.HasFlag(ConfigurationGetFlags.NoReadOnly))
                    continue;
                foreach (var reader in source.Readers)
                foreach (var key in keyList)
                {
                    if (!reader.TryGet(key, out var literals))
                        continue;
                    // a value given by a layer above the writer can't be changed there; one from the writer or below can
                    var valueSource = new ConfigurationValueSource(source, writerSource != null && _sources.IndexOf(source) >= _sources.IndexOf(writerSource));
                    if (literals == null)
                        return new(defaultValue, valueSource);
                    if (TryFromLiterals(literals.Value, typeof(TValue), out var value))
                        return new((TValue)value!, valueSource);
                    OnError(new ConfigurationStackConvertErrorEventArgs(literals.Value, typeof(TValue)));
                    return new(defaultValue, valueSource);
                }
            }
            return new(defaultValue, new ConfigurationValueSource(null, writerSource != null));
        }

        public void Set<TValue>(string key, TValue value) => Set(new[] { key }, value);

        /// <summary>
        /// Writes the value under the first key, and removes the others (older names of the same setting).
        /// A null value removes the setting, so that the layers below give it again.
        /// </summary>
        public void Set<TValue>(IEnumerable<string> keys, TValue value)
        {
            var writer = WriterSource?.Writer ?? throw new InvalidOperationException("The configuration has no writable source");
            var keyList = keys.ToList();
            var literals = value == null ? null : ToLiterals(value, typeof(TValue));
            writer.Set(keyList[0], literals!);
            foreach (var otherKey in keyList.Skip(1))
                writer.Set(otherKey, (IEnumerable<string>)null!);
            OnChanged(new ConfigurationStackChangeEventArgs(ConfigurationStackChangeOrigin.ValueChanged, keyList[0]));
        }

        /// <summary>
        /// A value computed from the configuration, kept until the configuration changes.
        /// </summary>
        public TValue GetVolatile<TValue>(Func<TValue> load, string name)
        {
            lock (_volatileValues)
            {
                if (_volatileValues.TryGetValue(name, out var value))
                    return (TValue)value!;
            }
            var loaded = load();
            lock (_volatileValues)
                _volatileValues[name] = loaded;
            return loaded;
        }

        public void Reload()
        {
            foreach (var source in _sources)
                source.Reload();
            OnChanged(new ConfigurationStackChangeEventArgs(ConfigurationStackChangeOrigin.ExternalChange));
        }

        private void OnExternalChange(object? sender, EventArgs e)
            => OnChanged(new ConfigurationStackChangeEventArgs(ConfigurationStackChangeOrigin.ExternalChange));

        private void OnChanged(ConfigurationStackChangeEventArgs e)
        {
            lock (_volatileValues)
                _volatileValues.Clear();
            ChangedNotification?.Invoke(this, e);
        }

        private void OnError(ConfigurationStackErrorEventArgs e) => Error?.Invoke(this, e);

        #region Literals

        private static bool TryFromLiterals(ImmutableArray<string> literals, Type type, out object? value)
        {
            try
            {
                value = FromLiterals(literals, type);
                return true;
            }
            catch (Exception e) when (e is FormatException or ArgumentException or InvalidCastException or OverflowException
                                          or Newtonsoft.Json.JsonException or InvalidOperationException or TargetInvocationException)
            {
                value = null;
                return false;
            }
        }

        private static object? FromLiterals(ImmutableArray<string> literals, Type type)
        {
            var directType = Nullable.GetUnderlyingType(type) ?? type;
            if (directType != typeof(string) && GetDictionaryTypes(directType) is { } dictionaryTypes)
            {
                var (keyType, valueType) = dictionaryTypes;
                var dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, valueType))!;
                foreach (var literal in literals)
                {
                    // a value that carries its own key (node rules, credentials, targets) is written alone
                    if (typeof(IConfigurationKey).IsAssignableFrom(valueType))
                    {
                        var item = (IConfigurationKey)FromLiteral(literal, valueType)!;
                        dictionary[item.ObjectConfigurationKey] = item;
                        continue;
                    }
                    var separator = literal.IndexOf('=');
                    if (separator < 0)
                        throw new FormatException($"'{literal}' is no key=value pair");
                    dictionary[FromLiteral(literal[..separator], keyType)!] = FromLiteral(literal[(separator + 1)..], valueType);
                }
                return dictionary;
            }
            if (directType != typeof(string) && GetItemType(directType) is { } itemType)
            {
                var items = literals.Select(l => FromLiteral(l, itemType)).ToList();
                if (directType.IsArray)
                {
                    var array = Array.CreateInstance(itemType, items.Count);
                    for (var i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                }
                var collectionType = directType.IsInterface && IsSetInterface(directType)
                    ? typeof(HashSet<>).MakeGenericType(itemType)
                    : directType.IsInterface || directType.IsAbstract
                        ? typeof(List<>).MakeGenericType(itemType)
                        : directType;
                var collection = Activator.CreateInstance(collectionType)!;
                var add = collectionType.GetMethod("Add", new[] { itemType })!;
                foreach (var item in items)
                    add.Invoke(collection, new[] { item });
                return collection;
            }
            // a single value: the last literal written wins
            return FromLiteral(literals.Length == 0 ? null : literals[^1], type);
        }

        private static object? FromLiteral(string? literal, Type type)
        {
            var directType = Nullable.GetUnderlyingType(type) ?? type;
            if (literal == null)
                return null;
            if (directType == typeof(string) || directType == typeof(object))
                return literal;
            if (directType == typeof(bool))
                return literal.Trim() switch { "1" => true, "0" => false, var b => bool.Parse(b) };
            if (directType.IsEnum)
                return Enum.Parse(directType, literal, true);
            if (directType == typeof(TimeSpan))
                return TimeSpan.Parse(literal, CultureInfo.InvariantCulture);
            if (directType == typeof(DateTime))
                return DateTime.Parse(literal, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (directType == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(literal, CultureInfo.InvariantCulture);
            if (directType == typeof(Guid))
                return Guid.Parse(literal);
            if (directType == typeof(Uri))
                return new Uri(literal, UriKind.RelativeOrAbsolute);
            if (directType == typeof(SecureString))
                return literal.UnprotectBase32ToSecureString();
            if (directType == typeof(SecureBytes))
                return literal.UnprotectBase32ToSecureBytes();
            if (directType.IsPrimitive || directType == typeof(decimal))
                return System.Convert.ChangeType(literal, directType, CultureInfo.InvariantCulture);
            // the configuration's literal types (node rules, selection sets, targets...) read themselves from their literal
            if (directType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, [typeof(string), typeof(StreamingContext)]) is { } literalConstructor)
                return literalConstructor.Invoke([literal, new StreamingContext()]);
            return LiteralParameter.FromString(literal, type, null);
        }

        private static IEnumerable<string> ToLiterals(object value, Type type)
        {
            var directType = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s)
                return new[] { s };
            if (GetDictionaryTypes(directType) is { } dictionaryTypes && value is IDictionary dictionary)
                return typeof(IConfigurationKey).IsAssignableFrom(dictionaryTypes.Value)
                    ? dictionary.Values.Cast<object>().Select(v => ToLiteral(v, dictionaryTypes.Value)).ToList()
                    : dictionary.Keys.Cast<object>()
                    .Select(k => ToLiteral(k, dictionaryTypes.Key) + "=" + ToLiteral(dictionary[k], dictionaryTypes.Value)).ToList();
            if (GetItemType(directType) is { } itemType && value is IEnumerable items)
                return items.Cast<object>().Select(i => ToLiteral(i, itemType)).ToList();
            return new[] { ToLiteral(value, directType) };
        }

        private static string ToLiteral(object? value, Type type) => value switch
        {
            null => null!,
            string s => s,
            bool b => b ? "true" : "false",
            Enum e => e.ToString(),
            TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
            DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
            SecureString secureString => secureString.ProtectToBase32()!,
            SecureBytes secureBytes => secureBytes.ProtectToBase32(),
            ILiteralParameter literalParameter => literalParameter.ToLiteralParameter(),
            IFormattable formattable when value.GetType().IsPrimitive || value is decimal or Guid => formattable.ToString(null, CultureInfo.InvariantCulture),
            Uri uri => uri.ToString(),
            _ => LiteralParameter.ToString(value, type, null),
        };

        private static (Type Key, Type Value)? GetDictionaryTypes(Type type)
        {
            var dictionaryInterface = new[] { type }.Concat(type.GetInterfaces()).FirstOrDefault(i => i.IsGenericType
                && (i.GetGenericTypeDefinition() == typeof(IDictionary<,>) || i.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)));
            if (dictionaryInterface == null)
                return null;
            var arguments = dictionaryInterface.GetGenericArguments();
            return (arguments[0], arguments[1]);
        }

        private static Type? GetItemType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            if (typeof(ILiteralParameter).IsAssignableFrom(type))
                return null;
            var enumerableInterface = new[] { type }.Concat(type.GetInterfaces())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerableInterface?.GetGenericArguments()[0];
        }

        private static bool IsSetInterface(Type type)
            => type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(ISet<>) || type.GetGenericTypeDefinition() == typeof(IReadOnlySet<>));

        #endregion
    }
}
