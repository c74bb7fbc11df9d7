using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProcessor;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Log;
using GalrozaOne.IO.FS9;
using GalrozaOne.Backup.Api.Objects;
using System;
using System.Collections.Generic;

namespace GalrozaOne.Core.Backup9.EntryTaskProcessor
{
    /// <summary>
    /// How to process a EntryTask.
    /// </summary>
    public interface IEntryTaskProcessor : IDisposable
    {
        /// <summary>
        /// Processes the specified task code.
        /// </summary>
        /// <param name="reason">The task code.</param>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceEntry">The source entry.</param>
        /// <param name="sourceEntryVersion">The source entry attemptVersion.</param>
        /// <param name="targetFileSystem">The target file system.</param>
        /// <param name="targetEntry">The target entry.</param>
        /// <param name="targetEntryVersions">The target entry versions.</param>
        /// <param name="targetEntryVersion">The task entry (current).</param>
        /// <param name="retentionRules">The retention rules.</param>
        /// <param name="retentionPlan">The retention plan.</param>
        /// <param name="sessionStart">The session start.</param>
        /// <param name="controller">The controller.</param>
        /// <param name="postCopy">The post copy.</param>
        /// <param name="transferSessionContext">The session context.</param>
        /// <param name="transferModeOverride">The mode override (because Copy vs CloneCreate vs CloneArchive).</param>
        /// <param name="onTransferError">The transfer error.</param>
        /// <param name="snapshot">The snapshot.</param>
        /// <param name="options">The options.</param>
        /// <param name="taskCodeCriteria">The task code options.</param>
        void Process(TaskCode reason, 
            // source part
            IFileSystem9 sourceFileSystem, EntryPath sourceEntry, EntryVersionEvent sourceEntryVersion,
            // target part
            IFileSystem9 targetFileSystem, EntryPath targetEntry, ICollection<EntryVersionEvent> targetEntryVersions, DateTime targetEntryVersion,
            // cooked retention
            IReadOnlyCollection<RetentionRule> retentionRules, RetentionPlan retentionPlan,
            // session part
            DateTimeOffset sessionStart,
            IBackupController controller, PostCopy postCopy,
            // log
            TransferSessionContext transferSessionContext,
            Event9TransferMode? transferModeOverride = null,
            OnTransferError onTransferError = null,
            // snapshot
            IComponentSystem9 snapshot = null,
            EntryTaskOptions options = EntryTaskOptions.None,
            // Options (to help choose)
            TaskCodeCriteria taskCodeCriteria = TaskCodeCriteria.Default);

        /// <summary>
        /// Aborts this processor.
        /// </summary>
        void Abort();
        
        /// <summary>
        /// Ends this processor.
        /// </summary>
        void End();

        /// <summary>
        /// Flushes this processor (saves pending data).
        /// </summary>
        void Flush();
    }
}
