using System;

namespace GalrozaOne.IO.FS9;

/// <summary>
///     Options for transaction commit
/// </summary>
[Flags]
public enum TransactionCommitOptions
{
    None = 0,

    Default = None,

    // Transaction can be committed asynchronously
    AllowAsynchronous = 1,

    // Transaction will be committed again, even if it is already committed
    ReCommit = 2
}
