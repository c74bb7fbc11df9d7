/*
 * Five storage unit states, numbered 0 to 4 in declaration order.
 */
namespace GalrozaOne.Core.Data
{
    public enum StorageUnitState
    {
        Available,
        Unreachable,
        LockedForIntegration,
        EncryptionLocked,
        Indexing,
    }
}
