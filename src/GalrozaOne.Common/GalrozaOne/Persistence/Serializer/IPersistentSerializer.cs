using System;

namespace GalrozaOne.Persistence.Serializer;

/// <summary>
/// Stores named values (settings) and reads them back.
/// </summary>
public interface IPersistentSerializer
{
    /// <summary>
    /// Loads the value saved under <paramref name="name"/>; false when none was saved.
    /// </summary>
    bool TryLoadValue(string name, Type valueType, out object? value);

    /// <summary>
    /// Saves a value under <paramref name="name"/>.
    /// </summary>
    void SaveValue(string name, Type valueType, object? value);
}
