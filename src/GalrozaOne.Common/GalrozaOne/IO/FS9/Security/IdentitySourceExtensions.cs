/*
 * Resolves which identity a file system call acts as.
 */
using System.Security.Principal;

namespace GalrozaOne.IO.FS9.Security
{
    public static class IdentitySourceExtensions
    {
        public static IIdentity? GetIdentity(this IdentitySource? identitySource)
        {
            // A null source falls back to the fiber's context identity.
            if (identitySource == null)
                return IdentitySource.ContextIdentity;
            return identitySource.Identity;
        }
    }
}
