/*
 * Holds a data-contract description of one REST call: verb, optional override verb, path, query,
 * body with its content type, authentication type and headers. The public constructor routes its
 * verb through DecodeVerb, so a GET that carries a body is stored as POST with GET kept as the
 * override verb. The properties are init-only, so values are fixed once construction or an object
 * initializer finishes. The protected constructor leaves every field at its default except
 * Headers, which starts as an empty dictionary.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.Serialization;

namespace GalrozaOne.Net.Http.Rest
{
    [DataContract(Name = "RestCall")]
    public class RestCall
    {
        private readonly string _requestMethod;
        private readonly string _overrideMethod;
        private readonly string _path;
        private readonly string _query;
        private readonly byte[] _postData;
        private readonly string _postDataType;
        private readonly RestMethodAuthenticationType _authenticationType;
        /// <summary>
        /// The field is readonly, but the dictionary itself stays mutable, so headers can be added
        /// after construction and are then copied into the outgoing request.
        /// </summary>
        private readonly IDictionary<string, string> _headers = new Dictionary<string, string>();

        public RestCall(string verb, string path, string query, byte[] postData, string postDataType, RestMethodAuthenticationType authenticationType)
        {
            (string requestMethod, string overrideMethod) = DecodeVerb(verb, postData != null);
            RequestMethod = requestMethod;
            OverrideMethod = overrideMethod;
            Path = path;
            Query = query;
            PostData = postData;
            PostDataType = postDataType;
            AuthenticationType = authenticationType;
        }

        protected RestCall()
        {
        }

        [DataMember(Name = "RequestVerb")]
        public string RequestMethod
        {
            get => _requestMethod;
            init => _requestMethod = value;
        }

        /// <summary>
        /// A null override verb is left out of the serialized form.
        /// </summary>
        [DataMember(Name = "OverrideVerb", EmitDefaultValue = false)]
        public string OverrideMethod
        {
            get => _overrideMethod;
            init => _overrideMethod = value;
        }

        [DataMember(Name = "Path")]
        public string Path
        {
            get => _path;
            init => _path = value;
        }

        [DataMember(Name = "Query")]
        public string Query
        {
            get => _query;
            init => _query = value;
        }

        [DataMember(Name = "PostData")]
        public byte[] PostData
        {
            get => _postData;
            init => _postData = value;
        }

        [DataMember(Name = "PostDataType")]
        public string PostDataType
        {
            get => _postDataType;
            init => _postDataType = value;
        }

        [DataMember(Name = "AuthenticationType")]
        public RestMethodAuthenticationType AuthenticationType
        {
            get => _authenticationType;
            init => _authenticationType = value;
        }

        [DataMember(Name = "Headers")]
        public IDictionary<string, string> Headers
        {
            get => _headers;
            init => _headers = value;
        }

        /// <summary>
        /// Converts the request verb to an actual method (or actually an attribute 'override method').
        /// </summary>
        /// <param name="verb">The verb.</param>
        /// <param name="preferBody">if set to <c>true</c> it will prefer body upon query string.</param>
        /// <returns></returns>
        private static (string, string) DecodeVerb(string verb, bool preferBody)
        {
            // The comparison is case-sensitive, so only "GET" is matched. Example: ("GET", true)
            // gives ("POST", "GET"), while ("GET", false) and ("PUT", true) come back unchanged
            // with a null override.
            if (verb == "GET" && preferBody)
                return ("POST", verb);
            return (verb, null);
        }
    }
}
