using System;
using GalrozaOne.Annotations;

namespace GalrozaOne.Net.Email.Mailjet;

/// <summary>
///     Mailjet REST API
/// </summary>
public interface IMailjetV31Api
{
    /// <summary>
    ///     Sends the specified messages.
    /// </summary>
    /// <param name="messages">The messages.</param>
    /// <returns></returns>
    [WebInvoke(UriTemplate = "/v3.1/send", Method = "POST")]
    MailjetSent Send(MailjetSend messages);

    /// <summary>
    ///     Gets the statistics of a contact.
    /// </summary>
    /// <param name="contactID">The contact ID.</param>
    /// <returns></returns>
    [WebGet(UriTemplate = "/v3/REST/contactstatistics/{contactID}")]
    MailjetContactsStatistics GetContactStatistics(string contactID);

    /// <summary>
    ///     Gets the statistics of contacts active since a given date.
    /// </summary>
    /// <param name="from">From.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="limit">The limit.</param>
    /// <returns></returns>
    [WebGet(UriTemplate = "/v3/REST/contactstatistics?MinLastActivityAt={from:s}&Offset={offset}&Limit={limit}")]
    MailjetContactsStatistics GetContactStatistics(DateTime from, int offset, int limit);

    /// <summary>
    ///     Gets the bounce statistics.
    /// </summary>
    /// <param name="from">From.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="limit">The limit.</param>
    /// <returns></returns>
    [WebGet(UriTemplate = "/v3/REST/bouncestatistics?FromTS={from:s}&Offset={offset}&Limit={limit}")]
    MailjetBouncesStatistics GetBounceStatistics(DateTime from, int offset, int limit);

    /// <summary>
    ///     Gets the messages statistics of a contact.
    /// </summary>
    /// <param name="contactID">The contact ID.</param>
    /// <param name="from">From.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="limit">The limit.</param>
    /// <returns></returns>
    [WebGet(UriTemplate = "/v3/REST/message?FromTS={from:s}&Offset={offset}&Limit={limit}&Contact={contactID}")]
    MailjetMessagesStatistics GetMessagesStatistics(long contactID, DateTime from, int offset, int limit);
}
