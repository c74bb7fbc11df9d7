using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Server.Objects;
using System.Collections.Immutable;

namespace GalrozaOne.Core.Supervision
{
    /// <summary>
    /// Recorder administation.
    /// There are methods to browse through accounts/spaces/...
    /// </summary>
    public interface IAdministrationProvider
    {
        /// <summary>
        /// Gets the spaces.
        /// Sections of the filesystem, that are normally not accessible to the host.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        ImmutableArray<AccountSpace> GetSpaces(RequestedAccountRelation requestedAccountRelation = RequestedAccountRelation.Any, AccountName account = null);
    }
}
