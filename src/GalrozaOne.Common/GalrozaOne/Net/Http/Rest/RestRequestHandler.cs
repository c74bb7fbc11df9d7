/*
 * Routes one HTTP request to a REST method, invokes it and builds the HTTP response.
 * ProcessRequest answers CORS preflight OPTIONS requests directly, resolves the method (an
 * X-HTTP-Method-Override header takes precedence over the real method), and asks the overridable
 * Allow hook for permission. For write requests that carry an ETag header, identical requests are
 * serialized through a per-key lock, and a repeat of one that already succeeded within five
 * minutes is bounced. Request headers and connection details reach the method as "http:"
 * parameters, and "http:" entries it returns become response headers. The Processing and Processed
 * events bracket the invocation.
 */
using GalrozaOne.Aspect;
using GalrozaOne.Cache;
using GalrozaOne.Events;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Log;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace GalrozaOne.Net.Http.Rest
{
    /// <summary>
    /// Processes REST requests
    /// </summary>
    /// <seealso cref="GalrozaOne.Http.IHttpRequestHandler" />
    [LightDispose]
    public class RestRequestHandler : RestServer, IHttpRequestHandler, IDisposable, IAutoDisposable
    {
        /// <summary>
        /// True if CORS requests are allowed
        /// </summary>
        private readonly bool _allowCors;

        /// <summary>
        /// Request keys that have already been processed successfully
        /// </summary>
        private readonly ICache<string, bool> _eTagEffect = new MemoryCache<string, bool>(UnitsUtility.Minutes(5));

        /// <summary>
        /// Request locker
        /// </summary>
        private readonly LocalLock<string> _requestLocker = new LocalLock<string>();

        /// <summary>
        /// Occurs when request is being processed.
        /// </summary>
        public EventHandler<ProcessRestRequestEventArgs>? Processing;
        /// <summary>
        /// Occurs when request has been processed.
        /// </summary>
        public EventHandler<ProcessRestRequestEventArgs>? Processed;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestRequestHandler"/> class.
        /// </summary>
        /// <param name="allowCors">if set to <c>true</c> allows CORS.</param>
        public RestRequestHandler(bool allowCors = true)
        {
            _allowCors = allowCors;
        }

        /// <summary>
        /// Nothing to release here: the cache and lock fields are not disposed by this method.
        /// </summary>
        void IAutoDisposable.LightDispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets the method from HTTP request
        /// </summary>
        /// <param name="httpRequest">The httpRequest.</param>
        /// <returns></returns>
        private static string GetMethod(HttpRequest httpRequest)
        {
            // special handling, common due to POST/PUT/DELETE requests from a browser, that only supports GET/POST
            var overrideMethod = httpRequest["X-HTTP-Method-Override"];
            // The override header wins when it is non-empty, so a browser POST carrying
            // "X-HTTP-Method-Override: DELETE" is routed as DELETE.
            if (!overrideMethod.IsNullOrEmpty())
                return overrideMethod;
            return httpRequest.Method;
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public HttpResponse? ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
        {
            HttpResponse? httpResponse = null;
            // Case-insensitive keys let the lookup of "http:host" below match a header stored as
            // "http:Host".
            Dictionary<string, RestArgument> parameters = new Dictionary<string, RestArgument>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // options? easy, done already
                if (_allowCors)
                {
                    // This check uses the real method, not the override, so only a genuine OPTIONS
                    // request is treated as a preflight.
                    if (httpRequest.Method == "OPTIONS")
                    {
                        // Returns null, just as an unmatched route does, when no method matches
                        // the requested preflight method and path.
                        return this.GetOptionResponse(httpRequest, parameters);
                    }
                }
                var method = GetMethod(httpRequest);
                var m = FindMethod(method, httpRequest.AbsolutePath, httpRequest.Query, parameters);
                // Null means no REST method matches this method and path, so this handler leaves
                // the request unanswered.
                if (m == null)
                    return null;
                httpResponse = new HttpResponse(HttpStatusCode.OK, httpRequest.HttpVersion);
                // maybe override allow-origin?
                if (_allowCors)
                {
                    httpResponse.SetHeader("Access-Control-Allow-Origin", "*");
                }
                // Allow may set its own error status; only if it left 200 is one chosen here: 401
                // when no user is authenticated, otherwise 403.
                if (!Allow(httpRequest, httpResponse, m, context, parameters))
                {
                    // shortuct, return Forbidden if not
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                        httpResponse.StatusCode = context.AuthenticatedUserName.IsNullOrEmpty() ? HttpStatusCode.Unauthorized : HttpStatusCode.Forbidden;
                    return httpResponse;
                }

                // next: bounce request if already processed
                var requestKey = GetRequestKey(httpRequest);
                // A null key yields a null zone, and using on null is a no-op, so requests without
                // a key run unserialized. Holding the zone until the key is stored below makes a
                // concurrent duplicate wait and then get bounced.
                using (GetConcurrencyZone(requestKey))
                {
                    if (requestKey != null)
                        Log9.WriteDebug($"ETag: {requestKey}");
                    // Checked inside the zone so that a duplicate that waited on the lock sees the
                    // key its predecessor just stored.
                    var bouncedResult = BouncedResult(httpRequest, requestKey);
                    if (bouncedResult != null)
                    {
                        httpResponse = bouncedResult;
                        return httpResponse;
                    }

                    var content = default(byte[]);
                    // The body is buffered fully into a byte array; content stays null when the
                    // request has none.
                    if (httpRequest.HasContent)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            httpRequest.ContentStream.Copy(memoryStream);
                            content = memoryStream.ToArray();
                        }
                    }
                    else
                        content = null;

                    // simple trick: all other parameters are provided as "http:XXXX"
                    foreach (var headerName in httpRequest.Tags)
                        parameters[$"http:{headerName}"] = new RestArgument(string.Join(Environment.NewLine, httpRequest.GetHeaders(headerName, false)), false);
                    // These "$"-suffixed names cannot collide with real header names, and carry
                    // connection details to the method like headers do.
                    parameters["http:clientip$"] = new RestArgument(context.ClientAddress?.ToString(), false);
                    parameters["http:clientendpoint$"] = new RestArgument(context.ClientEndPoint?.ToString(), false);
                    parameters["http:nocache$"] = new RestArgument((httpRequest.CacheControl).NoCache.ToString(), false);

                    // log it
                    if (!parameters.TryGetValue("http:host", out var hostArgument) || hostArgument.LiteralValue.IsNullOrEmpty() || hostArgument.LiteralValue == "null")
                    {
                        Log9.WriteDebug($"Request did not contain any host header, using from TLS connection SNI {context.ConnectionStream.HostName}");
                        if (context.ConnectionStream.HostName != null)
                            parameters["http:host"] = new RestArgument(context.ConnectionStream.HostName, false);
                    }

                    var processingEventArgs = new ProcessRestRequestEventArgs(httpRequest, httpResponse, context);
                    this.Processing.Raise(this, processingEventArgs);

                    // here it is !
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    string responseContentType;
                    // The leading slash is trimmed, so "/users/5" is passed as "users/5". response
                    // receives the values the method returns besides its stream.
                    Stream? result = this.InvokeMethod(m, httpRequest.AbsolutePath.TrimStart('/'), content, httpRequest["Content-Type"], parameters, httpRequest, out responseContentType, out var response);
                    // temporary trace 
                    Log9Utility.WriteDebugPerformance(stopwatch.Elapsed, $" Method -> {httpRequest.Method} \t URI ->{httpRequest.Uri}");
                    foreach (var responseHeader in response)
                    {
                        // Every returned entry must be an "http:" header; any other key disposes
                        // the response and throws.
                        if (responseHeader.Key.StartsWith("http:", StringComparison.OrdinalIgnoreCase))
                        {
                            if (responseHeader.Value != null)
                            {
                                var responseHeaderType = responseHeader.Value.GetType().Unreference();
                                // Strips the prefix, so "http:Location" becomes the header
                                // "Location".
                                var responseHeaderName = responseHeader.Key.Substring("http:".Length);
                                // Date values use the HTTP date format; anything else is converted
                                // with RestMethod.ToLiteral.
                                if (responseHeaderType == typeof(DateTime) || responseHeaderType == typeof(DateTime?))
                                    httpResponse.SetHeader(responseHeaderName, HttpDate.ToString((DateTime)responseHeader.Value));
                                else if (responseHeaderType == typeof(DateTimeOffset) || responseHeaderType == typeof(DateTimeOffset?))
                                    httpResponse.SetHeader(responseHeaderName, HttpDate.ToString((DateTimeOffset)responseHeader.Value));
                                else
                                    httpResponse.SetHeader(responseHeaderName, RestMethod.ToLiteral(responseHeader.Value, responseHeaderType));
                                // Returning a Location header turns a non-error status into 301
                                // Moved.
                                if (responseHeaderName.NoCaseEquals("Location") && !httpResponse.StatusCode.IsError())
                                    httpResponse.StatusCode = HttpStatusCode.Moved;
                            }
                        }
                        else
                        {
                            httpResponse.Dispose();
                            throw new MisconceptionException("E0094");
                        }
                    }

                    // enforce no-cache
                    if (!httpResponse.GetHeaders("Cache-Control", false).Any())
                        httpResponse.SetHeader("Cache-Control", "no-cache");

                    // copy output
                    if (result != null)
                    {
                        // override format
                        if (httpResponse["Content-Type"].IsNullOrEmpty())
                            httpResponse.SetHeader("Content-Type", responseContentType);
                        // A method declared to return a Stream has that stream wrapped as the
                        // response content; any other result is copied into the existing content
                        // stream.
                        if (typeof(Stream).IsAssignableFrom(m.Method.ReturnType))
                            httpResponse.ContentStream = HttpContentStream.FromStream(result);
                        else
                            result.Copy(httpResponse.ContentStream);
                    }

                    // Runs after content is set so that empty GET, HEAD or QUERY results can be
                    // detected.
                    AdjustResponseStatusCode(httpRequest, httpResponse);

                    PostInvoke(httpResponse, m.Method);

                    this.Processed.Raise(this, processingEventArgs);

                    // if OK, one more time means give it a score!
                    if (requestKey != null)
                    {
                        // Only non-error outcomes are remembered, so a failed write with the same
                        // ETag can be retried.
                        if (!httpResponse.StatusCode.IsError())
                            _eTagEffect.Set(requestKey, true);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                Log9.WriteError($"Invalid operation on REST handler (URI={httpRequest.Uri}): {e}");
                // An InvalidOperationException from any step above becomes 501 Not Implemented,
                // and the response built so far is replaced.
                httpResponse = new HttpResponse(HttpStatusCode.NotImplemented, httpRequest.HttpVersion);
            }
            catch (UnauthorizedAccessException)
            {
                // An UnauthorizedAccessException becomes 403 Forbidden.
                httpResponse = new HttpResponse(HttpStatusCode.Forbidden, httpRequest.HttpVersion);
            }

            return httpResponse;
        }

        private IDisposable? GetConcurrencyZone(string? requestKey)
        {
            if (requestKey == null)
                return null;
            var zone = this._requestLocker.Zone(requestKey);
            return zone;
        }

        private HttpResponse? BouncedResult(HttpRequest httpRequest, string? requestKey)
        {
            // bounce only if:
            //  - 1 request header is ETag
            //  - ETag is known
            //  - Method is Write
            if (requestKey != null)
            {
                if (_eTagEffect.TryGet(requestKey, out _))
                {
                    Log9.WriteDebug($"Bouncing {httpRequest.Uri}");
                    // The bounce answers 304 Not Modified with HTTP version "1.1", whatever the
                    // request's version.
                    return new HttpResponse(HttpStatusCode.NotModified, "1.1")
                    {
                        StatusDescription = "Fool me twice, shame on me",
                    };
                }
            }

            return null;
        }

        private static string? GetRequestKey(HttpRequest httpRequest)
        {
            // Only write methods get a key; reads are never serialized or bounced.
            if (!httpRequest.IsMethodWrite)
                return null;
            var eTag = httpRequest.GetHeader("ETag", false);
            if (string.IsNullOrEmpty(eTag))
                return null;
            // Key combines ETag, raw request method and URI, e.g. ETag "a1" on a POST to /items
            // gives "a1×POST×/items"; the same ETag on another URI is a different key.
            return $"{eTag}×{httpRequest.Method}×{httpRequest.Uri}";
        }

        private HttpResponse? GetOptionResponse(HttpRequest httpRequest, Dictionary<string, RestArgument> parameters)
        {
            // return 200 but empty
            // the litteral request method, but it should match
            string? preflightRequestMethod = httpRequest["Access-Control-Request-Method"];
            // The preflight's Access-Control-Request-Method header, not OPTIONS, is used to find
            // the target method.
            if (FindMethod(preflightRequestMethod, httpRequest.AbsolutePath, httpRequest.Query, parameters) == null)
                return null;
            return HttpResponse.CreateCors(httpRequest.HttpVersion);
        }

        /// <summary>
        /// Adjusts the status code, depending on the request method
        /// </summary>
        /// <param name="httpRequest">The request.</param>
        /// <param name="httpResponse">The response.</param>
        protected virtual void AdjustResponseStatusCode(HttpRequest httpRequest, HttpResponse httpResponse)
        {
            // Only a plain 200 is adjusted: errors, redirects and statuses set by the method or
            // hooks stay as they are.
            if (httpResponse.StatusCode != HttpStatusCode.OK)
                return;
            // new thing
            if (httpRequest.Method.NoCaseEquals("POST") || httpRequest.Method.NoCaseEquals("PUT"))
                httpResponse.StatusCode = HttpStatusCode.Created;
            // if nothing and has GET, HEAD or QUERY: 204
            if (httpRequest.Method.NoCaseEquals("GET") || httpRequest.Method.NoCaseEquals("HEAD") || httpRequest.Method.NoCaseEquals("QUERY"))
            {
                // A GET with no content stream, or a seekable one of length 0, becomes 204; a
                // non-seekable stream keeps 200 because its length is unknown.
                if (httpResponse.ContentStream == null || (httpResponse.ContentStream.CanSeek && httpResponse.ContentStream.Length == 0))
                    httpResponse.StatusCode = HttpStatusCode.NoContent;
            }
        }

        /// <summary>
        /// Invoked after the response has been processed. Override this method to add specific behavior to your REST server.
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <param name="invokedMethod">The invoked method.</param>
        protected virtual void PostInvoke(HttpResponse httpResponse, System.Reflection.MethodInfo invokedMethod)
        {
        }

        /// <summary>
        /// Determines if the current request is allowed to call the specified REST method.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="httpResponse">The initial (OK) response.</param>
        /// <param name="method">The resulting method.</param>
        /// <param name="context">The context.</param>
        /// <param name="parameters">The raw parameters.</param>
        /// <returns></returns>
        protected virtual bool Allow(HttpRequest httpRequest, HttpResponse httpResponse, RestMethod method, HttpRequestContext context, Dictionary<string, RestArgument> parameters)
        {
            // Allows every request by default; override to restrict access per method or user.
            return true;
        }

        public void Dispose()
        {
            // Disposal is delegated to LightDispose.DisposeSurrogate, which receives this
            // instance.
            LightDispose.DisposeSurrogate(this);
        }
    }
}
