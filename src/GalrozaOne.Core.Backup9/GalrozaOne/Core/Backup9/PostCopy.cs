using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.IO.FS9;
using System;

namespace GalrozaOne.Core.Backup9
{
    /// <summary>
    /// To intercept the payload once copied.
    /// </summary>
    /// <param name="sourceFileSystem9">The source file system9.</param>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="sourceVersion">The source attemptVersion.</param>
    /// <param name="transferSessionContext">The session log context.</param>
    /// <param name="taskCodeCriteria">The task code options.</param>
    public delegate void PostCopy(IFileSystem9 sourceFileSystem9, EntryPath sourceEntry, DateTime sourceVersion, TransferSessionContext transferSessionContext, TaskCodeCriteria taskCodeCriteria);
}
