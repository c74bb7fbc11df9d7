using System.Collections.Generic;

namespace GalrozaOne.Serialization;

/// <summary>
/// An array read by a data formatter; items are plain data.
/// </summary>
public class SerializationArray : List<object?>
{
    public SerializationArray()
    {
    }

    public SerializationArray(IEnumerable<object?> items)
        : base(items)
    {
    }
}
