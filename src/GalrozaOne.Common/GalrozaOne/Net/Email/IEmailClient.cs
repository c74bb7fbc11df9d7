using System;

namespace GalrozaOne.Net.Email;

/// <summary>
///     Sends emails
/// </summary>
public interface IEmailClient
{
    /// <summary>
    ///     Sends the specified email.
    /// </summary>
    /// <param name="email">The email.</param>
    void Send(Email email);

    /// <summary>
    ///     Gets the statistics for a given recipient.
    /// </summary>
    /// <param name="email">The recipient address.</param>
    /// <param name="since">The start date.</param>
    /// <returns>Recipient statistics</returns>
    EmailRecipientStatistics GetStatistics(string email, DateTimeOffset since);
}
