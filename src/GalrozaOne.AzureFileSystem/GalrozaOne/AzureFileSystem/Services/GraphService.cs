namespace GalrozaOne.AzureFileSystem.Services
{
    using Http;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;
    using Utility;

    /// <summary>
    /// Base class for Graph services
    /// </summary>
    public abstract partial class GraphService
    {
        /// <summary>
        /// The client
        /// </summary>
        protected readonly AzureHttpClient Client;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphService" /> class.
        /// </summary>
        /// <param name="client">The client.</param>
        protected GraphService(AzureHttpClient client)
        {
            Client = client;
        }

        /// <summary>
        /// Checks an error.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <exception cref="System.UnauthorizedAccessException"></exception>
        public static void CheckError(HttpResponseMessage response)
            => CheckError(response.StatusCode, () => response.Content?.ReadAsStringAsync().Result);

        /// <summary>
        /// Checks an error
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="getMessage">The get message.</param>
        public static void CheckError(System.Net.HttpStatusCode statusCode, Func<string> getMessage)
        {
            var exception = CreateException(statusCode, getMessage);
            if (exception != null)
                throw exception;
        }

        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="getMessage">The get message.</param>
        public static Exception CreateException(System.Net.HttpStatusCode statusCode, Func<string> getMessage)
        {
            // Status codes below 400 are not errors, so no exception is built and the message
            // delegate is never invoked, leaving the response body unread.
            if (statusCode < System.Net.HttpStatusCode.BadRequest)
                return null;

            // The message is read only once a failure is known; a null delegate gives a null
            // message.
            var message = getMessage?.Invoke();
            Exception exception;
            switch (statusCode)
            {
                case System.Net.HttpStatusCode.NotFound:
                    exception = new FileNotFoundException(message);
                    break;
                // 503 is grouped with the access errors, so callers see it as
                // UnauthorizedAccessException rather than WebException.
                case System.Net.HttpStatusCode.Unauthorized:
                case System.Net.HttpStatusCode.Forbidden:
                case System.Net.HttpStatusCode.Locked:
                case System.Net.HttpStatusCode.ServiceUnavailable:
                    exception = new UnauthorizedAccessException(message);
                    break;
                case System.Net.HttpStatusCode.Conflict:
                case System.Net.HttpStatusCode.UnprocessableEntity:
                    exception = new InvalidOperationException(message);
                    break;
                // A 500 response surfaces as FormatException, so callers catching format problems
                // also catch server errors.
                case System.Net.HttpStatusCode.InternalServerError:
                    exception = new FormatException(message);
                    break;
                // Any other code of 400 or above, such as 400 or 429, becomes a WebException.
                default:
                    exception = new System.Net.WebException(message);
                    break;
            }

            // The raw status code is kept in Data so callers can tell apart codes that share an
            // exception type, such as 401 and 403.
            exception.Data["StatusCode"] = statusCode;
            return exception;
        }

        /// <summary>
        /// Gets all values, following request URL.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="requestUrl">The request URL.</param>
        /// <param name="chunkSize">Size of the chunk.</param>
        /// <returns></returns>
        private IEnumerable<IReadOnlyList<TValue>> Query<TValue>(string requestUrl, int chunkSize)
        {
            // Each page hands back a NextLink; the loop ends when that link is null or empty, so a
            // single-page result makes one request.
            while (!requestUrl.IsNullOrEmpty())
            {
                var (httpResponse, responseContainer) = Client.Get<GetValuesResponseMessage<TValue>>(requestUrl, chunkSize);
                // An error status throws here, so a failing later page ends the enumeration after
                // earlier pages were already yielded.
                CheckError(httpResponse);

                if (responseContainer.IsNull)
                    break;

                // A page with no value list stops paging even if it carried a NextLink.
                if (responseContainer.Value is not { } values)
                    break;

                yield return values;
                requestUrl = responseContainer.NextLink;
            }
        }
    }
}
