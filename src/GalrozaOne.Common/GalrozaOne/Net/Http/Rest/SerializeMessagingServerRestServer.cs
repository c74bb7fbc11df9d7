namespace GalrozaOne.Net.Http.Rest
{
    using GalrozaOne.Remoting;
    using GalrozaOne.Serialization;
    using System.Collections.Generic;

    using static GalrozaOne.Serialization.DataContractSerializationMapperOptions;
    using static GalrozaOne.Serialization.JsonFormatterOptions;
    /// <summary>
    /// A <see cref="RestServer" /> over <see cref="IMessagingServer"/>.
    /// </summary>
    public class SerializeMessagingServerRestServer
    {
        /// <summary>
        /// The serializer
        /// </summary>
        private readonly Serializer _serializer =
            Serializer.CreateGalrozaOneJsonDataContractSerializer(NoSpace, EmbedTypesInMetadataWhenNeeded | AllowNoDataContractObjects | MapProperties | MapFields | AllowMixJsonXmlCase | BytesAsBase64String);
        /// <summary>
        /// The rest server
        /// </summary>
        private readonly RestServer _restServer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializeMessagingServerRestServer"/> class.
        /// </summary>
        /// <param name="messagingServer">The messaging server.</param>
        /// <param name="restServer">The rest server.</param>
        public SerializeMessagingServerRestServer(IMessagingServer messagingServer, RestServer restServer)
        {
            // The handler is attached in the constructor, so messages arriving afterwards are
            // served for the lifetime of the messaging server.
            _restServer = restServer;
            messagingServer.Message += MessagingServerOnMessage;
        }

        /// <summary>
        /// Callback for server messages.
        /// Each message contains a request, owned by the server,
        /// and the client is waiting for a response when the call returns.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MessageEventArgs"/> instance containing the event data.</param>
        private void MessagingServerOnMessage(object sender, MessageEventArgs e)
        {
            // The server must use the same serializer options as the client, or the RestCall will
            // not round-trip.
            var call = _serializer.Deserialize<RestCall>(e.Message.RequestStream);
            var arguments = new Dictionary<string, RestArgument>();
            // An override method, when present, takes precedence over the request method for
            // routing; path and query arguments are collected into arguments.
            var restMethod = _restServer.FindMethod(call.OverrideMethod ?? call.RequestMethod, call.Path, call.Query, arguments);
            var argumentCasting = new Dictionary<string, int>();
            // Parameters are built from path, post data and the arguments found during routing, so
            // FindMethod must run first.
            var parameters = _restServer.GetParameters(restMethod, call.Path, call.PostData, call.PostDataType, arguments, argumentCasting);
            // Exceptions from the invoked method propagate out of the event handler; nothing is
            // written to the response in that case.
            var result = restMethod.Method.Invoke(restMethod.Instance, parameters);
            // Void methods write no response body, matching the client, which reads none for void.
            if (restMethod.Method.ReturnType != typeof(void))
                _serializer.Serialize(e.Message.GetResponseStream(), result, restMethod.Method.ReturnType);
        }
    }
}
