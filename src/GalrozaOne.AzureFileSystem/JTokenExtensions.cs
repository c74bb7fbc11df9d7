using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.Convert;
using GalrozaOne.Utility;
using Newtonsoft.Json.Linq;

/// <summary>
/// Extensions for JSon<see cref="JToken"/>.
/// </summary>
internal static class JTokenExtensions
{
    /// <summary>
    /// Converts from a JToken to some actual type
    /// </summary>
    /// <typeparam name="TObject">Type of target object</typeparam>
    /// <param name="token">The token.</param>
    /// <returns>
    /// Converted object
    /// </returns>
    public static TObject? ToTypedObject<TObject>(this JToken token)
    {
        return (TObject?)token.ToObjectOfType(typeof(TObject));
    }

    /// <summary>
    /// Converts from a JToken to some actual type
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="objectType">Target type</param>
    /// <returns>
    /// Converted object
    /// </returns>
    public static object? ToObjectOfType(this JToken token, Type objectType)
    {
        // Mapped models are built from the JSON object through MappedObject.Create rather than the
        // serializer (before the collection case: a MappedObject is a JObject, hence a collection).
        if (typeof(MappedObject).IsAssignableFrom(objectType) && token is JObject jObject)
            return MappedObject.Create(jObject, objectType);

        // A JSON array read as a collection type has each element converted recursively to the
        // element type (a byte array sent as a base64 string is left to the deserializer).
        if (objectType.IsCollection(out Type typedType) && token is JArray jArray)
        {
            var enumeration = jArray.Select(jValue => jValue.ToObjectOfType(typedType));
            // Interfaces and arrays cannot be constructed directly, so the sequence is converted;
            // any other collection type must have a constructor taking the enumeration.
            var typedEnumeration = ((IEnumerable)enumeration).ToTypedEnumeration(typedType);
            if (objectType.IsInterface || objectType.IsArray)
                return typedEnumeration.ConvertCollection(objectType);
            return Activator.CreateInstance(objectType, typedEnumeration);
        }

        // Everything else falls back to the Newtonsoft.Json deserializer.
        return token.ToObject(objectType);
    }
}
