using System.Runtime.Serialization;
using System.Security.Principal;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// Encapsulates a generic credential
/// </summary>
[DataContract(Name = "Credential")]
public abstract class Credential : ICredential, IIdentity, ICredentialsSet
{
    /// <summary>
    /// Gets the name of this credential or identity in the form of an e-mail address
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public abstract string Name { get; }

    /// <summary>
    /// Gets the type of the authentication.
    /// </summary>
    /// <value>
    /// The type of the authentication.
    /// </value>
    public abstract string AuthenticationType { get; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="Credential"/> is authenticated.
    /// </summary>
    /// <value>
    ///   <c>true</c> if authenticated; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsAuthenticated => Name != null;

    /// <summary>
    /// Gets the credentials for the specified path
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="typePreselect">The preselect type; pre-resolution is not done if the type mismatches</param>
    /// <returns>
    /// A credential maybe derived from the current one
    /// </returns>
    public virtual ICredential? GetCredential(EntryPath path, Type? typePreselect = null) => this;

    /// <summary>
    /// Gets the expires on.
    /// </summary>
    /// <value>
    /// The expires on.
    /// </value>
    public DateTime? ExpiresOn { get; set; }
}
