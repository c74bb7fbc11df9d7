namespace GalrozaOne.IO.FS9;

using Security;
using Transactions;

/// <summary>
/// File system that supports attributes on files
/// </summary>
/// <remarks>
/// Attributes can be set in place. It is different from external <see ref="IOwnerFileSystem9"/>, that only affects local filesystems.
/// </remarks>
public interface IAttributesFileSystem9
{
    /// <summary>
    /// Applies specified attributes, and targets.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version, or current entry if <c>null</c></param>
    /// <param name="removeAttributes">The remove attributes.</param>
    /// <param name="setAttributes"></param>
    /// <param name="lastWriteTime">The last write time, ignored if <c>null</c></param>
    /// <param name="creationTime">The creation time, ignored if <c>null</c></param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <remarks>Any missing data leads to nothing happening</remarks>
    void SetVersionAttributes(AnyPath path, DateTime? version = null,
        EntryVersionAttributes removeAttributes = EntryVersionAttributes.None, EntryVersionAttributes setAttributes = EntryVersionAttributes.None,
        DateTime? lastWriteTime = null, DateTime? creationTime = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
}
