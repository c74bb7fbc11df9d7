/// <summary>
/// Converts values to and from HTTP bodies. ToHttpContent wraps a value as request content,
/// ToPayload turns a value into a payload and media type, and FromPayload reads a payload back as a
/// typed result based on the content type and a base64 flag.
/// </summary>
internal static class ContentConverter
{
    public static System.Net.Http.HttpContent ToHttpContent(object value)
    {
        // Null input gives no content at all rather than an empty body.
        if (value == null)
        {
            return null;
        }
        System.Net.Http.HttpContent httpContent;
        if ((httpContent = value as System.Net.Http.HttpContent) != null)
        {
            return httpContent;
        }
        string text;
        if ((text = value as string) != null)
        {
            // StringContent labels plain strings text/plain by default.
            return new System.Net.Http.StringContent(text);
        }
        // Any other object is serialized with Json.NET and relabelled as application/json.
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(value);
        System.Net.Http.StringContent content = new System.Net.Http.StringContent(json);
        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
        return content;
    }

    public static System.ValueTuple<object, string> ToPayload(object value)
    {
        // Streams and byte arrays are not supported and throw NotImplementedException.
        if (value is System.IO.Stream)
        {
            throw new System.NotImplementedException();
        }
        if (value is byte[])
        {
            throw new System.NotImplementedException();
        }
        string text;
        if ((text = value as string) != null)
        {
            return new System.ValueTuple<object, string>(text, "text/plain");
        }
        if (value != null)
        {
            // Other values become a JObject with no media type; JObject.FromObject throws for
            // values that do not serialize to a JSON object, such as a number.
            return new System.ValueTuple<object, string>(Newtonsoft.Json.Linq.JObject.FromObject(value), null);
        }
        else
        {
            return new System.ValueTuple<object, string>(null, null);
        }
    }

    private static TResult FromPayload<TResult>(object payload, System.Net.Http.Headers.MediaTypeHeaderValue contentType, bool isBase64)
    {
        // A missing media type is handled as JSON.
        if (contentType?.MediaType == null || GalrozaOne.Http.KnownMimeTypes.IsJson(contentType.MediaType))
        {
            if (typeof(TResult) == typeof(string))
            {
                // A string result gets the payload text unparsed.
                return (TResult)(object)(payload == null ? null : payload.ToString());
            }
            string json = payload.ToString();
            return typeof(GalrozaOne.Azure.Models.MappedObject).IsAssignableFrom(typeof(TResult)) ? GalrozaOne.Azure.Models.MappedObject.Create<TResult>(json) : Newtonsoft.Json.JsonConvert.DeserializeObject<TResult>(json);
        }
        // Plain text converts only to a Stream, decoded from base64 or encoded as UTF-8 depending
        // on isBase64; every other case ends in NotImplementedException.
        if (contentType.MediaType == "text/plain")
        {
            string text;
            if ((text = payload as string) != null)
            {
                if (typeof(TResult) == typeof(System.IO.Stream))
                {
                    return (TResult)(object)new System.IO.MemoryStream(isBase64 ? GalrozaOne.Utility.StringExtensions.Base64ToBytes(text) : System.Text.Encoding.UTF8.GetBytes(text));
                }
            }
        }
        throw new System.NotImplementedException();
    }
}
