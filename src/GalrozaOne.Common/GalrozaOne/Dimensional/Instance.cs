using GalrozaOne.Log;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reflection;

namespace GalrozaOne.Dimensional;

/// <summary>
/// Instance name
/// </summary>
public class Instance<TValue>
    where TValue : AnyValue
{
    private readonly string _name;

    /// <summary>
    /// Initializes a new instance of the <see cref="Instance{TValue}"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public Instance(string name)
    {
        // The name is fixed at construction; sub-instances are new objects with derived names.
        _name = name;
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name => _name;

    /// <summary>
    /// Adds the specified log9 tuple.
    /// </summary>
    /// <param name="log9Entry">The log9 tuple.</param>
    /// <param name="v">The v.</param>
    public Log9Entry Add(Log9Entry log9Entry, TValue v) => log9Entry.WithValue(v, Name);
    /// <summary>
    /// Adds the specified dictionary.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    /// <param name="v">The v.</param>
    public void Add(IDictionary<string, AnyValue> dictionary, TValue v) => dictionary.Add(Name, v);
    /// <summary>
    /// Adds the specified dictionary.
    /// </summary>
    /// <typeparam name="TEnum">The type of the enum.</typeparam>
    /// <param name="dictionary">The dictionary.</param>
    /// <param name="values">The values.</param>
    public void Add<TEnum>(IDictionary<string, AnyValue> dictionary, IReadOnlyDictionary<TEnum, TValue> values)
        where TEnum : struct, IConvertible
    {
        // Each key is written under its own sub-name; Add on the dictionary throws when a sub-name
        // is already present.
        values.ForEach(kv => GetSubInstance(kv.Key).Add(dictionary, kv.Value));
    }
    /// <summary>
    /// Adds the specified dictionary.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    /// <param name="v">The value.</param>
    public void SafeAdd(IDictionary<string, AnyValue> dictionary, TValue v)
    {
        // Null values are skipped here, while Add passes them through unchanged.
        if (v != null)
            Add(dictionary, v);
    }
    /// <summary>
    /// Adds the specified dictionary.
    /// </summary>
    /// <typeparam name="TEnum">The type of the enum.</typeparam>
    /// <param name="dictionary">The dictionary.</param>
    /// <param name="values">The values.</param>
    public void SafeAdd<TEnum>(IDictionary<string, AnyValue> dictionary, IReadOnlyDictionary<TEnum, TValue> values)
        where TEnum : struct, IConvertible
    {
        if (values != null)
            Add(dictionary, values);
    }

    /// <summary>
    /// Tries the get.
    /// </summary>
    /// <param name="log9Entry">The log9 tuple.</param>
    public TValue TryGet(Log9Entry log9Entry) => log9Entry?.TryGet<TValue>(Name);

    /// <summary>
    /// Tries the get.
    /// </summary>
    /// <typeparam name="TEnum">The type of the enum.</typeparam>
    /// <param name="log9Entry">The log9 tuple.</param>
    public ImmutableDictionary<TEnum, TValue> TryGetSubValues<TEnum>(Log9Entry log9Entry)
        where TEnum : struct, IConvertible => EnumerateSubValues<TEnum>(log9Entry).ToImmutableDictionary();

    private IEnumerable<KeyValuePair<TEnum, TValue>> EnumerateSubValues<TEnum>(Log9Entry log9Entry)
        where TEnum : struct, IConvertible
    {
        foreach (var e in EnumUtility.EnumerateValues<TEnum>())
        {
            // Each member is looked up under its own sub-name, so only values written under that
            // exact name are found.
            var value = GetSubInstance(e).TryGet(log9Entry);
            // Members with no stored value are skipped, so the resulting dictionary holds only the
            // keys that were present in the entry.
            if (value == null)
                continue;
            yield return new KeyValuePair<TEnum, TValue>(e, value);
        }
    }

    /// <summary>
    /// Gets the sub instance.
    /// </summary>
    /// <typeparam name="TEnum">The type of the enum.</typeparam>
    /// <param name="enum">The enum.</param>
    public Instance<TValue> GetSubInstance<TEnum>(TEnum @enum)
        where TEnum : struct, IConvertible
    {
        // A value that does not match a named member, such as a combination of flags or an
        // undefined integer, has no name and cannot be turned into a sub-instance.
        var name = Enum.GetName(typeof(TEnum), @enum);
        if (name == null)
            throw new InvalidOperationException();
        // Each enum member is expected to be declared once, so Single() finds exactly one member
        // for the name; the Description attribute, when present, overrides the lowercased member
        // name.
        var description = typeof(TEnum).GetMember(name).Single().GetCustomAttribute<DescriptionAttribute>()?.Description;
        if (description == null)
            description = name.ToLower();
        // Sub-names take the form "base-suffix", so a base "latency" with a member Read that has
        // no description becomes "latency-read".
        return new Instance<TValue>(Name + "-" + description);
    }

    /// <summary>
    /// Gets the sub instances.
    /// </summary>
    /// <typeparam name="TEnum">The type of the enum.</typeparam>
    public IEnumerable<Instance<TValue>> GetSubInstances<TEnum>()
        where TEnum : struct, IConvertible
    {
        foreach (var name in EnumUtility.EnumerateValues<TEnum>())
            yield return GetSubInstance(name);
    }
}
