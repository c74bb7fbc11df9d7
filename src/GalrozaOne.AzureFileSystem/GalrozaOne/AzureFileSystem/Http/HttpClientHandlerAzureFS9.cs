/*
 * Subclasses HttpClientHandler to add a blocking pause for throttled responses and a process-wide
 * TLS setting. Throttle reads the first Retry-After value and puts the current thread to sleep for
 * that span when it is positive. InitializeSecurityProtocol tries the protocol sets from
 * GetAttempts in order. It keeps the first set that ServicePointManager accepts in a static field,
 * so later calls try only that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using GalrozaOne.AzureFileSystem.Helper;
using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Threading.Lock;

namespace GalrozaOne.AzureFileSystem.Http
{
    public class HttpClientHandlerAzureFS9 : HttpClientHandler
    {
        /// <summary>
        /// Shared by all instances and null until a protocol set has been accepted.
        /// </summary>
        private static SecurityProtocolType? securityProtocol;
        private TimeSpan? retryTimeout;

        private readonly CountingLock callCountingLock = new(4);

        public TimeSpan? RetryTimeout { get => retryTimeout; set => retryTimeout = value; }

        private static void Throttle(HttpResponseMessage httpResponseMessage)
        {
            var retryAfter = HttpClientHelper.ParseRetryAfter(httpResponseMessage.Headers.GetValues("Retry-After").FirstOrDefault());
            // A zero or negative wait skips the sleep.
            if (retryAfter.TotalSeconds > 0)
            {
                Log9.Write($"Throttling for {retryAfter}");
                System.Threading.Thread.Sleep(retryAfter);
            }
        }

        private static void InitializeSecurityProtocol()
        {
            // This local shadows the static field, so the field is written through the class name
            // below.
            var securityProtocol = default(SecurityProtocolType);
            foreach (var attempt in GetAttempts())
            {
                securityProtocol = attempt;
                try
                {
                    // If this combination throws NotSupportedException, the loop goes on to the
                    // next attempt. If every attempt is rejected, the static field stays null.
                    ServicePointManager.SecurityProtocol = securityProtocol;
                    HttpClientHandlerAzureFS9.securityProtocol = securityProtocol;
                    return;
                }
                catch (NotSupportedException)
                {
                }
            }
        }

        private static IEnumerable<SecurityProtocolType> GetAttempts()
        {
            if (securityProtocol.HasValue)
            {
                yield return securityProtocol.Value;
                yield break;
            }

            var originalSecurityProtocol = ServicePointManager.SecurityProtocol;

            // Example: if the original setting is Tls11, the attempts are Tls11|Tls12|Tls13, then
            // Tls11|Tls12, then Tls11 alone.
            yield return originalSecurityProtocol | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            yield return originalSecurityProtocol | SecurityProtocolType.Tls12;
            yield return originalSecurityProtocol;
        }
    }
}
