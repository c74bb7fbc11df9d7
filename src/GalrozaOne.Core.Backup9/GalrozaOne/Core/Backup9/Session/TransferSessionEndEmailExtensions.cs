using System;
using GalrozaOne.Log;

namespace GalrozaOne.Core.Backup9.Session
{
    /// <summary>
    /// Extensions of <see cref="TransferSessionEndEmail"/>
    /// </summary>
    public static class TransferSessionEndEmailExtensions
    {
        /// <summary>
        /// Determines whether email should be sent
        /// </summary>
        /// <param name="transferSessionEndEmail">The transfer session end email.</param>
        /// <param name="level">The level.</param>
        /// <returns><c>true</c> if the email should be sent; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">The criterion is unknown.</exception>
        public static bool ShouldSend(this TransferSessionEndEmail? transferSessionEndEmail, Log9Level level)
        {
            // A missing definition means no email, so callers need not check for null first.
            if (transferSessionEndEmail == null)
                return false;
            switch (transferSessionEndEmail.Criterion)
            {
                case TransferSessionEndEmailCriterion.Never:
                    return false;
                case TransferSessionEndEmailCriterion.OnError:
                    // Warnings trigger the email too, not only errors. This relies on more severe
                    // Log9Level values ordering above Warning.
                    return level >= Log9Level.Warning;
                case TransferSessionEndEmailCriterion.Always:
                    return true;
                default:
                    // Reached only for an integer cast to the enum that matches none of the three
                    // members.
                    throw new ArgumentOutOfRangeException(nameof(transferSessionEndEmail.Criterion), transferSessionEndEmail.Criterion, null);
            }
        }
    }
}
