/*
 * Lets callers pass byte arrays to the span-based Set method.
 */
namespace GalrozaOne.Dbm;

public static class IDbmExtensions
{
    public static void Set(this IDbm dbm, byte[] key, byte[] data)
    {
        // Binds to the interface's span method, since instance methods win over extensions, so
        // this does not recurse.
        dbm.Set(key, data);
    }
}
