using System;
using GalrozaOne.Cache;
using GalrozaOne.Net.Proxy;

namespace GalrozaOne.Net.Email
{
    /// <summary>
    /// EmailClient.
    /// </summary>
    public class EmailClient
    {
        /// <summary>
        /// One client is cached per provider URI and proxy pair, so repeated sends reuse the same
        /// client instead of building a new one. Matching relies on the equality of Uri and
        /// ProxyConfiguration.
        /// </summary>
        private readonly ICache<(Uri, ProxyConfiguration), IEmailClient> _emailClients = new MemoryCache<(Uri, ProxyConfiguration), IEmailClient>(true, null);

        /// <summary>
        /// Gets the email client.
        /// </summary>
        /// <param name="providerUri">The provider URI.</param>
        /// <param name="proxyConfiguration">The proxy configuration.</param>
        /// <returns>Appropriate email client.</returns>
        private static IEmailClient GetEmailClient(Uri providerUri, ProxyConfiguration proxyConfiguration)
        {
            // Mailjet is checked first, so a URI that both clients accept always goes to Mailjet.
            if (MailjetEmailClient.IsMailjetUri(providerUri))
                return new MailjetEmailClient(providerUri, proxyConfiguration);
            if (SmtpEmailClient.CanHandle(providerUri))
                return new SmtpEmailClient(providerUri, proxyConfiguration);
            // The URI is also put in Data so handlers can read it without parsing the message.
            throw new ArgumentException($"Can’t handle provider {providerUri}", nameof(providerUri))
            {
                Data = { { "ProviderUri", providerUri } }
            };
        }

        /// <summary>
        /// Sends the specified email.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="providerUri">The provider URI.</param>
        /// <param name="proxyConfiguration">The proxy configuration.</param>
        public void Send(Email email, Uri providerUri, ProxyConfiguration proxyConfiguration)
            => GetClient(providerUri, proxyConfiguration).Send(email);

        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <param name="providerUri">The provider URI.</param>
        /// <param name="proxyConfiguration">The proxy configuration.</param>
        /// <returns>The client.</returns>
        private IEmailClient GetClient(Uri providerUri, ProxyConfiguration proxyConfiguration)
        {
            // The factory runs only when the pair is not already cached; a thrown
            // ArgumentException reaches the caller of Send or GetStatistics.
            return _emailClients.Get((providerUri, proxyConfiguration),
                                    x => GetEmailClient(x.Item1, x.Item2));
        }

        /// <summary>
        /// Gets the statistics since the specified date.
        /// </summary>
        /// <param name="recipientAddress">The recipient address.</param>
        /// <param name="since">The since.</param>
        /// <param name="providerUri">The provider URI.</param>
        /// <param name="proxyConfiguration">The proxy configuration.</param>
        /// <returns>Recipient statistics.</returns>
        public EmailRecipientStatistics GetStatistics(string recipientAddress, DateTimeOffset since, Uri providerUri, ProxyConfiguration proxyConfiguration)
            => GetClient(providerUri, proxyConfiguration).GetStatistics(recipientAddress, since);
    }
}
