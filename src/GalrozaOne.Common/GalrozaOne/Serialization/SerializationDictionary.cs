using System;
using System.Collections.Generic;

namespace GalrozaOne.Serialization;

/// <summary>
/// A dictionary read by a data formatter; keys are names, values are plain data.
/// </summary>
public class SerializationDictionary : Dictionary<string, object?>
{
    public SerializationDictionary()
    {
    }

    public SerializationDictionary(IDictionary<string, object?> dictionary)
        : base(dictionary)
    {
    }
}
