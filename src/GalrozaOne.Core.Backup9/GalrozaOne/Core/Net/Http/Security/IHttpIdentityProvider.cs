using System.Collections.Generic;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Core.Net.Http.Security
{
    /// <summary>
    /// Holds the identity of an HTTP caller. Every member has a setter, so the account, the
    /// Localhost flag and the SessionData dictionary may all be replaced after the provider is
    /// created, and readers should not hold on to an earlier value.
    /// </summary>
    public interface IHttpIdentityProvider
    {
        /// <summary>
        /// Gets or sets the core account.
        /// </summary>
        /// <value>
        /// The core account.
        /// </value>
        CoreAccount CoreAccount { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether this instance is localhost.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is localhost; otherwise, <c>false</c>.
        /// </value>
        bool Localhost { get; set; }

        /// <summary>
        /// Gets the session data.
        /// </summary>
        /// <value>
        /// The session data.
        /// </value>
        IDictionary<string, object> SessionData { get; set; }
    }
}
