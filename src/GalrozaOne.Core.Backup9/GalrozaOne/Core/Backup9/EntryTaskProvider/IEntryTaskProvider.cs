using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.IO.FS9;
using System;
using System.Collections.Generic;

namespace GalrozaOne.Core.Backup9.EntryTaskProvider
{
    /// <summary>
    /// How to process FileSystem9 and provide EntryTasks.
    /// </summary>
    public interface IEntryTaskProvider : IDisposable
    {
        /// <summary>
        /// Analyzes FileSystem9 and flows EntryTasks.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceRoot">The source root.</param>
        /// <param name="targetFileSystem">The target file system.</param>
        /// <param name="targetRoot">The target root.</param>
        /// <param name="filterEngine">The filter engine.</param>
        /// <param name="rootEntryBackupState">State of the root entry backup.</param>
        /// <param name="selectionSets">The selection sets.</param>
        /// <param name="transferSessionContext">The session context.</param>
        /// <param name="backupComponents">The backup components.</param>
        /// <param name="backupController">The backup controller.</param>
        /// <param name="snapshot">The snapshot.</param>
        /// <returns>EntryTask IEnumerable</returns>
        IEnumerable<EntryTask> Analyze(
            // Source part
            IFileSystem9 sourceFileSystem, EntryPath sourceRoot,
            // Target part
            IFileSystem9 targetFileSystem, EntryPath targetRoot,
            // Planning part
            FilterEngine9 filterEngine, IEntryBackupState rootEntryBackupState,
            SelectionSets selectionSets,
            TransferSessionContext transferSessionContext, BackupComponents backupComponents, IBackupController backupController,
            // Snapshot
            IComponentSystem9 snapshot);

        /// <summary>
        /// Posts the copy. To complete a PostCopy call, to apply date, ...
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceEntry">The source entry.</param>
        /// <param name="sourceVersion">The source attemptVersion.</param>
        /// <param name="transferSessionContext">The session log context.</param>
        /// <param name="taskCodeCriteria">The task code options.</param>
        void PostCopy(IFileSystem9 sourceFileSystem, EntryPath sourceEntry, DateTime sourceVersion, TransferSessionContext transferSessionContext, GalrozaOne.Core.Backup9.Criteria.TaskCodeCriteria taskCodeCriteria);

        /// <summary>
        /// Posts the archive, to complete a PostArchive call, to apply date, ...
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceEntry">The source entry.</param>
        /// <param name="targetEntry">The target entry.</param>
        /// <param name="targetVersion">The target attemptVersion.</param>
        void PostArchive(IFileSystem9 sourceFileSystem, EntryPath sourceEntry, EntryPath targetEntry, DateTime targetVersion);
    }
}
