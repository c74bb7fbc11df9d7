using GalrozaOne.Http;
using System;
using System.Collections;

namespace GalrozaOne.Net.Http.Rest
{
    /// <summary>
    /// Event arguments for incoming REST request event
    /// </summary>
    /// <seealso cref="EventArgs" />
    public class ProcessRestRequestEventArgs : EventArgs
    {
        /// <summary>
        /// The HTTP request
        /// </summary>
        private HttpRequest _httpRequest;
        /// <summary>
        /// The response message
        /// </summary>
        private HttpResponse _responseMessage;
        /// <summary>
        /// The HTTP request context
        /// </summary>
        private HttpRequestContext _httpRequestContext;
        /// <summary>
        /// The REST request data
        /// </summary>
        private readonly Hashtable _restRequestData = new Hashtable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessRestRequestEventArgs" /> class.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="httpResponse">The HTTP response message.</param>
        /// <param name="httpRequestContext">The HTTP request context.</param>
        public ProcessRestRequestEventArgs(HttpRequest httpRequest, HttpResponse httpResponse, HttpRequestContext httpRequestContext)
        {
            // The properties are set through their setters, so the fields and the properties
            // always hold the same references.
            HttpRequest = httpRequest;
            HttpResponse = httpResponse;
            HttpRequestContext = httpRequestContext;
        }

        /// <summary>
        /// Gets or sets the HTTP request.
        /// </summary>
        public HttpRequest HttpRequest
        {
            get => _httpRequest;
            set => _httpRequest = value;
        }

        /// <summary>
        /// Gets or sets the response message.
        /// </summary>
        public HttpResponse HttpResponse
        {
            get => _responseMessage;
            set => _responseMessage = value;
        }

        /// <summary>
        /// Gets or sets the HTTP request context.
        /// </summary>
        public HttpRequestContext HttpRequestContext
        {
            get => _httpRequestContext;
            set => _httpRequestContext = value;
        }

        /// <summary>
        /// Gets local data (REST)
        /// </summary>
        public Hashtable Data
        {
            // Read-only reference: handlers share one table per request and can add entries, but
            // cannot replace it.
            get => _restRequestData;
        }
    }
}
