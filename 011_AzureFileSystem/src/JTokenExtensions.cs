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

        // For collection types, the token must be a JArray; each element is converted recursively
        // to the element type.
        if (objectType.IsCollection(out Type typedType))
        {
            var enumeration = ((JArray)token).Select(jValue => jValue.ToObjectOfType(typedType));
            // Interfaces and arrays cannot be constructed directly, so the sequence is converted;
            // any other collection type must have a constructor taking the enumeration.
            if (objectType.IsInterface || objectType.IsArray)
                return ((IEnumerable)enumeration).ToTypedEnumeration(typedType).ConvertCollection(objectType);
            return Activator.CreateInstance(objectType, enumeration);
        }

        // Everything else falls back to the Newtonsoft.Json deserializer.
        return token.ToObject(objectType);
    }
}
