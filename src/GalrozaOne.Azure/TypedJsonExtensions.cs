/// <summary>
/// Converts a JSON token to a requested CLR type by recursion. Collections are converted element by
/// element, MappedObject types are built from JSON objects, and everything else goes through
/// JToken.ToObject.
/// </summary>
internal static class TypedJsonExtensions
{
    public static TObject ToTyped<TObject>(this Newtonsoft.Json.Linq.JToken token)
    {
        TObject result = (TObject)ToTyped(token, typeof(TObject));
        return result;
    }

    public static object ToTyped(this Newtonsoft.Json.Linq.JToken token, System.Type type)
    {
        System.Type itemType = null;
        if (GalrozaOne.Utility.TypeUtility.IsCollection(type, ref itemType))
        {
            // The token must be a JArray, or the cast throws; elements are converted lazily when
            // enumerated.
            System.Collections.Generic.IEnumerable<object> items = System.Linq.Enumerable.Select<Newtonsoft.Json.Linq.JToken, object>((Newtonsoft.Json.Linq.JArray)token, item => ToTyped(item, itemType));
            // Interface and array targets go through ConvertCollection; concrete types must have a
            // constructor taking the typed sequence, such as List<T>.
            if (type.IsInterface || type.IsArray)
            {
                return GalrozaOne.Convert.CollectionConverter.ConvertCollection(GalrozaOne.Utility.EnumerableExtensions.ToTypedEnumeration(items, itemType), type);
            }
            else
            {
                return System.Activator.CreateInstance(type, new object[] { GalrozaOne.Utility.EnumerableExtensions.ToTypedEnumeration(items, itemType) });
            }
        }
        if (typeof(GalrozaOne.Azure.Models.MappedObject).IsAssignableFrom(type))
        {
            Newtonsoft.Json.Linq.JObject jObject;
            // A MappedObject target with a non-object token falls through to ToObject.
            if ((jObject = token as Newtonsoft.Json.Linq.JObject) != null)
            {
                return GalrozaOne.Azure.Models.MappedObject.Create((System.Collections.Generic.IDictionary<string, Newtonsoft.Json.Linq.JToken>)jObject, type);
            }
        }
        return token.ToObject(type);
    }
}
