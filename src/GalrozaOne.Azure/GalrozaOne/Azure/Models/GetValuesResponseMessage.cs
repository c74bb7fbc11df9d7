/*
 * Reads a response's "value" JSON array as TValue items, and its "@odata.null" flag as IsNull,
 * which is false when the flag is absent or not a boolean.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Azure.Models;

public class GetValuesResponseMessage<TValue> : ResponseModel
{
    public bool IsNull
    {
        get
        {
            if (Dictionary.TryGetValue("@odata.null", out var odataNull) && odataNull is JValue value && value.Value is bool isNull)
                return isNull;
            return false;
        }
    }

    private JArray _value => (JArray)Dictionary["value"];

    /// <summary>
    /// Each read converts the whole array again into a new TValue array.
    /// </summary>
    public ICollection<TValue> Value => _Value;

    private TValue[] _Value => _value.Select(item => item.ToObject<TValue>()).ToArray();
}
