using System.Runtime.Serialization;

namespace GalrozaOne.Serialization;

/// <summary>
/// Typed access to <see cref="SerializationInfo"/> values.
/// </summary>
public static class SerializationInfoExtensions
{
    /// <summary>
    /// Gets the value stored under <paramref name="name"/>.
    /// </summary>
    /// <exception cref="SerializationException">No value is stored under this name</exception>
    public static TValue GetValue<TValue>(this SerializationInfo info, string name)
        => (TValue)info.GetValue(name, typeof(TValue))!;

    /// <summary>
    /// Adds a value, with its declared type.
    /// </summary>
    public static void AddValue2<TValue>(this SerializationInfo info, string name, TValue value)
        => info.AddValue(name, value, typeof(TValue));

    /// <summary>
    /// Gets the value stored under <paramref name="name"/>, if there is one.
    /// </summary>
    public static bool TryGetValue<TValue>(this SerializationInfo info, string name, out TValue value)
    {
        foreach (var entry in info)
        {
            if (entry.Name != name)
                continue;
            value = (TValue)info.GetValue(name, typeof(TValue))!;
            return true;
        }
        value = default!;
        return false;
    }

    /// <summary>
    /// Gets the value stored under <paramref name="name"/>, or <paramref name="defaultValue"/> when there is none.
    /// </summary>
    public static TValue GetValueOrDefault<TValue>(this SerializationInfo info, string name, TValue defaultValue = default!)
        => info.TryGetValue<TValue>(name, out var value) ? value : defaultValue;
}
