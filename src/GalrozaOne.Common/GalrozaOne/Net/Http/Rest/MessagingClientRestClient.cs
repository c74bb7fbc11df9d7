using GalrozaOne.Annotations;
using GalrozaOne.Async;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Remoting;
using GalrozaOne.Utility;
using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace GalrozaOne.Net.Http.Rest
{
    public class MessagingClientRestClient : IMethodAdvice
    {
        private readonly IMessagingClient _messagingClient;
        /// <summary>
        /// Passed to every Send, so each call made by this instance goes out with the same origin
        /// byte.
        /// </summary>
        private readonly byte _origin;

        public MessagingClientRestClient(IMessagingClient messagingClient, byte origin)
        {
            _messagingClient = messagingClient;
            _origin = origin;
        }

        private MimeSerializer Serializer => MimeSerializer.Default;

        void IMethodAdvice.Advise(MethodAdviceContext ctx)
        {
            var preferredMimeType = ctx.TargetMethod.GetCustomAttribute<PreferredMimeTypeAttribute>()?.MimeType;
            // we do this through a PIPE (for data)
            const string TargetUriTemplate = "pipe://localhost/{0}{1}{2}";
            // The preferred MIME type, read from the target method's attribute, guides how GetCall
            // encodes the body.
            var restCall = RestClient.GetCall(null, (MethodInfo)ctx.TargetMethod, ctx.Arguments, preferredMimeType);
            string path = restCall.Path.TrimStart('/');
            var targetUri = new Uri(string.Format(TargetUriTemplate, path, restCall.Query.IsNullOrEmpty() ? "" : "?", restCall.Query));
            using (var httpRequest = new HttpRequest(targetUri, restCall.RequestMethod))
            {
                // overriding, if necessary
                if (!restCall.OverrideMethod.IsNullOrEmpty())
                    httpRequest.SetHeader("X-HTTP-Method-Override", restCall.OverrideMethod);

                // Write methods are given an ETag before the custom headers are copied in.
                if (httpRequest.IsMethodWrite)
                    httpRequest.EnsureETag();

                foreach (var header in restCall.Headers)
                    httpRequest.SetHeader(header.Key, header.Value);

                // A null body means neither a Content-Type header nor any content is sent.
                if (restCall.PostData != null)
                {
                    httpRequest.SetHeader("Content-Type", restCall.PostDataType);
                    httpRequest.ContentStream.Write(restCall.PostData, 0, restCall.PostData.Length);
                }

                try
                {
                    using (var context = _messagingClient.Send(_origin))
                    {
                        // The whole request must be written before the response stream is asked
                        // for, since both go through the same context.
                        httpRequest.WriteToStream(context.RequestStream, null);

                        var taskType = ((MethodInfo)ctx.TargetMethod).ReturnType;

                        // read response
                        using (HttpResponse httpResponse = HttpResponse.ReadFromStream(context.GetResponseStream(), null, restCall.RequestMethod == "HEAD"))
                        {
                            // An error status, or no response at all, raises an error when the
                            // method returns a value or a task; a success without content (204, as
                            // the REST server answers a null) gives null.
                            if (taskType != typeof(void))
                                {
                                    if (httpResponse == null || (int)httpResponse.StatusCode < 200 || (int)httpResponse.StatusCode >= 300)
                                        throw new WebException($"Request to {targetUri} failed: {(httpResponse == null ? "no response" : httpResponse.StatusCode.ToString())}");
                                    // Unwraps a task return type into its result type; a result
                                    // type of void makes the value null.
                                    var isTask = RestType.IsTask(taskType, out var returnType);
                                    // a literal comes as text/plain (as the REST server sends it), as RestClient reads it
                                    var value = httpResponse.StatusCode == HttpStatusCode.NoContent || returnType == typeof(void) ? null
                                        : returnType.IsLiteralizable() && new System.Net.Mime.ContentType(httpResponse["Content-Type"] ?? "application/octet-stream").MediaType == "text/plain"
                                        ? RestMethod.FromLiteral(new StreamReader(httpResponse.ContentStream).ReadToEnd(), returnType)
                                        : Serializer.Deserialize(httpResponse.ContentStream, returnType, httpResponse["Content-Type"]);

                                    // Task-returning methods get a completed task holding the
                                    // value, since the exchange above has already finished
                                    // synchronously.
                                    ctx.ReturnValue = isTask ? value.AsCompletedTask(returnType) : value;
                                }
                        }
                    }
                }
                catch (TimeoutException tex)
                {
                    // A timeout maps to code E1071, while other I/O failures below map to E0071;
                    // both carry a fresh copy of the target URI.
                    throw new ConnectionException((ExceptionCode)"E1071", new Uri(targetUri.ToString()), tex);
                }
                catch (IOException ioex)
                {
                    throw new ConnectionException((ExceptionCode)"E0071", new Uri(targetUri.ToString()), ioex);
                }
            }
        }
    }
}
