/*
 * A data-contract wrapper entry whose Group is set to the full type name of
 * TransactionFileSystem9.
 */
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9.Wrapper;

namespace GalrozaOne.IO.FS9.Transaction;

[DataContract(Name = "TransactionEntry")]
public class TransactionEntry : WrapperEntry
{
    /// <summary>
    /// The base receives a null wrapper file system.
    /// </summary>
    public TransactionEntry(EntryPath innerEntryPath, EntryPath path) : base(innerEntryPath, path, (WrapperFileSystem9)null)
    {
        Group = typeof(TransactionFileSystem9).FullName;
    }
}
