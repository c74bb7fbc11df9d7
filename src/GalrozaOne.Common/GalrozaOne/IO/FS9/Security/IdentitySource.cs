using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System.Security.Principal;

namespace GalrozaOne.IO.FS9.Security
{
    public class IdentitySource
    {
        private readonly IIdentity _identity;

        /// <summary>
        /// We know only one identity
        /// </summary>
        /// <param name="identity">The identity.</param>
        public IdentitySource(IIdentity identity)
        {
            _identity = identity;
        }

        /// <summary>
        /// Gets or sets the context identity.
        /// Context identity is an Identity attached to task (in fiber context), inheritable:
        /// it is sent to the IFileSystem9 to determine permissions to effect on/access to items 
        /// </summary>
        /// <value>
        /// The context identity.
        /// </value>
        public static IIdentity? ContextIdentity { get => (IIdentity?)Fiber.Current.Context[nameof(IIdentity)]; set => Fiber.Current.Context[nameof(IIdentity)] = value; }

        /// <summary>
        /// Identity
        /// If a call has no associated identity, null is passed
        /// </summary>
        public IIdentity? Identity => _identity;

        public override bool Equals(object? obj)
        {
            if (obj is not IdentitySource sourceIdentity)
                return false;

            // When either side is null, they are equal only if both are null.
            if (Identity == null || sourceIdentity.Identity == null)
                return Identity == null == (sourceIdentity.Identity == null);

            // Compared by value (name, authentication state and type), not by reference, so
            // separate IIdentity objects for the same user count as equal.
            return
                Identity.Name == sourceIdentity.Identity.Name &&
                Identity.IsAuthenticated == sourceIdentity.Identity.IsAuthenticated &&
                Identity.AuthenticationType == sourceIdentity.Identity.AuthenticationType;
        }

        public override int GetHashCode()
        {
            // Zero for a missing identity keeps the hash consistent with Equals, where all null
            // identities are equal.
            if (Identity == null)
                return 0;
            return
                Identity.Name.GetSafeHashCode() ^
                (Identity.IsAuthenticated ? 24 : 73) ^
                Identity.AuthenticationType.GetSafeHashCode();
        }

        public static implicit operator IdentitySource?(Credential? credential)
        {
            if (credential == null) return null;
            return new IdentitySource(credential);
        }

        /// <summary>
        /// Makes context identity anyway
        /// Returns null (does nothing) only if null is passed
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns></returns>
        public static IDisposable? As(IIdentity? identity)
        {
            if (identity == null)
                return null;
            // The previous identity is captured before the switch so disposing restores it;
            // disposals must follow reverse order of nesting.
            var previousIdentity = ContextIdentity;
            ContextIdentity = identity;
            // The returned disposable puts back the previous value, which may be null, on the
            // fiber current when it is disposed.
            return MetaAssembly.Threading.Disposable.Create<IIdentity?>(restoredIdentity => ContextIdentity = restoredIdentity, previousIdentity);
        }
    }
}
