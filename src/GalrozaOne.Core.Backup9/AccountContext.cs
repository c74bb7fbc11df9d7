/*
 * Stores and reads the current CoreAccount in one FiberContext slot, whose key the getter and
 * setter share.
 */
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Threading;

internal static class AccountContext
{
    public static CoreAccount GetCurrentAccount()
    {
        // The key must match SetCurrentAccount's, and a non-CoreAccount value in the slot makes
        // this cast throw.
        return (CoreAccount)FiberContext.GetData("CoreSecurityContext.CoreAccount");
    }

    public static void SetCurrentAccount(CoreAccount account)
    {
        FiberContext.SetData("CoreSecurityContext.CoreAccount", account);
    }
}
