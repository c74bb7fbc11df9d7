/*
 * Turns the array under the "value" key of the mapped dictionary into a typed collection.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GalrozaOne.AzureFileSystem.Models;

public class ValueMappedObject<TValue> : MappedObject
{
    private JArray GetValueFromDictionary()
    {
        return (JArray)Dictionary["value"];
    }

    public ICollection<TValue> Value
    {
        get
        {
            // Each read converts every element again into a new array, and Add or Remove on it
            // throws NotSupportedException.
            return GetValue();
        }
    }

    private TValue[] GetValue()
    {
        var valueProperty = GetValueFromDictionary();
        return valueProperty.Select(v => v.ToTypedObject<TValue>()).ToArray();
    }
}
