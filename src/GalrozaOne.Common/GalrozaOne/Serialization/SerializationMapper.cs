/*
 * Converts objects to and from a tree of SerializationDictionary, SerializationArray and simple
 * values by reflection, so that a formatter only has to write or read that tree. Extract follows
 * the runtime type of each value: simple types become primitives or strings, dictionaries and
 * other enumerables recurse per entry, and any other object becomes a dictionary of its mapped
 * members, tagged with its type under TypeKey when the subclass asks for that. Inject goes the
 * other way and picks a branch from the target type, which an embedded TypeKey can narrow. When
 * merging is on, it fills current member objects and dictionaries instead of replacing them.
 * Member maps come from GetClassMapping, built once per type through the subclass's
 * GetDataMemberMapping.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace GalrozaOne.Serialization;

/// <summary>
/// Turns objects into plain data (<see cref="SerializationDictionary"/>, <see cref="SerializationArray"/>, strings,
/// numbers, booleans) that an <see cref="IDataFormatter"/> writes, and plain data back into objects.
/// Which members of a class are mapped, and under which name, is given by <see cref="GetDataMemberMapping"/>.
/// </summary>
public abstract class SerializationMapper
{
    /// <summary>
    /// The key holding the type of an object whose type differs from the declared one.
    /// </summary>
    public const string TypeKey = "__type";

    /// <summary>
    /// When true, class mappings match serialized names without regard to case, so "userName" in
    /// data finds a member mapped as "UserName".
    /// </summary>
    private readonly bool _allowMixJsonXmlCase;
    /// <summary>
    /// When true, data read into an object-typed target keeps its formatter containers; otherwise
    /// ToPlain turns them into plain dictionaries and arrays.
    /// </summary>
    private readonly bool _dictionaryDynamicValues;
    /// <summary>
    /// When true, byte arrays are written and read as Base64 strings instead of arrays of numbers.
    /// </summary>
    private readonly bool _bytesAsBase64String;
    /// <summary>
    /// When true, a string in the data can be read as a class through its Parse(string) method or a
    /// string constructor (see ConvertLiteral).
    /// </summary>
    private readonly bool _allowLiteralParameters;
    /// <summary>
    /// When true, Inject fills existing member objects and dictionaries of the target in place
    /// instead of creating new ones.
    /// </summary>
    private readonly bool _mergeValues;

    /// <summary>
    /// Cache of class mappings by type; GetOrAdd may run CreateClassMapping twice for one type
    /// under concurrent first use, but only one result is kept.
    /// </summary>
    private readonly ConcurrentDictionary<Type, IDictionary<string, SerializationMapping>> _classMappings = new();

    protected SerializationMapper(bool allowMixJsonXmlCase = false, bool dictionaryDynamicValues = false, bool bytesAsBase64String = false,
        bool allowLiteralParameters = false, bool mergeValues = true)
    {
        _allowMixJsonXmlCase = allowMixJsonXmlCase;
        _dictionaryDynamicValues = dictionaryDynamicValues;
        _bytesAsBase64String = bytesAsBase64String;
        _allowLiteralParameters = allowLiteralParameters;
        _mergeValues = mergeValues;
    }

    /// <summary>
    /// Gets a value indicating whether members holding their default value are written anyway.
    /// </summary>
    protected virtual bool ExtractDefaultValues => false;

    /// <summary>
    /// Gets a value indicating whether the type of an object is written when it differs from the declared type.
    /// </summary>
    protected virtual bool EmbedTypeWhenNeeded => false;

    /// <summary>
    /// Gets the mapping of a member, or null when the member is not serialized.
    /// </summary>
    protected abstract SerializationMapping GetDataMemberMapping(MemberInfo memberInfo);

    /// <summary>
    /// Gets the type under which a value of the given type is written; null when it is not a simple value.
    /// </summary>
    protected virtual Type? GetSerializableType(Type sourceType)
    {
        // Nullable types are unwrapped first, so int? is handled as int.
        sourceType = Nullable.GetUnderlyingType(sourceType) ?? sourceType;
        if (sourceType == typeof(string) || sourceType == typeof(bool))
            return sourceType;
        // && binds tighter than ||, so this keeps numeric primitives plus decimal as they are;
        // char, IntPtr and UIntPtr are excluded here.
        if (sourceType.IsPrimitive && sourceType != typeof(char) && sourceType != typeof(IntPtr) && sourceType != typeof(UIntPtr) || sourceType == typeof(decimal))
            return sourceType;
        // These types are written as strings by ToSerializable and parsed back by FromSimple.
        if (sourceType.IsEnum || sourceType == typeof(char) || sourceType == typeof(DateTime) || sourceType == typeof(DateTimeOffset)
            || sourceType == typeof(TimeSpan) || sourceType == typeof(Guid) || sourceType == typeof(Version) || sourceType == typeof(Uri)
            || sourceType == typeof(Type))
            return typeof(string);
        // Without the Base64 option a byte array is not simple, so Extract writes it through the
        // enumerable branch as an array of numbers.
        if (sourceType == typeof(byte[]) && _bytesAsBase64String)
            return typeof(string);
        return null;
    }

    /// <summary>
    /// Gets the mapped members of a class, by serialized name.
    /// </summary>
    public IDictionary<string, SerializationMapping> GetClassMapping(Type type)
        => _classMappings.GetOrAdd(type, CreateClassMapping);

    private IDictionary<string, SerializationMapping> CreateClassMapping(Type type)
    {
        var mappings = new List<SerializationMapping>();
        // base members first
        var hierarchy = new List<Type>();
        // Walks up from the type, inserting each base at the front, so base members are collected
        // before derived ones; object and ValueType contribute nothing.
        for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            hierarchy.Insert(0, t);
        foreach (var t in hierarchy)
        {
            // DeclaredOnly reads each member once, from its declaring type; compiler-generated
            // members such as auto-property backing fields are dropped, and non-public members
            // need DataMember or Serialize.
            var members = t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m is PropertyInfo or FieldInfo)
                .Where(m => m.GetCustomAttribute<CompilerGeneratedAttribute>() == null)
                .Where(m => IsPublic(m) || m.GetCustomAttribute<DataMemberAttribute>() != null || m.GetCustomAttribute<SerializeAttribute>() != null);
            foreach (var member in members)
            {
                if (GetDataMemberMapping(member) is { } mapping)
                    mappings.Add(mapping);
            }
        }

        // The comparer decides how Inject looks up data names in this map.
        var comparer = _allowMixJsonXmlCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        // Entries are added in Order order, so a later mapping with the same name replaces an
        // earlier one; for example a derived "Id" without order (sorted as int.MaxValue) replaces
        // a base "Id" with order 2.
        var classMapping = new Dictionary<string, SerializationMapping>(comparer);
        // OrderBy is stable: members without order keep their declaration order
        foreach (var mapping in mappings.OrderBy(m => m.Order < 0 ? int.MaxValue : m.Order))
            classMapping[mapping.Name] = mapping;
        return classMapping;
    }

    /// <summary>
    /// A property counts as public through its getter only; a property with a public setter and a
    /// private getter is not public here.
    /// </summary>
    private static bool IsPublic(MemberInfo memberInfo) => memberInfo switch
    {
        PropertyInfo propertyInfo => propertyInfo.GetMethod?.IsPublic ?? false,
        FieldInfo fieldInfo => fieldInfo.IsPublic,
        _ => false
    };

    #region Extract (object to data)

    /// <summary>
    /// Turns an object into plain data.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="declaredType">The type the reader expects.</param>
    public object? Extract(object? item, Type declaredType)
    {
        // Null is written as null whatever the declared type.
        if (item is null)
            return null;
        var itemType = item.GetType();
        // The runtime type, not the declared type, chooses how the value is written.
        var serializableType = GetSerializableType(itemType);
        if (serializableType != null)
            return ToSerializable(item, itemType, serializableType);

        if (item is byte[] bytes && _bytesAsBase64String)
            return System.Convert.ToBase64String(bytes);

        // Dictionaries are written as objects with string keys; valueType is the declared type
        // passed down for each value.
        if (TokenDataFormatter.IsDictionary(itemType, out _, out var valueType) || item is IDictionary)
        {
            var dictionary = new SerializationDictionary();
            // A non-generic IDictionary yields DictionaryEntry items.
            if (item is IDictionary nonGenericDictionary)
            {
                foreach (DictionaryEntry entry in nonGenericDictionary)
                    dictionary[KeyToString(entry.Key)] = Extract(entry.Value, valueType ?? typeof(object));
            }
            else
            {
                // A dictionary known only through its generic interfaces is enumerated, and each
                // entry's Key and Value properties are read by reflection, as for KeyValuePair.
                foreach (var entry in (IEnumerable)item)
                {
                    var entryType = entry.GetType();
                    var key = entryType.GetProperty("Key")!.GetValue(entry);
                    var value = entryType.GetProperty("Value")!.GetValue(entry);
                    dictionary[KeyToString(key)] = Extract(value, valueType ?? typeof(object));
                }
            }
            return dictionary;
        }

        // Strings never reach here, because they are handled as simple values above.
        if (item is IEnumerable enumerable)
        {
            // Elements are declared as the collection's IEnumerable<T> argument, or object when
            // there is none, which makes element type embedding follow that type.
            var elementType = GetElementType(itemType) ?? typeof(object);
            return new SerializationArray(enumerable.Cast<object?>().Select(e => Extract(e, elementType)));
        }

        var data = new SerializationDictionary();
        // For example, a Dog held in a member declared as Animal gets "__type" set to the full
        // type name and the assembly's simple name, which Inject resolves with Type.GetType.
        if (EmbedTypeWhenNeeded && itemType != (Nullable.GetUnderlyingType(declaredType) ?? declaredType))
            data[TypeKey] = $"{itemType.FullName}, {itemType.Assembly.GetName().Name}";
        foreach (var (name, mapping) in GetClassMapping(itemType))
        {
            var value = mapping.GetValue(item);
            // A default value is skipped unless the member or the mapper asks for defaults to be
            // written.
            if (!mapping.EmitDefaultValue && !ExtractDefaultValues && IsDefault(value, mapping.Type))
                continue;
            // The member's declared type is passed down, so a derived value in it can get its type
            // embedded.
            data[name] = Extract(value, mapping.Type);
        }
        return data;
    }

    /// <summary>
    /// Keys become strings in the invariant culture, so a double key 1.5 gives "1.5"; a null key
    /// gives an empty string.
    /// </summary>
    private static string KeyToString(object? key)
        => key switch
        {
            null => "",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => key.ToString() ?? ""
        };

    /// <summary>
    /// Turns a simple value into the type chosen by GetSerializableType.
    /// </summary>
    private object ToSerializable(object item, Type itemType, Type serializableType)
    {
        // With the base GetSerializableType, a non-string target equals the item's own type
        // (GetType never returns a Nullable type), so the item is returned as is; ChangeType is
        // reached only through an override mapping a type to a different one.
        if (serializableType != typeof(string) || item is string)
        {
            if (serializableType == itemType || serializableType == typeof(string) || serializableType == typeof(bool))
                return item;
            return System.Convert.ChangeType(item, serializableType, CultureInfo.InvariantCulture);
        }
        // Round-trip "o" keeps date kind and offset, "c" writes a TimeSpan as 1.02:03:04, and a
        // Type as "full name, assembly name" so Type.GetType can read it back.
        return item switch
        {
            DateTime dateTime => dateTime.ToString("o", CultureInfo.InvariantCulture),
            DateTimeOffset dateTimeOffset => dateTimeOffset.ToString("o", CultureInfo.InvariantCulture),
            TimeSpan timeSpan => timeSpan.ToString("c", CultureInfo.InvariantCulture),
            byte[] bytes => System.Convert.ToBase64String(bytes),
            Type type => $"{type.FullName}, {type.Assembly.GetName().Name}",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => item.ToString() ?? ""
        };
    }

    /// <summary>
    /// Null always counts as default; a non-nullable value type is compared with a new default
    /// instance, such as 0 or false; a non-null reference or Nullable value never counts, so an
    /// empty string is still written.
    /// </summary>
    private static bool IsDefault(object? value, Type type)
    {
        if (value is null)
            return true;
        if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
            return value.Equals(Activator.CreateInstance(type));
        return false;
    }

    #endregion

    #region Inject (data to object)

    /// <summary>
    /// Turns plain data into an object of the given type.
    /// </summary>
    public object? Inject(object? data, Type targetType) => Inject(data, targetType, null);

    /// <summary>
    /// existing is the current value of the member being filled; it is only used when merging is
    /// on.
    /// </summary>
    private object? Inject(object? data, Type targetType, object? existing)
    {
        // Null read into a non-nullable value type gives its default, for example 0 for int.
        if (data is null)
            return targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null ? Activator.CreateInstance(targetType) : null;
        // From here on, a Nullable target is handled as its underlying type.
        targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;

        // an embedded type overrides the declared one
        if (data is IDictionary<string, object?> typedData && typedData.TryGetValue(TypeKey, out var typeName) && typeName is string typeNameString
            && Type.GetType(typeNameString) is { } embeddedType && targetType.IsAssignableFrom(embeddedType))
            targetType = embeddedType;

        // An object target keeps the data, as formatter containers or as plain collections
        // depending on the option.
        if (targetType == typeof(object))
            return _dictionaryDynamicValues ? data : ToPlain(data);
        // Data already of the target type is returned as is, except formatter containers, which
        // still go through dictionary or collection reading.
        if (targetType.IsInstanceOfType(data) && data is not SerializationDictionary && data is not SerializationArray)
            return data;

        // Simple targets, and byte arrays given as Base64 text, are parsed by FromSimple.
        if (GetSerializableType(targetType) != null || targetType == typeof(byte[]) && data is string)
            return FromSimple(data, targetType);

        // Without generic arguments, keys default to string and values to object.
        if (TokenDataFormatter.IsDictionary(targetType, out var keyType, out var valueType) || typeof(IDictionary).IsAssignableFrom(targetType))
            return InjectDictionary(data, targetType, keyType ?? typeof(string), valueType ?? typeof(object), existing);

        // Dictionaries are tested first, since they are enumerable too.
        if (typeof(IEnumerable).IsAssignableFrom(targetType))
            return InjectCollection(data, targetType);

        // Any other class needs an object in the data, unless literal strings are allowed.
        if (data is not IDictionary<string, object?> members)
        {
            if (_allowLiteralParameters && data is string literal)
                return ConvertLiteral(literal, targetType);
            throw new FormatException($"Can not read {data.GetType().Name} as {targetType}");
        }

        // An existing value is reused only when merging, when its type fits, and when the target
        // is a reference type.
        var instance = existing is not null && _mergeValues && targetType.IsInstanceOfType(existing) && !targetType.IsValueType
            ? existing
            : CreateInstance(targetType);
        var classMapping = GetClassMapping(targetType);
        // Members are read in data order; TypeKey and names with no mapping are ignored.
        foreach (var (name, value) in members)
        {
            if (name == TypeKey)
                continue;
            if (!classMapping.TryGetValue(name, out var mapping))
                continue;
            // only an object is merged into the current value (a computed getter of a plain value is not read)
            var current = _mergeValues && !mapping.Type.IsValueType && value is IDictionary<string, object?> ? mapping.GetValue(instance) : null;
            // Each member value is read recursively against the member's declared type and written
            // even through a setter-less auto property.
            mapping.SetValue(instance, Inject(value, mapping.Type, current));
        }
        return instance;
    }

    /// <summary>
    /// A parameterless constructor, public or not, is preferred; without one the object is created
    /// without running any constructor or field initializer.
    /// </summary>
    private static object CreateInstance(Type type)
    {
        if (type.IsValueType)
            return Activator.CreateInstance(type)!;
        var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
    }

    /// <summary>
    /// Turns formatter data into plain .NET collections (dictionaries of string to object, arrays of objects).
    /// </summary>
    private static object? ToPlain(object? data) => data switch
    {
        SerializationDictionary dictionary => dictionary.ToDictionary(kv => kv.Key, kv => ToPlain(kv.Value)),
        SerializationArray array => array.Select(ToPlain).ToArray(),
        _ => data
    };

    /// <summary>
    /// Tries a public static Parse(string) first, then a public constructor taking a string.
    /// </summary>
    private object? ConvertLiteral(string literal, Type targetType)
    {
        var parse = targetType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, [typeof(string)]);
        if (parse != null)
            return parse.Invoke(null, [literal]);
        var constructor = targetType.GetConstructor([typeof(string)]);
        if (constructor != null)
            return constructor.Invoke([literal]);
        throw new FormatException($"Can not read literal '{literal}' as {targetType}");
    }

    private object? FromSimple(object data, Type targetType)
    {
        // Non-string data is formatted in the invariant culture, so a double 1.5 becomes "1.5"
        // whatever the current culture.
        var text = data as string ?? (data is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : data.ToString());
        if (targetType == typeof(string))
            return data is bool b ? (b ? "true" : "false") : text;
        if (targetType == typeof(bool))
            return data is bool boolean ? boolean : bool.Parse(text!);
        if (targetType.IsEnum)
            return data is string enumText ? Enum.Parse(targetType, enumText, true) : Enum.ToObject(targetType, System.Convert.ChangeType(data, Enum.GetUnderlyingType(targetType), CultureInfo.InvariantCulture));
        if (targetType == typeof(char))
            return text!.Length > 0 ? text[0] : '\0';
        if (targetType == typeof(DateTime))
            return DateTime.Parse(text!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        if (targetType == typeof(DateTimeOffset))
            return DateTimeOffset.Parse(text!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        if (targetType == typeof(TimeSpan))
            return TimeSpan.Parse(text!, CultureInfo.InvariantCulture);
        if (targetType == typeof(Guid))
            return Guid.Parse(text!);
        if (targetType == typeof(Version))
            return Version.Parse(text!);
        if (targetType == typeof(Uri))
            return new Uri(text!, UriKind.RelativeOrAbsolute);
        // Type.GetType returns null when the name cannot be resolved.
        if (targetType == typeof(Type))
            return Type.GetType(text!);
        if (targetType == typeof(byte[]))
            return System.Convert.FromBase64String(text!);
        // Numbers are converted in the invariant culture, such as a long 5 into int 5 or "1.5"
        // into a double.
        return System.Convert.ChangeType(data is string ? text : data, targetType, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads an object of the data into a dictionary, converting keys and values to the given
    /// types.
    /// </summary>
    private object InjectDictionary(object data, Type targetType, Type keyType, Type valueType, object? existing)
    {
        if (data is not IDictionary<string, object?> entries)
            throw new FormatException($"Can not read {data.GetType().Name} as {targetType}");
        // An interface or abstract target such as IDictionary<K,V> is filled as a Dictionary<K,V>.
        var dictionaryType = targetType.IsInterface || targetType.IsAbstract
            ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType)
            : targetType;
        // When merging, entries are set into the existing dictionary, and entries missing from the
        // data stay in it.
        var dictionary = existing is IDictionary existingDictionary && _mergeValues && targetType.IsInstanceOfType(existing)
            ? existingDictionary
            : (IDictionary)CreateInstance(dictionaryType);
        foreach (var (key, value) in entries)
        {
            if (key == TypeKey)
                continue;
            // Keys are parsed from text, so "42" becomes 42 for int keys; values are read without
            // merging into earlier values.
            dictionary[FromSimple(key, keyType)!] = Inject(value, valueType);
        }
        return dictionary;
    }

    /// <summary>
    /// Reads an array of the data into an array, list, or other collection of the target type.
    /// </summary>
    private object InjectCollection(object data, Type targetType)
    {
        if (targetType == typeof(byte[]) && data is string base64)
            return System.Convert.FromBase64String(base64);
        // Strings and objects are enumerable too, so they are rejected explicitly.
        if (data is not IEnumerable items || data is string || data is IDictionary<string, object?>)
            throw new FormatException($"Can not read {data.GetType().Name} as {targetType}");
        var elementType = GetElementType(targetType) ?? typeof(object);
        // Items are collected in a List<T> first, which later steps copy into the target's own
        // shape.
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
        foreach (var item in items)
            list.Add(Inject(item, elementType));
        if (targetType.IsArray)
        {
            var array = Array.CreateInstance(elementType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
        // Covers List<T> and the interfaces it implements, such as IList<T>, IReadOnlyList<T> and
        // IEnumerable<T>.
        if (targetType.IsAssignableFrom(list.GetType()))
            return list;
        // an immutable array is built from the items (its Add gives a new array)
        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(System.Collections.Immutable.ImmutableArray<>))
            return typeof(System.Collections.Immutable.ImmutableArray).GetMethods()
                .First(m => m.Name == nameof(System.Collections.Immutable.ImmutableArray.CreateRange) && m.GetParameters() is [{ ParameterType: { IsGenericType: true } parameterType }]
                            && parameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .MakeGenericMethod(elementType).Invoke(null, [list])!;
        // a collection with a builder (such as EntryPath) is built by it from the items
        if (targetType.GetCustomAttribute<System.Runtime.CompilerServices.CollectionBuilderAttribute>() is { } collectionBuilder
            && collectionBuilder.BuilderType.GetMethod(collectionBuilder.MethodName, BindingFlags.Public | BindingFlags.Static) is { } buildMethod)
            return typeof(SerializationMapper).GetMethod(nameof(BuildCollection), BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(elementType, targetType)
                .Invoke(null, [Delegate.CreateDelegate(typeof(SpanBuilder<,>).MakeGenericType(elementType, targetType), buildMethod), list])!;
        // another collection: built from an enumerable (such as ServerNodes), or filled through its Add method
        if (targetType.GetConstructor([typeof(IEnumerable<>).MakeGenericType(elementType)]) is { } fromItems)
            return fromItems.Invoke([list]);
        // Last choice: create the collection and call its Add(T) for each item, in order.
        var collection = CreateInstance(targetType);
        var add = targetType.GetMethod("Add", [elementType]);
        if (add == null)
            throw new FormatException($"Can not fill collection {targetType}");
        foreach (var item in list)
            add.Invoke(collection, [item]);
        return collection;
    }

    /// <summary>
    /// Matches a static builder method taking a ReadOnlySpan of items and returning the collection.
    /// </summary>
    private delegate TCollection SpanBuilder<TItem, out TCollection>(ReadOnlySpan<TItem> items);

    /// <summary>
    /// The items are copied into a TItem array, which converts implicitly to the span the builder
    /// takes.
    /// </summary>
    private static TCollection BuildCollection<TItem, TCollection>(SpanBuilder<TItem, TCollection> builder, IList items)
        => builder(items.Cast<TItem>().ToArray());

    /// <summary>
    /// Gives the array element type, or T of IEnumerable&lt;T&gt; when the type is or implements
    /// it; for Dictionary&lt;string, int&gt; that is KeyValuePair&lt;string, int&gt;, and for
    /// ArrayList it is null.
    /// </summary>
    private static Type? GetElementType(Type collectionType)
    {
        if (collectionType.IsArray)
            return collectionType.GetElementType();
        var enumerableInterface = collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
            ? collectionType
            : collectionType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
        return enumerableInterface?.GetGenericArguments()[0];
    }

    #endregion
}
