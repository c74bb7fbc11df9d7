using System;
using GalrozaOne.Cache;
using GalrozaOne.Net.Proxy;

namespace GalrozaOne.Net.Sms;

/// <summary>
/// Provides a simple way to send SMS.
/// </summary>
public class SmsClient
{
    private readonly ICache<(Uri providerUri, ProxyConfiguration proxyConfiguration), ISmsClient> _clientCache = new MemoryCache<(Uri, ProxyConfiguration), ISmsClient>();

    /// <summary>
    /// Creates the specified SMS client.
    /// </summary>
    /// <param name="providerUri">Client URI</param>
    /// <param name="proxyConfiguration"></param>
    public static ISmsClient Create(Uri providerUri, ProxyConfiguration proxyConfiguration)
    {
        // Order matters: the first client whose CanHandle accepts the URI wins, so a URI matching
        // several checks goes to the earliest.
        if (MailjetSmsClient.CanHandle(providerUri))
            return new MailjetSmsClient(providerUri, proxyConfiguration);
        if (SendinblueSmsClient.CanHandle(providerUri))
            return new SendinblueSmsClient(providerUri, proxyConfiguration);
        if (CapitoleMobileSmsClient.CanHandle(providerUri))
            return new CapitoleMobileSmsClient(providerUri, proxyConfiguration);
        // Any URI no client recognizes ends here, and in Send that failure surfaces on the first
        // message for that provider.
        throw new ArgumentException();
    }

    /// <summary>
    /// Sends the specified SMS.
    /// </summary>
    /// <param name="sms">The SMS.</param>
    /// <param name="providerUri">Client URI</param>
    /// <param name="proxyConfiguration"></param>
    public void Send(Sms sms, Uri providerUri, ProxyConfiguration proxyConfiguration)
    {
        // One client is built per provider and proxy pair and reused from the cache afterwards, so
        // key equality decides whether a new client is created.
        _clientCache.Get((providerUri, proxyConfiguration), t => Create(t.providerUri, t.proxyConfiguration)).Send(sms);
    }
}
