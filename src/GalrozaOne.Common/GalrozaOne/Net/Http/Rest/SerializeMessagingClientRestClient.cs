namespace GalrozaOne.Net.Http.Rest
{
    using GalrozaOne.MrAdvice.Advice;
    using GalrozaOne.Remoting;
    using GalrozaOne.Serialization;
    using System.Reflection;

    using static GalrozaOne.Serialization.DataContractSerializationMapperOptions;
    using static GalrozaOne.Serialization.JsonFormatterOptions;

    /// <summary>
    /// A <see cref="RestClient" /> over <see cref="IMessagingClient"/>.
    /// </summary>
    public class SerializeMessagingClientRestClient : IMethodAdvice
    {
        /// <summary>
        /// The serializer
        /// </summary>
        private readonly Serializer _serializer =
            Serializer.CreateGalrozaOneJsonDataContractSerializer(NoSpace, EmbedTypesInMetadataWhenNeeded | AllowNoDataContractObjects | MapProperties | MapFields | AllowMixJsonXmlCase | BytesAsBase64String);
        /// <summary>
        /// The messaging client
        /// </summary>
        private readonly IMessagingClient _messagingClient;
        private readonly byte _origin;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializeMessagingClientRestClient"/> class.
        /// </summary>
        /// <param name="messagingClient">The messaging client.</param>
        /// <param name="origin">The origin of the messages (0 is a ping).</param>
        public SerializeMessagingClientRestClient(IMessagingClient messagingClient, byte origin)
        {
            _messagingClient = messagingClient;
            _origin = origin;
        }

        /// <summary>
        /// Advises the specified invocation.
        /// </summary>
        /// <param name="context">The context.</param>
        void IMethodAdvice.Advise(MethodAdviceContext context)
        {
            // Only methods are expected here; a constructor as target would fail this cast.
            var method = (MethodInfo)context.TargetMethod;
            // The call is built from the advised method and its arguments and sent whole as one
            // serialized request.
            var call = RestClient.GetCall(null, method, context.Arguments, null);

            // The message is disposed when Advise returns, after the response has been read.
            using var message = _messagingClient.Send(_origin);
            // The request must be fully written before the response stream is asked for, since the
            // server reads the request first.
            _serializer.Serialize(message.RequestStream, call);
            var responseStream = message.GetResponseStream();
            // For void methods the response is obtained but never read, and ReturnValue is left
            // untouched.
            if (method.ReturnType != typeof(void))
                context.ReturnValue = _serializer.Deserialize(responseStream, method.ReturnType);
        }
    }
}
