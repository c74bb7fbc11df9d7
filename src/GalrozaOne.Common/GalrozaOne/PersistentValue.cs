using GalrozaOne.Serialization.Settings;

namespace GalrozaOne;

/// <summary>
/// Persistent value (not generic)
/// </summary>
public class PersistentValue
{
    /// <summary>
    /// The serializer
    /// </summary>
    protected static readonly SettingsPersistentSerializer Serializer = new(null);
}

/// <summary>
/// Persistent value
/// </summary>
/// <typeparam name="TValue">The type of the value.</typeparam>
public class PersistentValue<TValue> : PersistentValue
{
    /// <summary>
    /// The name
    /// </summary>
    private readonly string persistentName;
    /// <summary>
    /// The value loaded
    /// </summary>
    private bool isLoaded;
    /// <summary>
    /// The value
    /// </summary>
    private TValue cachedValue;
    /// <summary>
    /// Initializes a new instance of the <see cref="PersistentValue{TValue}"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public PersistentValue(string name)
    {
        persistentName = name;
        isLoaded = false;
        cachedValue = default;
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public TValue Value
    {
        get
        {
            if (isLoaded)
                return cachedValue;
            // A failed load leaves the default from the constructor, and isLoaded is still set, so
            // a missing setting is looked up only once and default is returned from then on.
            if (Serializer.TryLoadValue(persistentName, typeof(TValue), out var rawValue))
                cachedValue = (TValue)rawValue;
            isLoaded = true;
            return cachedValue;
        }
        set
        {
            // Saving comes before the cache is updated, so if SaveValue throws, the cached value
            // and the loaded flag stay as they were.
            Serializer.SaveValue(persistentName, typeof(TValue), value!);
            isLoaded = true;
            cachedValue = value;
        }
    }
}
