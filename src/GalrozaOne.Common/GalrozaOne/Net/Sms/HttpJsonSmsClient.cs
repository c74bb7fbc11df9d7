/*
 * Base class for SMS clients that post JSON: a subclass supplies a serializable object, which is
 * written into the request body with a JSON content type.
 */
using GalrozaOne.Http;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Serialization;

namespace GalrozaOne.Net.Sms;

public abstract class HttpJsonSmsClient : HttpSmsClient
{
    private readonly DataContractJsonSerializer _serializer = new(
        DataContractSerializationMapperOptions.AllowMixJsonXmlCase
        | DataContractSerializationMapperOptions.AllowNoDataContractObjects
        | DataContractSerializationMapperOptions.MapProperties, JsonFormatterOptions.NoSpace
    );
    protected HttpJsonSmsClient(Uri apiUri, ProxyConfiguration proxyConfiguration) : base(apiUri, proxyConfiguration)
    {
    }

    protected abstract object GetSerializableSms(Sms sms);

    protected override void WriteContent(HttpRequest httpRequest, Sms sms, string userInfo)
    {
        httpRequest.SetHeader("Content-Type", "application/json");
        var serializableSms = GetSerializableSms(sms);
        // Serializes with the object's runtime type, so the subclass's concrete type, not object,
        // drives the output.
        _serializer.Serialize(httpRequest.ContentStream, serializableSms, serializableSms.GetType());
    }
}
