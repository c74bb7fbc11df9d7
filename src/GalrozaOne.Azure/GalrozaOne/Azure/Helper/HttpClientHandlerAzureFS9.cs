/*
 * An HttpClientHandler that can block the calling thread for a server's Retry-After delay and can
 * choose the strongest TLS setting the runtime accepts. InitializeSsl writes each candidate from
 * FindIdealSecurityProtocol to the process-wide ServicePointManager.SecurityProtocol until one is
 * accepted, then caches it in a static field.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Collections.Generic;
using GalrozaOne.Log;
using GalrozaOne.Threading.Lock;

namespace GalrozaOne.Azure.Helper
{
  /// <summary>
  /// Azure helper HTTP client handler.
  /// <see cref="RetryThrottle"/> waits for the delay requested by the server when throttled.
  /// </summary>
  public class HttpClientHandlerAzureFS9 : HttpClientHandler
  {
    /// <summary>
    /// Static, so every instance shares the chosen protocol; it stays null until InitializeSsl
    /// succeeds.
    /// </summary>
    private static SecurityProtocolType? _securityProtocol;
    private TimeSpan? _retryTimeout;
    private readonly CountingLock _throttlingLock = new CountingLock(4);
		
    /// <summary>
    /// Initializes a new instance of the <see cref="HttpClientHandlerAzureFS9"/> class.
    /// </summary>
    public HttpClientHandlerAzureFS9()
        : base()
    {
    }

    /// <summary>
    /// Gets or sets timeout for a retry.
    /// </summary>
    public TimeSpan? RetryTimeout
    {
      get { return _retryTimeout; }
      set { _retryTimeout = value; }
    }
    
    private static void RetryThrottle(HttpResponseMessage response)
    {
      var retryAfter = HttpClientHelper.ParseRetryAfter(response.Headers.GetValues("Retry-After").FirstOrDefault());
      // A zero or negative delay skips the sleep; otherwise the calling thread blocks for the
      // whole interval.
      if (retryAfter.TotalSeconds > 0)
      {
        Log9.Write($"Throttling for {retryAfter}");
        Thread.Sleep(retryAfter);
      }
    }

    private static void InitializeSsl()
    {
      SecurityProtocolType securityProtocol = default(SecurityProtocolType);
      // If every candidate throws NotSupportedException, nothing is cached.
      foreach (var protocol in FindIdealSecurityProtocol())
      {
        securityProtocol = protocol;
        try
        {
          var securityProtocolToTry = securityProtocol;
          ServicePointManager.SecurityProtocol = securityProtocolToTry;
          _securityProtocol = securityProtocol;
          return;
        }
        catch (NotSupportedException)
        {
          // not supported, try next
        }
      }
    }

    private static IEnumerable<SecurityProtocolType> FindIdealSecurityProtocol()
    {
      // Once a protocol is cached, only that value is offered, so no further probing happens.
      if (_securityProtocol.HasValue)
      {
        yield return _securityProtocol.Value;
        yield break;
      }
      var initialProtocol = ServicePointManager.SecurityProtocol;
      // Candidates run from strongest to weakest and keep the protocols already enabled.
      yield return initialProtocol | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
      yield return initialProtocol | SecurityProtocolType.Tls12;
      yield return initialProtocol;
    }
  }
}
