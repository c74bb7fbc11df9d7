using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9;
using GalrozaOne.Backup.Api.Objects;
using System;
using System.Collections.Generic;

namespace GalrozaOne.Core.Backup9.Criteria
{
    /// <summary>
    /// This criteria are used to select among sets of tasks
    /// </summary>
    public interface IEntryTaskCriteria
    {
        /// <summary>
        /// Gets the task code.
        /// </summary>
        /// <param name="sourceEntry">The source entry.</param>
        /// <param name="sourceEntryVersion">The source entry attemptVersion.</param>
        /// <param name="targetEntry">The target entry.</param>
        /// <param name="targetEntryVersions">The task entry attemptVersion.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        TaskCode GetTaskCode(EntryPath sourceEntry, EntryVersionInformation sourceEntryVersion,
            EntryPath targetEntry, ICollection<EntryVersionEvent> targetEntryVersions,
            TaskCodeCriteria options);

        /// <summary>
        /// Clears the criteria for the future compare (so that it will not be copied a second time, for example)
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceEntry">The source entry.</param>
        /// <param name="sourceEntryVersion">The source entry attemptVersion.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="transferSessionContext">The session log context.</param>
        /// <param name="taskCodeCriteria">The task code options.</param>
        void ClearCriteria(IFileSystem9 sourceFileSystem, EntryPath sourceEntry, DateTime sourceEntryVersion,
            TransactionSource transactionSource, IdentitySource identitySource,
            TransferSessionContext transferSessionContext,
            TaskCodeCriteria taskCodeCriteria);
    }
}
