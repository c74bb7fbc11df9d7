/*
 * Backup and restore sessions run through this part of BackupEngine9. The backup Transfer works
 * through the selection sets group by group, and Restore handles one restore session. Both feed a
 * private Transfer loop that takes entry tasks from an IEntryTaskProvider and passes each one to
 * an IEntryTaskProcessor. Helpers pick those providers and processors by storage type and
 * parallelism, may replace the live unified file system with a snapshot, and run per-set start,
 * end and file-error scripts as separate processes. One TransferSessionContext is shared by all of
 * these steps: it collects recorded entries, status and network counts, which LogSessionEnd turns
 * into the closing entry and its level.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProcessor;
using GalrozaOne.Core.Backup9.EntryTaskProvider;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.External;
using GalrozaOne.Core.IO.FS9;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Options;
using GalrozaOne.Core.Quota;
using GalrozaOne.Core.Security;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Cache;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.SystemService;
using GalrozaOne.Threading;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using Event9 = GalrozaOne.Log.Event9;
using ProductInformation = GalrozaOne.Information.ProductInformation;

namespace GalrozaOne.Core.Backup9
{
    /// <summary>
    /// Backup engine (based on file systems)
    /// </summary>
    public partial class BackupEngine9
    {
        /// <summary>
        /// Log available space
        /// </summary>
        /// <param name="prilanixApi9Client">The prilanix API9 client.</param>
        private void LogFreeSpace(PrilanixApi9Client prilanixApi9Client)
        {
            // Asks the server for total and available space and only writes warnings. Any
            // exception from the query or the arithmetic is caught and becomes a single warning,
            // so a failed space check never stops the caller.
            try
            {
                var serverInformation = prilanixApi9Client.GetService<IServersPrilanixApi9>().GetServerInformation();
                var total = serverInformation.TotalSpace;
                var free = serverInformation.AvailableSpace;
                // Without both figures no ratio can be computed, so the method warns and returns
                // before either threshold is checked.
                if (free == null || total == null)
                {
                    Log9.WriteWarning($"Can't get available space on target");
                    return;
                }

                var used = total - free;
                // The nullable double cast makes the division floating point. Example: total 100
                // GiB and free 15 GiB give used 85 GiB and a ratio of 0.85, which passes the 0.8
                // threshold and warns.
                var usedRatio = (double?)used / total;
                if (usedRatio > 0.8)
                    Log9.WriteWarning($"80% of space used on the target");
                // This check is separate from the ratio check, so both warnings can appear
                // together. With total 1 TiB and free 900 MiB, the ratio is above 0.8 and the free
                // space is also at or under 1 GiB.
                if (serverInformation.AvailableSpace <= 1.GiB())
                    Log9.WriteWarning($"Only 1Go left on the target");
            }
            catch (Exception)
            {
                Log9.WriteWarning($"Can't get space available on target");
            }
        }

        /// <summary>
        /// Logs the cache reset reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        private static void LogCacheResetReason(DirectoryContentNewCacheReason reason)
        {
            // Maps each directory-cache reset reason to its own event. Any value outside the four
            // handled cases throws ArgumentOutOfRangeException instead of silently logging
            // nothing.
            switch (reason)
            {
                case DirectoryContentNewCacheReason.New:
                    CoreEvent9.TransferAssessmentDirectoryCacheResetNew.Write();
                    break;
                case DirectoryContentNewCacheReason.Cleared:
                    CoreEvent9.TransferAssessmentDirectoryCacheResetCleared.Write();
                    break;
                case DirectoryContentNewCacheReason.Changed:
                    CoreEvent9.TransferAssessmentDirectoryCacheResetChanged.Write();
                    break;
                case DirectoryContentNewCacheReason.Corrupted:
                    CoreEvent9.TransferAssessmentDirectoryCacheResetCorrupted.Write();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        /// <summary>
        /// Logs total and available space for each drive that holds one of the agent's special
        /// directories or the target's physical storage path. An entry is raised to warning when a
        /// drive is low on space.
        /// </summary>
        private static void LogDriveSpace(IFileSystem9 unifiedFileSystem9,
            StorageDescriptor9 backupTarget)
        {
            var iSpecialDirectoriesFileSystem9 = unifiedFileSystem9.AsService<ISpecialDirectoriesFileSystem9>();
            var driveFileSystem9 = unifiedFileSystem9.AsService<IDriveFileSystem9>();
            // Each special directory is requested with a null argument. The six results, plus the
            // storage path when present, are the candidates whose owning drives are looked up.
            var entryPaths = new[]
            {
                iSpecialDirectoriesFileSystem9.GetCacheDirectory(null),
                iSpecialDirectoriesFileSystem9.GetSpoolDirectory(null),
                iSpecialDirectoriesFileSystem9.GetLogDirectory(null),
                iSpecialDirectoriesFileSystem9.GetRunDirectory(null),
                iSpecialDirectoriesFileSystem9.GetTempDirectory(null),
                iSpecialDirectoriesFileSystem9.GetFastTempDirectory(null),
            }.ToList();
            if (backupTarget.PhysicalStoragePath != null)
                entryPaths.Add(backupTarget.PhysicalStoragePath);

            // GetOwnerDrive returns null on file system errors, and those nulls are dropped here.
            // Distinct then makes a drive that holds several of these directories produce one log
            // entry instead of one per directory.
            var driveEntryPaths = entryPaths.Select(p => GetOwnerDrive(driveFileSystem9, p))
                .Where(p => p != null)
                .Distinct();
            // for each drive path, get drive information
            foreach (var driveEntryPath in driveEntryPaths.Read())
            {
                var driveInformation = driveFileSystem9.GetDriveInformation(driveEntryPath);
                // A drive with no information gets a warning and is skipped, so the remaining
                // drives are still logged.
                if (driveInformation == null)
                {
                    Log9.WriteWarning($"No drive information found at {driveEntryPath}");
                    continue;
                }

                // Both space figures are needed for the entry values and the threshold; if either
                // is missing, the drive is skipped with a warning.
                if (driveInformation.TotalSpace == null || driveInformation.AvailableSpace == null)
                {
                    Log9.WriteWarning($"No space information found at {driveEntryPath}");
                    continue;
                }

                var entry = CoreEvent9.TransferAssessmentDriveSpace.GetLog9Entry(driveEntryPath)
                    .WithValue(ValueInstance.TotalSpace, driveInformation.TotalSpace.Value)
                    .WithValue(ValueInstance.AvailableSpace, driveInformation.AvailableSpace.Value);
                // min space = total space / 10, but no more than 1GB
                var minSpace = Math.Min(driveInformation.TotalSpace.Value/10, UnitsUtility.GiB(1));
                // Example: a 5 GiB drive gets a 512 MiB threshold, while a 100 GiB drive's 10 GiB
                // tenth is capped at 1 GiB. Available space below the threshold raises the entry
                // to warning; otherwise it is written at its default level.
                if (driveInformation.AvailableSpace < minSpace)
                    entry = entry.RaiseLevel(Log9Level.Warning);
                entry.Write();
            }
        }

        /// <summary>
        /// Gets the owner drive.
        /// </summary>
        /// <param name="driveFileSystem9">The drive file system9.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private static EntryPath GetOwnerDrive(IDriveFileSystem9 driveFileSystem9, AnyPath path)
        {
            // A security exception gives null silently, and any other file system exception gives
            // null after a persistent-log warning. Exceptions of any other type propagate to the
            // caller.
            try
            {
                return driveFileSystem9.GetOwnerDrive(path);
            }
            catch (FileSystem9SecurityException) { }
            catch (FileSystem9Exception fileSystem9Exception)
            {
                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"Error while getting owner drive: {fileSystem9Exception}");
            }
            return null;
        }

        /// <summary>
        /// Transfers the selection sets of the specified backup session.
        /// </summary>
        /// <param name="backupSession">The backup session.</param>
        /// <param name="criteria">The criteria.</param>
        /// <param name="targetFileSystem">The target file system.</param>
        /// <param name="quotaLogger">The quota logger.</param>
        /// <param name="serverNodes">The server nodes.</param>
        /// <param name="lockPrilanixApi9">The lock prilanix API9.</param>
        /// <param name="unifiedFileSystem9">The unified file system9.</param>
        /// <param name="rootStateSourcePath">The root state source path.</param>
        /// <param name="rootStateTargetPath">The root state target path.</param>
        /// <param name="retentionPlan">The retention plan.</param>
        private void Transfer(BackupSession backupSession, IEntryTaskCriteria criteria, IFileSystem9 targetFileSystem, QuotaLogger quotaLogger, ImmutableArray<ServerNode> serverNodes, ILockPrilanixApi9 lockPrilanixApi9, UnifiedFileSystem9 unifiedFileSystem9, EntryPath rootStateSourcePath, EntryPath rootStateTargetPath, RetentionPlan retentionPlan)
        {
            // Backs up one group of selection sets at a time. Session-wide settings (audit,
            // credentials, bandwidth, API keys) are applied once before the loop. Each group then
            // runs start scripts, snapshot, transfer, retention flush and end scripts. After all
            // groups, the integration lock and the network counts are handled.
            var coreAccount = backupSession.GetCoreAccount();
            var parameters = backupSession.GetPrilanixClientParameters();
            var transferSessionContext = backupSession.GetTransferContext();
            var bandwidthLimit = backupSession.GetBandwidthLimit();

            // Only online targets have their audit service wired to the quota logger. IfService
            // runs the callback only when the target exposes IAuditFileSystem9.
            if (transferSessionContext.StorageDescriptor.Type == StorageType.Online)
                targetFileSystem.IfService<IAuditFileSystem9>(quotaLogger.Audit);

            LogTargetNetwork(transferSessionContext.StorageDescriptor, serverNodes);
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Set credentials");
            // Credentials and API keys go on the unified source file system, while the bandwidth
            // cap goes on the target. Each is skipped when the session has none or the file system
            // lacks that service.
            if (backupSession.GetCredentialsSet() != null)
                unifiedFileSystem9.AsService<ICredentialFileSystem9>()?.SetCredentials(backupSession.GetCredentialsSet());
            if (bandwidthLimit.HasValue)
                targetFileSystem.IfService<INetworkingFileSystem9>(networkingFileSystem9 => networkingFileSystem9.BytesPerSecond = bandwidthLimit.Value);
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Api keys");
            var apiKeysProvider = new ApiKeysProvider(coreAccount, backupSession.GetServerNodes(), parameters);
            unifiedFileSystem9.AsService<IApiKeysFileSystem>()?.SetApiKeys(apiKeysProvider.GetApiKey);
            // Each pass handles one group from the sequence. If a start script fails, the group's
            // backup and its end scripts are skipped and the loop moves on to the next group.
            foreach (var selectionSets in backupSession.GetSelectionSetsSequence().EnumerateSelectionSets())
            {
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Starting new set");
                CoreEvent9.TransferAssessmentSelectionSetsProcessed.Write(selectionSets);
                transferSessionContext.SetStatus(TransferSessionStatus.RunScripts);
                // DoScript returns false as soon as any set's start script fails, so nothing
                // inside this block runs for the group.
                if (DoScript(backupSession.GetStartScripts(), selectionSets, coreAccount.AccountName, null, transferSessionContext, CoreEvent9.TransferAssessmentScriptStart))
                {
                    transferSessionContext.SetSelectionSets(selectionSets);
                    transferSessionContext.SetTarget(backupSession.GetTarget());
                    transferSessionContext.SetStatus(TransferSessionStatus.Backup);

                    // These objects are created fresh for each group. componentFiles is shared
                    // with snapshot creation, which calls its Cleanup, and with the transfer loop,
                    // where its Contains decides Component mode. rootBackupState is the state tree
                    // that CheckComponentChanges consults.
                    var componentFiles = new BackupComponents();
                    var comparer = EntryPathComparer.Create(unifiedFileSystem9);
                    var rootBackupState = EntryRawBackupState.Root(backupSession.GetEntryConfiguration(), comparer);
                    // Two nested SetOnReload scopes, each released when its using block ends, pair
                    // the snapshot phase and the transfer phase with different end-of-backup
                    // failure entries.
                    using (AgentStatus.Instance.SetOnReload(CoreEvent9.TransferAssessmentEndBackupFailureAgentCrashBackupSnapshot.GetLog9Entry()))
                    using (var snapshot = GetUnifiedFileSystemForBackup(backupSession.GetUseSnapshot(), unifiedFileSystem9,
                               rootBackupState, selectionSets,
                               componentFiles, backupSession,
                               transferSessionContext,
                               rootStateSourcePath, backupSession,
                               new SnapshotComponentSystemPrepareComponent(CheckComponentChanges)).AsService<IFileSystem9>())
                    {
                        using (AgentStatus.Instance.SetOnReload(CoreEvent9.TransferAssessmentEndBackupFailureAgentCrashBackupProcess.GetLog9Entry()))
                        {
                            transferSessionContext.SetStatus(TransferSessionStatus.Transfer);
                            // The processor and provider are disposed together at the end of this
                            // block, after the retention plan has been flushed. Both task analysis
                            // and copying read from the snapshot, or from the live unified file
                            // system when no snapshot was taken.
                            using (var entryTaskProcessor = GetEntryTaskProcessor(transferSessionContext.StorageDescriptor, backupSession.GetMaximumThreadsCount(), backupSession.GetParallelize(), backupSession.GetIgnoreSecurity()))
                            using (var entryTaskProvider = GetEntryTaskProvider(criteria, transferSessionContext.StorageDescriptor, snapshot, backupSession.GetParallelize(), backupSession.GetMuteSelectionNodeNotFound(), backupSession.GetQueuesCount(), backupSession.GetQueueBatchSize()))
                            {
                                var targetRootPath = EntryPath.Absolute();
                                var rootSourceBackupState = EntryComponentBackupState.Root(rootBackupState, snapshot);
                                // The session itself is passed as IBackupController, so its
                                // interruption state is checked before each task. OnFileError runs
                                // the file-error scripts for each failing path.
                                Transfer(snapshot, rootStateTargetPath, targetFileSystem, targetRootPath, entryTaskProcessor, entryTaskProvider, rootSourceBackupState, selectionSets, backupSession,
                                    transferSessionContext, retentionPlan, componentFiles, new OnTransferError(OnFileError), backupSession.GetPostProcess(), snapshot);
                                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Flushing rotation plan...");
                                // we must write the rotation plan before starting the disposal
                                retentionPlan.Flush(targetFileSystem, EntryAccess.ReadWrite, null, null);
                                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Rotation plan flushed.");
                                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Disposing entry task provider + processor");
                            }

                            // End scripts run only for groups whose start scripts succeeded, and
                            // their boolean result is discarded.
                            transferSessionContext.SetStatus(TransferSessionStatus.End);
                            DoScript(backupSession.GetEndScripts(), selectionSets, coreAccount.AccountName, null, transferSessionContext, CoreEvent9.TransferAssessmentScriptEnd);
                        }
                    }

                    // Passed to snapshot creation as the prepare callback and forwards to
                    // SetRootState with this group's rootBackupState. It is declared inside the
                    // loop so it captures that per-group state.
                    void CheckComponentChanges(EntryPath path, IReadOnlyList<EntryPath> onlyTheseChildren)
                    {
                        SetRootState(rootBackupState, unifiedFileSystem9, path, onlyTheseChildren);
                    }

                    // The exception argument is ignored. Only the path reaches the file-error
                    // scripts, where it fills the file placeholder.
                    void OnFileError(EntryPath path, Exception exception)
                    {
                        DoScript(backupSession.GetFileErrorScripts(), selectionSets, coreAccount.AccountName, path, transferSessionContext,
                            CoreEvent9.TransferAssessmentScriptFileError);
                    }
                }
            }

            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Set integration lock (or maybe not)");
            // After all groups, a disk-first backup target gets an integration lock. The attempt
            // happens even if every group's start script failed.
            if (transferSessionContext.StorageDescriptor.Type == StorageType.DiskFirstBackup)
                LockIntegration(lockPrilanixApi9);
            // send network metrics
            LogNetworkStatus(transferSessionContext, targetFileSystem);
        }

        /// <summary>
        /// Runs the specified function, retrying on connection errors while the session goes on.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="function">The function.</param>
        /// <param name="backupController">The backup controller.</param>
        /// <returns></returns>
        private static TResult RetryOnConnectionError<TResult>(Func<TResult> function, IBackupController backupController)
        {
            // Only FileSystem9ConnectionException is retried; any other exception leaves the loop
            // at once. A call that succeeds returns its result directly, without checking the
            // session state.
            while (true)
            {
                try
                {
                    return function();
                }
                catch (FileSystem9ConnectionException)
                {
                    // Rethrows when HasSessionEnded() returns true. Otherwise it waits 5 minutes and
                    // calls the function again, with no limit on the number of attempts.
                    if (backupController.HasSessionEnded())
                        throw;
                    FiberUtility.Sleep(5.mn());
                }
            }
        }

        /// <summary>
        /// Sets the root state.
        /// </summary>
        /// <param name="rootBackupState">State of the root backup.</param>
        /// <param name="fileSystem9">The file system9.</param>
        /// <param name="path">The path.</param>
        /// <param name="onlyTheseChildren">The only these children.</param>
        private static void SetRootState(EntryRawBackupState rootBackupState, UnifiedFileSystem9 fileSystem9, EntryPath path, IReadOnlyList<EntryPath> onlyTheseChildren)
        {
            // Looks up the backup state for the component path. When that state is missing or has
            // no RCT setting, or the unified file system has no resilient change tracking service,
            // nothing is checked.
            var entryBackupState = rootBackupState.GetChild(path);
            var resilientChangeTrackingFileSystem = fileSystem9.AsService<IResilientChangeTrackingFileSystem>();
            if (entryBackupState?.UseRct == null || resilientChangeTrackingFileSystem == null)
                return;
            // Only listed children that exist are checked. UseRct true passes true and UseRct
            // false passes null. Example: children [a, b] with b missing and UseRct false lead to
            // a single CheckComponent(a, null) call.
            foreach (var entryPath in onlyTheseChildren)
            {
                if (fileSystem9.Exists(entryPath, EntryAccess.Read))
                    resilientChangeTrackingFileSystem.CheckComponent(entryPath, entryBackupState.UseRct.Value == true ? true : null);
            }
        }

        /// <summary>
        /// Creates the unified file system.
        /// </summary>
        /// <param name="downloadRoot">The download root for external components.</param>
        /// <returns></returns>
        private static UnifiedFileSystem9 GetUnifiedFileSystem9(Uri downloadRoot)
        {
            // The handler is attached before LoadUnified runs, so any component system registered
            // during or after loading passes through it and is logged.
            var unifiedFileSystem9 = UnifiedFileSystem9.Create();
            unifiedFileSystem9.RegisteredComponent += (_, componentSystemEventArgs) =>
            {
                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Debug, $"Backup engine: adding {componentSystemEventArgs.ComponentSystem.GetType().FullName} to UFS");
                // Only type-based component systems get the hook. Each external component source
                // they load is pointed at downloadRoot; other source types are left as they are.
                if (componentSystemEventArgs.ComponentSystem is TypeComponentSystem9 typeComponentSystem9)
                    typeComponentSystem9.LoadedSource += OnLoadedComponentSource;

                void OnLoadedComponentSource(object sender, ComponentSourceEventArgs componentSourceEventArgs)
                {
                    if (componentSourceEventArgs.ComponentSource is ExternalComponentSource externalComponentSource)
                        externalComponentSource.DownloadRoot = downloadRoot;
                }
            };
            return unifiedFileSystem9.LoadUnified(null);
        }

        /// <summary>
        /// Logs the network status.
        /// </summary>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="unifiedFileSystem9">The unified file system9.</param>
        private static void LogNetworkStatus(TransferSessionContext transferSessionContext, IFileSystem9 unifiedFileSystem9)
        {
            // Does nothing when the file system lacks the networking service or has no connection
            // audit. Otherwise the audit's operation and retry totals are handed to the context.
            // It is called after every task and once at the end of a backup.
            if (unifiedFileSystem9.AsService<INetworkingFileSystem9>()?.ConnectionAudit is not { } networkAudit)
                return;
            transferSessionContext.SetNetwork(networkAudit.Operations, networkAudit.Retries);
        }

        /// <summary>
        /// Logs the target network.
        /// </summary>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <param name="serverNodes">The server nodes.</param>
        private static void LogTargetNetwork(StorageDescriptor9 storageDescriptor9, ImmutableArray<ServerNode> serverNodes)
        {
            // Online and OnBox targets log one entry per server node host; an empty node array
            // logs none.
            switch (storageDescriptor9.Type)
            {
                case StorageType.Online:
                case StorageType.OnBox:
                    foreach (var serverNode in serverNodes)
                        CoreEvent9.TransferAssessmentTargetOnlineServer.Write(serverNode.Host);
                    break;
                // For local replication, the volume identifier takes precedence over the physical
                // path. When both are null, an entry saying there is no local target is written.
                case StorageType.LocalReplication:
                    if (storageDescriptor9.VolumeID != null)
                        CoreEvent9.TransferAssessmentTargetLocalVolume.Write(storageDescriptor9.VolumeID);
                    else if (storageDescriptor9.PhysicalStoragePath != null)
                        CoreEvent9.TransferAssessmentTargetLocalPath.Write(storageDescriptor9.PhysicalStoragePath);
                    else
                        CoreEvent9.TransferAssessmentTargetNoLocal.Write();
                    break;
                case StorageType.DiskFirstBackup:
                    CoreEvent9.TransferAssessmentTargetDiskFirstBackup.Write(storageDescriptor9.PhysicalStoragePath);
                    break;
                case StorageType.ServerExtraction:
                    CoreEvent9.TransferAssessmentTargetDiskRestore.Write(storageDescriptor9.PhysicalStoragePath);
                    break;
                // An unknown storage type throws instead of leaving the target unlogged.
                default:
                    throw new ArgumentOutOfRangeException(nameof(storageDescriptor9), $"Unknown type {storageDescriptor9.Type}");
            }
        }

        /// <summary>
        /// Writes the encryption key to the log.
        /// </summary>
        /// <param name="logEncryptionKey">The log encryption key.</param>
        /// <param name="coreAccount">The core account.</param>
        /// <param name="coreAccountServerNodes">The core account server nodes.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="sharedLogEncryptionKeyAccountNames">The shared log encryption key account names.</param>
        public static void WriteEncryptionKey(LogEncryptionKey logEncryptionKey, CoreAccount coreAccount, ServerNodes coreAccountServerNodes, PrilanixClientParameters parameters, IEnumerable<AccountName> sharedLogEncryptionKeyAccountNames)
        {
            // The log encryption key is wrapped once for the core account and once per shared
            // account name, each with that account's public key. A null shared list means only the
            // core account. A name repeated in the list, or equal to the core account, produces
            // another entry.
            WriteEncryptionKey(logEncryptionKey, coreAccount, coreAccountServerNodes, parameters, coreAccount.AccountName);
            if (sharedLogEncryptionKeyAccountNames != null)
                foreach (var sharedLogEncryptionKeyAccountName in sharedLogEncryptionKeyAccountNames)
                    WriteEncryptionKey(logEncryptionKey, coreAccount, coreAccountServerNodes, parameters, sharedLogEncryptionKeyAccountName);
        }

        /// <summary>
        /// Writes the encryption key to the log.
        /// </summary>
        /// <param name="logEncryptionKey">The log encryption key.</param>
        /// <param name="coreAccount">The core account.</param>
        /// <param name="coreAccountServerNodes">The core account server nodes.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="accountName">Name of the account.</param>
        private static void WriteEncryptionKey(LogEncryptionKey logEncryptionKey, CoreAccount coreAccount, ServerNodes coreAccountServerNodes, PrilanixClientParameters parameters, AccountName accountName)
        {
            // Accounts without a public keyring are skipped silently, so they get no entry.
            var accountPublicKeyring = CoreAccountFactory.GetPublicKeyring(coreAccount, coreAccountServerNodes, parameters, accountName);
            if (accountPublicKeyring == null)
                return;
            // encryption key
            var logEncryption = new ProtectedEncryptionKey(logEncryptionKey.Key, accountName, (PublicKeyAlgorithm)accountPublicKeyring.PublicKey);
            // The event receives the ProtectedEncryptionKey built above, not logEncryptionKey
            // itself.
            CoreEvent9.TransferAssessmentEncryptionKey.Write(logEncryption);
        }

        /// <summary>
        /// Enrolls the context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        private static TransferSessionContext EnrollContext(TransferSessionContext context)
        {
            // A null context is replaced by a foreground online session stamped with the current
            // time. Its ID is a new GUID in "N" format, which is 32 hex digits without hyphens. A
            // context without an encryption key gets one naming AES, CBC and PKCS7; existing
            // values are kept.
            context ??= new TransferSessionContext(Guid.NewGuid().ToString("N"), TransferSessionType.Foreground, StorageDescriptor9.Online(null, false), PlatformProvider.Kernel, Now.DateTimeOffset);
            context.EncryptionKey ??= new LogEncryptionKey(null, "AES", "CBC", "PKCS7");
            return context;
        }

        public void LogNoBackup(StorageDescriptor9 storageDescriptor9, SelectionSetsSequence selectionSetsSequence, TransferSessionContext transferSessionContext, IPAddress clientAddress, VoidLog9EventDescriptor endDescriptor)
        {
            // Logs a session that starts and ends with no transfer. The context is created if
            // needed and marked End first, then the start and end entries share the context's log
            // group. The current host is registered in the start values.
            transferSessionContext = EnrollContext(transferSessionContext);
            transferSessionContext.SetStatus(TransferSessionStatus.End);
            using (Log9Group.Scope(transferSessionContext.ID))
            {
                LogSessionStart(storageDescriptor9, selectionSetsSequence, transferSessionContext, true, clientAddress, null);
                LogSessionEnd(endDescriptor.GetLog9Entry(), transferSessionContext, null, null);
            }
        }

        /// <summary>
        /// Sets the integration lock.
        /// </summary>
        /// <param name="lockPrilanixApi9">The lock prilanix API9.</param>
        private static void LockIntegration(ILockPrilanixApi9 lockPrilanixApi9)
        {
            try
            {
                // Failures because the lock already exists, or because the operation is invalid,
                // are swallowed so they do not fail the session. Other exceptions propagate.
                lockPrilanixApi9.SetLock(LockOrigin.Integration, null, null, false, null);
            }
            catch (FileSystem9EntryAlreadyExistsException)
            { }
            catch (InvalidOperationException)
            { }
        }

        /// <summary>
        /// Gets the client lock API9.
        /// </summary>
        /// <param name="apiFactory">The API factory.</param>
        /// <returns></returns>
        private static ILockPrilanixApi9 GetClientApi9(PrilanixApi9Client apiFactory)
        {
            // Polls for the lock service every 10 seconds and resets the client status between
            // tries. Once more than 30 minutes have passed, it gives up with a connection
            // exception. The time check comes before the sleep, giving roughly 180 attempts when
            // each lookup is quick.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            while (true)
            {
                if (apiFactory.GetService<ILockPrilanixApi9>() is { } lockPrilanixApi9)
                    return lockPrilanixApi9;
                if (stopwatch.Elapsed > 30.mn())
                    throw new FileSystem9ConnectionException("Can’t connect to server to acquire lock", (EntryPath)null);
                FiberUtility.Sleep(10.s());
                apiFactory.ResetStatus();
            }
        }

        /// <summary>
        /// Gets the log entry.
        /// </summary>
        /// <param name="locks">The locks.</param>
        /// <returns></returns>
        private static Log9Entry GetLockEntry(IReadOnlyCollection<Lock> locks)
        {
            // Checks run in priority order: an integration lock beats a maintenance-priority lock,
            // which beats the generic locked entry. An empty collection yields the generic one.
            if (locks.Any(l => l.Origin == LockOrigin.Integration))
                return CoreEvent9.TransferAssessmentEndBackupFailureLockedIntegration.GetLog9Entry();
            if (locks.Any(l => l.Origin.GetPriority() == LockPriority.Maintenance))
                return CoreEvent9.TransferAssessmentEndBackupFailureLockedMaintenance.GetLog9Entry();
            return CoreEvent9.TransferAssessmentEndBackupFailureLocked.GetLog9Entry();
        }

        /// <summary>
        /// Logs the session end.
        /// </summary>
        /// <param name="backupController">The backup controller.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="expectedLevel">The expected level.</param>
        /// <returns></returns>
        private static Log9Level LogSessionEnd(IBackupController backupController, TransferSessionContext transferSessionContext, Exception exception, Log9Level? expectedLevel = null)
        {
            // Picks the end descriptor from the controller's state and lets the entry overload add
            // counts, OS status, the exception and the level. Only the final level is returned to
            // the caller.
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting log session end event");
            var endEvent = GetLog9SessionEndEvent(backupController).GetLog9Entry();
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting log session end event details");
            var newEntry = LogSessionEnd(endEvent, transferSessionContext, exception, expectedLevel);
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Got log session end event");
            return newEntry.Level;
        }

        private static Log9Entry LogSessionEnd(Log9Entry endEvent,
            TransferSessionContext transferSessionContext,
            Exception exception = null, Log9Level? expectedLevel = null)
        {
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting log session: transfer context?");
            // With a context, the metrics entry is written first. The end entry is then raised to
            // Error for any erroneous entry or general error, or else to Warning for any warning.
            // Example: zero errors and two warnings give Warning.
            if (transferSessionContext != null)
            {
                // log counts
                transferSessionContext.ToLog9Entry(CoreEvent9.TransferAssessmentMetricsBackup.GetLog9Entry()).Write();
                // verbose level
                if (transferSessionContext.ErroneousProcessedEntriesCountValue > 0 || transferSessionContext.GeneralErrorsCount > 0)
                    endEvent = endEvent.RaiseLevel(Log9Level.Error);
                else if (transferSessionContext.WarningProcessedEntriesCountValue > 0 || transferSessionContext.GeneralWarningsCount > 0)
                    endEvent = endEvent.RaiseLevel(Log9Level.Warning);
            }
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting log session: OS?");
            // get possible issues
            try
            {
                // OS status is written outside the session's log group. A failure here is logged
                // as an error and does not prevent the end entry.
                new OSStatus(OSInformation.System, OSInformation.GetUpgradesStatus()).ToLog9Entry(CoreEvent9.SystemStatus.GetLog9Entry()).WithGroup(null).Write();
            }
            catch (Exception e)
            {
                Log9.WriteError($"Error while getting OS status: {e}");
            }
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting log session: transfer exception?");
            // An exception is attached to the end entry at Critical. expectedLevel is applied
            // after the counts and the exception have been taken into account.
            if (exception is not null)
            {
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Unhandled exception in log end");
                endEvent = endEvent.WithException(exception, Log9Level.Critical);
            }
            if (expectedLevel != null)
                endEvent = endEvent.RaiseLevel(expectedLevel.Value);
            // The same final entry goes both to the product log and to the platform's system
            // logger.
            Log9.Write(endEvent);
            // system log
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting log session: sending to syslog");
            PlatformProvider.GetImplementation<ISystemLogger>().Write(endEvent, 1);
            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting log session: sent to syslog");
            return endEvent;
        }

        /// <summary>
        /// Logs the session start.
        /// </summary>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <param name="selectionSetsSequence">The selection sets sequence.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="registerCurrentHost">if set to <c>true</c> [register current host].</param>
        /// <param name="clientAddress">The client address.</param>
        /// <param name="target">The target.</param>
        private static void LogSessionStart(StorageDescriptor9 storageDescriptor9, SelectionSetsSequence selectionSetsSequence, TransferSessionContext transferSessionContext, bool registerCurrentHost, IPAddress clientAddress, GalrozaOne.Backup.Api.Objects.TargetUnit target)
        {
            // The start event depends on the session type. Selection sets are listed only when a
            // sequence is given, flattened into a single entry.
            var values = GetSessionStartValues(storageDescriptor9, registerCurrentHost, clientAddress, target);
            GetLog9SessionStartEvent(transferSessionContext.Type).WithValues(values).Write();
            if (selectionSetsSequence != null)
                CoreEvent9.TransferAssessmentSelectionSetsInvolved.Write(selectionSetsSequence.Flatten());
        }

        /// <summary>
        /// Gets the session start values.
        /// </summary>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <returns></returns>
        public static Dictionary<string, AnyValue> GetSessionStartValues(StorageDescriptor9 storageDescriptor9, bool registerCurrentHost, IPAddress clientAddress, GalrozaOne.Backup.Api.Objects.TargetUnit target)
        {
            // Host details are added only when registerCurrentHost is true, and the machine name
            // and client address only when known. A null storage descriptor or target adds
            // nothing, so SendTargetNotFound sends only the target summary.
            var values = new Dictionary<string, AnyValue>();
            if (registerCurrentHost)
            {
                ValueInstance.ClientVersion.Add(values, ProductInformation.Get().Version);
                ValueInstance.ClientOS.Add(values, OSInformation.System);
                var machineName = OSInformation.MachineName;
                if (machineName != null)
                    ValueInstance.ClientHost.Add(values, machineName);
                if (clientAddress != null)
                    ValueInstance.ClientAddress.Add(values, clientAddress);
            }

            if (storageDescriptor9 != null)
            {
                ValueInstance.StorageSource.Add(values, storageDescriptor9);
            }

            if (target != null)
                ValueInstance.StorageTarget.Add(values, new TargetUnitSummary(target.Path, target.DisplayLabel, target.Limit, target.RandomDelay, target.RelockVolume, target.UnmountVolume, target.Acl));
            return values;
        }

        /// <summary>
        /// Gets the entry task provider, batched when the snapshot supports it.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <param name="snapshot"></param>
        /// <param name="parallelize">if set to <c>true</c> [parallelize].</param>
        /// <param name="muteSelectionNodeNotFound">if set to <c>true</c> [mute selection node not found].</param>
        /// <param name="queuesCount">The queues count.</param>
        /// <param name="queueBatchSize">Size of the queue batch.</param>
        /// <returns></returns>
        private static IEntryTaskProvider GetEntryTaskProvider(IEntryTaskCriteria criteria, StorageDescriptor9 storageDescriptor9, IComponentSystem9 snapshot, bool parallelize, bool muteSelectionNodeNotFound, int queuesCount, int queueBatchSize)
        {
            // The queue or default provider chosen by the overload is wrapped in a
            // BatchingTaskProvider, using the batch size, whenever the snapshot exposes
            // IBatchFileSystem9. This wrapping happens even when parallelize is false.
            var entryTaskProvider = GetEntryTaskProvider(criteria, storageDescriptor9, parallelize, muteSelectionNodeNotFound, queuesCount, queueBatchSize);
            if (snapshot.AsService<IBatchFileSystem9>() is { } batchFileSystem9)
                entryTaskProvider = new BatchingTaskProvider(entryTaskProvider, batchFileSystem9.BatchSize);
            return entryTaskProvider;
        }

        /// <summary>
        /// Gets the entry task provider.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <param name="parallelize">if set to <c>true</c> [parallelize].</param>
        /// <param name="muteSelectionNodeNotFound">if set to <c>true</c> [mute selection node not found].</param>
        /// <param name="queuesCount">The queues count.</param>
        /// <param name="queueBatchSize">Size of the queue batch.</param>
        /// <returns></returns>
        private static IEntryTaskProvider GetEntryTaskProvider(IEntryTaskCriteria criteria, StorageDescriptor9 storageDescriptor9, bool parallelize, bool muteSelectionNodeNotFound, int queuesCount, int queueBatchSize)
        {
            // Queued analysis is used only when parallelize is on and the target is Online or
            // DiskFirstBackup; every other combination uses the default provider. Example:
            // LocalReplication with parallelize true still returns the default provider.
            var defaultEntryTaskProvider = new DefaultEntryTaskProvider(criteria, muteSelectionNodeNotFound);
            if (!parallelize)
                return defaultEntryTaskProvider;
            var storageType = storageDescriptor9.Type;
            if (storageType == StorageType.Online || storageType == StorageType.DiskFirstBackup)
                return new QueueEntryTaskProvider2(defaultEntryTaskProvider, queuesCount, queueBatchSize);
            return defaultEntryTaskProvider;
        }

        /// <summary>
        /// Creates the analysis entry task provider.
        /// </summary>
        /// <returns></returns>
        public static IEntryTaskProvider CreateAnalysisEntryTaskProvider()
        {
            // Analysis uses change criteria with no integrity check and does not mute missing
            // selection nodes.
            return new DefaultEntryTaskProvider(new EntryChangeCriteria(IntegrityCheckLevel.None, null), false);
        }

        /// <summary>
        /// Gets the entry task processor.
        /// </summary>
        /// <returns></returns>
        public static IEntryTaskProcessor CreateInlineEntryTaskProcessor()
        {
            return new BackupTaskProcessor();
        }

        /// <summary>
        /// Gets the entry task processor with its copy options.
        /// </summary>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <param name="maximumThreadsCount">The maximum threads count.</param>
        /// <param name="parallelize">if set to <c>true</c> [parallelize].</param>
        /// <param name="ignoreSecurity">if set to <c>true</c> [ignore security].</param>
        /// <returns></returns>
        private static EntryTaskProcessorBase GetEntryTaskProcessor(StorageDescriptor9 storageDescriptor9, int? maximumThreadsCount, bool parallelize, bool ignoreSecurity)
        {
            // The thread count is maximumThreadsCount only for parallel Online sessions, and 1
            // otherwise. Example: parallelize true with a LocalReplication target gives 1. A
            // parallel Online session with maximumThreadsCount null passes null to
            // CreateProcessor.
            var threadsCount = parallelize ? (storageDescriptor9.Type == StorageType.Online ? maximumThreadsCount : 1) : 1;
            var entryTaskProcessor = EntryTaskProcessorBase.CreateProcessor(threadsCount);
            // Backups always add CreateVersions to the processor's default options. IgnoreSecurity
            // follows the session, and LocalReplication targets also get CreateMissingDirectories.
            entryTaskProcessor.SetCopyOptions(entryTaskProcessor.GetCopyOptions() | EntryCopyOptions.CreateVersions);
            if (ignoreSecurity)
                entryTaskProcessor.SetCopyOptions(entryTaskProcessor.GetCopyOptions() | EntryCopyOptions.IgnoreSecurity);
            if (storageDescriptor9.Type == StorageType.LocalReplication)
                entryTaskProcessor.SetCopyOptions(entryTaskProcessor.GetCopyOptions() | EntryCopyOptions.CreateMissingDirectories);
            return entryTaskProcessor;
        }

        /// <summary>
        /// Gets the unified file system for backup.
        /// </summary>
        /// <param name="useSnapshot">if set to <c>true</c> [use snapshot].</param>
        /// <param name="unifiedFileSystem9">The unified file system9.</param>
        /// <param name="rootBackupState">State of the root backup.</param>
        /// <param name="selectionSets">The selection sets.</param>
        /// <param name="componentFiles">The component files.</param>
        /// <param name="controllerBackup">The controller backup.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="rootStateSourcePath">The root state source path.</param>
        /// <param name="backupSession">The backup session.</param>
        /// <param name="setRootState">State of the set root.</param>
        /// <returns></returns>
        [ReclassifyLog9Level]
        private static IComponentSystem9 GetUnifiedFileSystemForBackup(
            bool useSnapshot,
            IFileSystem9 unifiedFileSystem9,
            EntryRawBackupState rootBackupState,
            SelectionSets selectionSets,
            BackupComponents componentFiles,
            IBackupController controllerBackup,
            TransferSessionContext transferSessionContext,
            EntryPath rootStateSourcePath,
            BackupSession backupSession,
            SnapshotComponentSystemPrepareComponent setRootState
        )
        {
            // No snapshot when useSnapshot is false or HasSessionEnded() returns true. The live unified
            // file system is then used as the backup source.
            if (!useSnapshot || controllerBackup.HasSessionEnded())
            {
                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Information, $"Not creating snapshot: useSnapshot={useSnapshot}, hasSessionEnded={controllerBackup.HasSessionEnded()}");
                return unifiedFileSystem9;
            }

            // snapshot: try to take a snapshot before in situ
            var selectionTops = rootBackupState.EnumerateSelectionTops(selectionSets).Select(cnp => cnp.GetCorrectCaseEntryPath(unifiedFileSystem9)).Read();
            var otherSelectionsTops = selectionSets != null
                ? rootBackupState.EnumerateSelectionTops(null).Select(cnp => cnp.GetCorrectCaseEntryPath(unifiedFileSystem9)).Except(selectionTops).Read()
                : null;
            // The warning appears only when selectionSets is null, because otherSelectionsTops is
            // then never computed.
            if (otherSelectionsTops == null)
                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"No selection top");
            try
            {
                // Without a snapshot service, an error is logged and the live file system is
                // returned at the end.
                if (unifiedFileSystem9.AsService<ISnapshotComponentSystem9>() is { } isp)
                {
                    Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Information, $"Creating snapshot");
                    // notFoundEntryPaths lists selection tops the snapshot could not find; they
                    // are recorded unless muted. The other tops are added to the snapshot only
                    // after it has been created, and only when creation returned one.
                    var snapshotComponentFileSystem9 = isp.CreateSnapshot(selectionTops.Select(p => (AnyPath)p), rootStateSourcePath, setRootState, out var notFoundEntryPaths);
                    // now index snapshot of selection that have been put aside before
                    if (otherSelectionsTops != null && snapshotComponentFileSystem9 != null)
                        snapshotComponentFileSystem9.AsService<ISnapshotComponentSystem9>()?.AddOtherSelectionComponentsSnapshot(otherSelectionsTops);
                    LogNotFoundSelections(transferSessionContext, notFoundEntryPaths, backupSession);
                    // componentFiles.Cleanup runs only on this snapshot path, right before the
                    // snapshot is returned.
                    componentFiles.Cleanup();
                    return snapshotComponentFileSystem9;
                }

                Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Error, $"No snapshot filesystem found");
            }
            catch (FileSystem9Exception fileSystem9Exception)
            {
                // we have not snapshotted anything while we expected at least 1 component:
                // throw (this will abort transfer).
                if (selectionTops.Any(p => p.Protocol == "component"))
                    throw;
                // otherwise log (warning)
                transferSessionContext.Record(fileSystem9Exception.Log9Entry);
            }

            // Reached when the snapshot service is missing or a snapshot failure was recorded. The
            // backup then reads from the live file system.
            return unifiedFileSystem9;
        }

        /// <summary>
        /// Logs the selected entries that were not found.
        /// </summary>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="entryPaths">The entry paths.</param>
        /// <param name="backupSession">The backup session.</param>
        private static void LogNotFoundSelections(TransferSessionContext transferSessionContext, List<EntryPath> entryPaths, BackupSession backupSession)
        {
            // When the session mutes missing selection nodes, nothing is recorded for them.
            if (backupSession.GetMuteSelectionNodeNotFound())
                return;
            foreach (var notFoundEntryPath in entryPaths)
            {
                // Each missing path is wrapped with the session's encryption key, and one entry is
                // recorded per missing selection.
                var notFoundEntry = CoreEvent9.TransferEntryNotProcessedNotFoundSelected.GetLog9Entry(new ProtectedPathValue(notFoundEntryPath, transferSessionContext.EncryptionKey, null));
                transferSessionContext.Record(notFoundEntry);
            }
        }

        /// <summary>
        /// Transfers the specified backup controller.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceRoot">The source root.</param>
        /// <param name="targetFileSystem">The target file system.</param>
        /// <param name="targetRoot">The target root.</param>
        /// <param name="entryTaskProcessor">The entry task processor.</param>
        /// <param name="entryTaskProvider">The entry task provider.</param>
        /// <param name="rootBackupState">State of the root backup.</param>
        /// <param name="selectionSets">The selection sets.</param>
        /// <param name="backupController">The backup controller.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="retentionPlan">The retention plan.</param>
        /// <param name="componentFiles">The component files.</param>
        /// <param name="onTransferError">The on transfer error.</param>
        /// <param name="postProcess">if set to <c>true</c> [post process].</param>
        /// <param name="snapshot"></param>
        public void Transfer(
            IFileSystem9 sourceFileSystem, EntryPath sourceRoot, IFileSystem9 targetFileSystem, EntryPath targetRoot,
            IEntryTaskProcessor entryTaskProcessor, IEntryTaskProvider entryTaskProvider,
            IEntryBackupState rootBackupState,
            SelectionSets selectionSets,
            IBackupController backupController,
            TransferSessionContext transferSessionContext, RetentionPlan retentionPlan,
            BackupComponents componentFiles = null, OnTransferError onTransferError = null, bool postProcess = true,
            IComponentSystem9 snapshot = null)
        {
            // Each call creates a new FilterEngine9 and passes it to the private overload as the
            // filter sources. The other arguments are forwarded unchanged.
            var filterEngine9 = new FilterEngine9();
            Transfer(sourceFileSystem, sourceRoot, targetFileSystem, targetRoot, entryTaskProcessor, filterEngine9,
                rootBackupState, selectionSets, backupController, entryTaskProvider, transferSessionContext,
                retentionPlan, componentFiles, onTransferError, postProcess, snapshot);
        }

        private static void Transfer(IFileSystem9 sourceFileSystem, EntryPath sourceRoot,
            IFileSystem9 targetFileSystem, EntryPath targetRoot,
            IEntryTaskProcessor processor, FilterEngine9 sources,
            IEntryBackupState rootBackupState, SelectionSets selectionSets,
            IBackupController backupController,
            IEntryTaskProvider entryTaskProvider,
            TransferSessionContext transferSessionContext,
            RetentionPlan retentionPlan,
            BackupComponents componentFiles,
            OnTransferError onTransferError,
            bool postProcess,
            IComponentSystem9 snapshot)
        {
            // Tasks come from Analyze as the loop consumes them. A task runs in Component mode
            // when componentFiles contains its source entry. The provider's PostCopy applies only
            // when postProcess is true.
            foreach (var entryTask in entryTaskProvider.Analyze(sourceFileSystem, sourceRoot, targetFileSystem, targetRoot, sources, rootBackupState, selectionSets, transferSessionContext, componentFiles, backupController, snapshot))
            {
                if (backupController is { ControllerState: BackupControllerState.UserInterrupted })
                    break;
                // Tasks that carry an error entry are only recorded and never reach the processor.
                if (entryTask.ErrorLog9Entry is not null)
                {
                    transferSessionContext.Record(entryTask.ErrorLog9Entry);
                    continue;
                }

                // get mode
                Event9TransferMode? mode = componentFiles is { } && componentFiles.Contains(entryTask.SourceEntry)
                    ? Event9TransferMode.Component
                    : null;
                // get post copy action
                var postCopyAction = postProcess ? entryTaskProvider.PostCopy : default(PostCopy);
                // task
                processor.Process(
                    entryTask.Code,
                    sourceFileSystem,
                    entryTask.SourceEntry,
                    entryTask.SourceEntryVersion,
                    targetFileSystem,
                    entryTask.TargetEntry,
                    entryTask.TargetEntryVersions,
                    entryTask.TargetEntryVersion,
                    entryTask.RetentionRules,
                    retentionPlan,
                    entryTask.SessionStart,
                    backupController,
                    postCopyAction,
                    transferSessionContext,
                    mode,
                    onTransferError,
                    snapshot,
                    entryTask.Options,
                    entryTask.TaskCodeCriteria);
                // Network counts are refreshed after every task, so the context follows the
                // target's audit as the session goes on.
                LogNetworkStatus(transferSessionContext, targetFileSystem);
            }
            Log9.WriteDebug("End of session analysis");

            // End is reached both when analysis is exhausted and after a break for user
            // interruption.
            processor.End();
        }

        /// <summary>
        /// Gets the start event.
        /// </summary>
        /// <param name="sessionType">Type of the session.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">sessionType</exception>
        private static Log9Entry GetLog9SessionStartEvent(TransferSessionType sessionType)
        {
            // Each session type has its own start event; any other type throws.
            switch (sessionType)
            {
                case TransferSessionType.Foreground:
                    return CoreEvent9.TransferAssessmentStartBackup.GetLog9Entry();
                case TransferSessionType.ScheduledBackup:
                    return CoreEvent9.TransferAssessmentStartBackupScheduled.GetLog9Entry();
                case TransferSessionType.ManualBackup:
                    return CoreEvent9.TransferAssessmentStartBackupManual.GetLog9Entry();
                case TransferSessionType.AgentRestore:
                    return CoreEvent9.TransferAssessmentStartRestoreAgent.GetLog9Entry();
                case TransferSessionType.ConsoleRestore:
                    return CoreEvent9.TransferAssessmentStartRestoreConsole.GetLog9Entry();
                default:
                    throw new ArgumentOutOfRangeException(nameof(sessionType), sessionType, null);
            }
        }

        /// <summary>
        /// Gets the log session end event.
        /// </summary>
        /// <param name="backupController">The backup controller.</param>
        /// <returns></returns>
        private static VoidLog9EventDescriptor GetLog9SessionEndEvent(IBackupController backupController)
        {
            // A null controller, as in SendTargetNotFound, has no state and falls through to the
            // finished event. Any state other than user interruption or schedule timeout does the
            // same.
            return backupController?.ControllerState switch
            {
                BackupControllerState.UserInterrupted => CoreEvent9.TransferAssessmentEndBackupUserInterrupted,
                BackupControllerState.ScheduleTimeout => CoreEvent9.TransferAssessmentEndBackupScheduleTimeOut,
                _ => CoreEvent9.TransferAssessmentEndBackupFinished
            };
        }

        /// <summary>
        /// Runs the scripts of the selection sets.
        /// </summary>
        /// <param name="scripts">The scripts.</param>
        /// <param name="selectionSets">The selection sets.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="path">The path.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="logDescriptor">The log descriptor.</param>
        private static bool DoScript(IDictionary<string, ConfigurationSelectionSetCommand> scripts,
            SelectionSets selectionSets,
            AccountName userName,
            EntryPath path,
            TransferSessionContext transferSessionContext,
            ValueLog9EventDescriptor<RawValue> logDescriptor)
        {
            // Set IDs come from selectionSets.Sets, or from the script keys when Sets is null. All
            // stops at the first failing script. When both are null, null != false is true, so
            // success. Example: sets [A, B] with A failing return false without running B.
            return (selectionSets.Sets?.Select(p => p.ID) ?? scripts?.Keys)?
                       .All(selectionSetID =>
                           DoScript(scripts, selectionSetID, userName, path, transferSessionContext,
                               logDescriptor)) != false;
        }

        /// <summary>
        /// Runs the script of the selection set.
        /// </summary>
        /// <param name="scripts">The scripts.</param>
        /// <param name="scriptSelectionSetID">The script selection set identifier.</param>
        /// <param name="user">The user.</param>
        /// <param name="path">The path.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <param name="logDescriptor">The log descriptor.</param>
        private static bool DoScript(IDictionary<string, ConfigurationSelectionSetCommand> scripts,
            string scriptSelectionSetID,
            AccountName user,
            EntryPath path,
            TransferSessionContext transferSessionContext,
            ValueLog9EventDescriptor<RawValue> logDescriptor)
        {
            // Forwards to RunScript, with the log descriptor and context arguments in a different
            // order.
            return RunScript(scripts, scriptSelectionSetID, user, path, logDescriptor, transferSessionContext);
        }

        /// <summary>
        /// Runs the script.
        /// </summary>
        /// <param name="command">The script command.</param>
        /// <param name="account">The account.</param>
        /// <param name="path">The path.</param>
        /// <param name="logDescriptor">The log descriptor.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <returns></returns>
        private static bool DoScript(ConfigurationCommand command,
            AccountName account,
            EntryPath path,
            ValueLog9EventDescriptor<IntValue> logDescriptor,
            TransferSessionContext transferSessionContext)
        {
            // Used for restore scripts. Success records nothing; failure records the exit code
            // under the given descriptor, which is 0 when the process could not be started.
            var (result, exitCode) = RunScript(command, account, path);
            if (!result)
                transferSessionContext.Record(logDescriptor.GetLog9Entry((IntValue)exitCode));
            return result;
        }

        /// <summary>
        /// Runs the script of the selection set and records it.
        /// </summary>
        /// <param name="scripts">The scripts.</param>
        /// <param name="scriptSelectionSetID">The script selection set identifier.</param>
        /// <param name="user">The user.</param>
        /// <param name="path">The path.</param>
        /// <param name="logDescriptor">The log descriptor.</param>
        /// <param name="transferSessionContext">The transfer session context.</param>
        /// <returns>true if ran successfully; false otherwise</returns>
        private static bool RunScript(IDictionary<string, ConfigurationSelectionSetCommand> scripts, string scriptSelectionSetID, AccountName user, EntryPath path, ValueLog9EventDescriptor<RawValue> logDescriptor, TransferSessionContext transferSessionContext)
        {
            // A missing script table, or no script for this set ID, counts as success and records
            // nothing.
            if (scripts == null || !scripts.TryGetValue(scriptSelectionSetID, out var selectionSetCommand))
                return true;
            var (result, exitCode) = RunScript(selectionSetCommand, user, path);
            // The entry names the command text and is recorded whether or not the script
            // succeeded; it is raised to Critical on failure.
            var entry = logDescriptor.GetLog9Entry(selectionSetCommand.Command);
            if (!result)
                entry = entry.RaiseLevel(Log9Level.Critical);
            transferSessionContext.Record(entry);
            return result;
        }

        /// <summary>
        /// Runs the specified command
        /// </summary>
        /// <param name="command">The script.</param>
        /// <param name="user">The user.</param>
        /// <param name="path">The path of the file or directory.</param>
        /// <returns>true if ran successfully; false otherwise</returns>
        private static (bool result, int exitCode) RunScript(IConfigurationCommand command, AccountName user, EntryPath path)
        {
            // A null command counts as success with exit code 0.
            if (command == null)
                return (true, 0);
            try
            {
                // Only the account and, when a path is given, the file placeholder are available
                // to String2.Format for each parsed word.
                var parameters = new Dictionary<string, object>();
                parameters["account"] = user;
                if (path != null)
                    parameters["file"] = path.ToPlatformOrUri();
                // parse a collection of words (program + parameters, as they would appear in a shell), then fill in each word
                var splitCommand = command.Command.ParseArguments().Select(word => String2.Format(word, parameters)).ToList();
                // get the program name
                var programName = splitCommand[0];
                // get the parameters
                var programParameters = String2.JoinParameters(splitCommand.Skip(1));
                // With UseShellExecute true, the program is launched through the operating system
                // shell. A null process counts as failure with code 0. Otherwise the method blocks
                // until the process exits, with no timeout.
                var process = Process.Start(new ProcessStartInfo { FileName = programName, Arguments = programParameters, UseShellExecute = true });
                if (process == null)
                    return (false, 0);
                process.WaitForExit();
                // IgnoreResult makes any exit code a success, but the real code is still returned.
                // Example: exit code 3 gives (true, 3) with IgnoreResult and (false, 3) without
                // it.
                return (command.IgnoreResult || process.ExitCode == 0, process.ExitCode);
            }
            catch (Win32Exception)
            {
                // Start failures report failure with exit code 0, so callers cannot tell them
                // apart from a process that returned 0 while failing.
                return (false, 0);
            }
            catch (FileNotFoundException)
            {
                return (false, 0);
            }
        }

        /// <summary>
        /// Sends the target not found.
        /// </summary>
        /// <param name="targetID">The target identifier.</param>
        /// <param name="selectionSetsSequence"></param>
        /// <param name="transferSessionType">Type of the transfer session.</param>
        public void SendTargetNotFound(string targetID, SelectionSetsSequence selectionSetsSequence, TransferSessionType transferSessionType)
        {
            // create a fake new group
            var transferSessionContext = new TransferSessionContext(Log9Group.GroupID("x"), transferSessionType, null, PlatformProvider.Kernel, null);
            // The context has no storage descriptor and no start time. Host details are not
            // registered, and the target summary is built from a one-segment path made of the
            // target ID.
            using (Log9Group.Scope(transferSessionContext.ID))
            {
                // start with generic values
                LogSessionStart(null, selectionSetsSequence, transferSessionContext, false, null,
                    GalrozaOne.Backup.Api.Objects.TargetUnit.Create(EntryPathBuilder.Create(new ReadOnlySpan<string>(in targetID)), false));
                // log target not found
                CoreEvent9.TransferAssessmentTargetNotFound.GetLog9Entry((BackupTargetValue)targetID).Write();
                // With no controller, the end event is the finished one, raised to Critical.
                LogSessionEnd((IBackupController)null, transferSessionContext, null, Log9Level.Critical);
            }
        }

        /// <summary>
        /// Runs the restore of the specified session.
        /// </summary>
        /// <param name="restoreSession">The restore session.</param>
        /// <param name="brandingConfiguration">The branding configuration.</param>
        /// <param name="presentationConfiguration">The presentation configuration.</param>
        /// <returns></returns>
        internal Log9Level Restore(RestoreSession restoreSession, BrandingConfiguration brandingConfiguration,
            PresentationConfiguration presentationConfiguration
        )
        {
            // Runs one restore session from start to end and returns the level of its end entry.
            // Data is read from the session's server storage and written into a new unified file
            // system. Statuses go Initialize, GetTopology, WriteStart, Restore, and End after a
            // completed transfer.
            var coreAccount = restoreSession.GetCoreAccount();
            var parameters = restoreSession.GetPrilanixClientParameters();
            var transferSessionContext = restoreSession.GetTransferContext();

            // Hibernation is prevented for the whole restore, end logging included.
            using (PlatformProvider.GetImplementation<ISystemProvider>().PreventHibernation())
            {
                // The keepalive entry is written outside any group, before the session's group
                // scope starts.
                CoreEvent9.ServiceKeepaliveRestore.GetLog9Entry().WithGroup(null).Write();
                Log9.WriteDebug($" Version Datetime  = {restoreSession.GetVersion()?.ToShortDateString()} - {restoreSession.GetVersion()?.ToShortTimeString()}");
                transferSessionContext.SetStatus(TransferSessionStatus.Initialize);
                using (Log9Group.Scope(transferSessionContext.ID))
                {
                    // write session/encryption key
                    if (transferSessionContext.EncryptionKey == null)
                        transferSessionContext.EncryptionKey = new LogEncryptionKey(null, "AES", "CBC", "PKCS7");
                    // This sits outside the try below, so only failures after this point are
                    // caught and passed to LogSessionEnd as the session's exception.
                    WriteEncryptionKey(transferSessionContext.EncryptionKey, coreAccount, restoreSession.GetServerNodes(), parameters, restoreSession.SharedLogKeyAccountNames);
                    Exception exception = null;
                    try
                    {
                        transferSessionContext.SetStatus(TransferSessionStatus.GetTopology);
                        using var prilanixApi9Client = PrilanixApi9Client.Create(coreAccount, restoreSession.GetServerNodes(), parameters, null, false);
                        // get client IP address (or null)
                        var clientIPAddress = prilanixApi9Client.AsService<ISecurityPrilanixApi9>().GetClientIPAddress();
                        transferSessionContext.SetStatus(TransferSessionStatus.WriteStart);
                        LogSessionStart(transferSessionContext.StorageDescriptor, null, transferSessionContext,
                            restoreSession.GetRegisterCurrentHost(), clientIPAddress, transferSessionContext.Target);
                        var serverNodes = default(ImmutableArray<ServerNode>);
                        var rootStateSourcePath = default(EntryPath);
                        // The source storage is opened read-write with the cache disabled.
                        using var sourceFileSystem = PrilanixFileSystem9Factory.OpenStorage(coreAccount,
                            restoreSession.GetServerNodes(),
                            transferSessionContext.StorageDescriptor,
                            parameters,
                            out serverNodes,
                            brandingConfiguration, presentationConfiguration,
                            out rootStateSourcePath, PrilanixFileSystem9FactoryAccess.ReadWrite,
                            new() { Cache = FileSystemParametersCache.None },
                            null, false, false, null, null);
                        // The restore target is a new unified file system. It gets the session's
                        // credentials and API key lookup, the same way the backup path sets up its
                        // source.
                        using var unifiedFileSystem9 = UnifiedFileSystem9.CreateUnified(null, null, null, null);
                        transferSessionContext.SetStatus(TransferSessionStatus.Restore);
                        unifiedFileSystem9.AsService<ICredentialFileSystem9>()?.SetCredentials(restoreSession.GetCredentialsSet());
                        var apiKeysProvider = new ApiKeysProvider(coreAccount, restoreSession.GetServerNodes(), parameters);
                        unifiedFileSystem9.AsService<IApiKeysFileSystem>()?.SetApiKeys(apiKeysProvider.GetApiKey);
                        var rootBackupState = EntryRawBackupState.Root(restoreSession.GetEntryConfiguration(), EntryPathComparer.Default);
                        // The source root is the configured selection top, case-corrected against
                        // the source storage. When it is null, nothing is restored and no script
                        // runs, but the session end is still logged.
                        var sourceRoot = rootBackupState.GetSelectionTop(null)?.GetCorrectCaseEntryPath(sourceFileSystem);
                        // A failing start script records its exit code and skips both the transfer
                        // and the end script.
                        if (sourceRoot != null && DoScript(restoreSession.GetStartScript(), coreAccount.AccountName, null, CoreEvent9.TransferAssessmentEndRestoreFailureScriptStart, transferSessionContext))
                        {
                            using (GetRestoreEntryTaskProcessor(out var entryTaskProcessor, restoreSession.GetIgnoreSecurity()))
                            using (GetRestoreEntryTaskProvider(out var entryTaskProvider, restoreSession.GetVersion(), transferSessionContext.StorageDescriptor, restoreSession.GetMinimumVersion(), restoreSession.GetRestoreDeleted()))
                            {
                                // Entries land at the custom restore location when one is set,
                                // otherwise at the source path. No selection sets, retention plan,
                                // components, error callback or snapshot are used, and post-copy
                                // actions are applied.
                                Transfer(sourceFileSystem,
                                        sourceRoot,
                                        unifiedFileSystem9,
                                        restoreSession.GetCustomRestoreLocation() ?? sourceRoot,
                                        entryTaskProcessor,
                                        entryTaskProvider,
                                        rootBackupState,
                                        null,
                                        restoreSession,
                                        transferSessionContext,
                                        null,
                                        null,
                                        null,
                                        true,
                                        null);
                                transferSessionContext.SetStatus(TransferSessionStatus.End);
                            }
                            DoScript(restoreSession.GetEndScript(), coreAccount.AccountName, null, CoreEvent9.TransferAssessmentEndRestoreFailureScriptEnd, transferSessionContext);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception thrown in the try, such as from opening storage or from
                        // the transfer, is kept so LogSessionEnd attaches it at Critical instead
                        // of letting it escape.
                        exception = e;
                    }

                    // The restore session acts as the controller, so an interrupted or timed-out
                    // restore gets the matching end event.
                    return LogSessionEnd((IBackupController)restoreSession, transferSessionContext, exception, null);
                }
            }
        }

        /// <summary>
        /// Gets the restore entry task provider.
        /// </summary>
        /// <param name="entryTaskProvider">The entry task provider.</param>
        /// <param name="sessionStart">The session start.</param>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <param name="now">The now.</param>
        /// <param name="restoreDeleted">if set to <c>true</c> [restore deleted].</param>
        /// <returns></returns>
        private static IDisposable GetRestoreEntryTaskProvider(out IEntryTaskProvider entryTaskProvider, DateTime? sessionStart, StorageDescriptor9 storageDescriptor9, DateTime? now, bool restoreDeleted)
        {
            // The provider is returned both through the out parameter and as the disposable, so
            // the using statement in Restore disposes the same object it transfers with.
            entryTaskProvider = GetRestoreEntryTaskProvider(sessionStart, storageDescriptor9, now, restoreDeleted);
            return entryTaskProvider;
        }

        /// <summary>
        /// Gets the restore entry task provider.
        /// </summary>
        /// <param name="sessionStart">The session start.</param>
        /// <param name="storageDescriptor9">The storage descriptor9.</param>
        /// <param name="now">The now.</param>
        /// <param name="restoreDeleted">if set to <c>true</c> [restore deleted].</param>
        /// <returns></returns>
        private static IEntryTaskProvider GetRestoreEntryTaskProvider(DateTime? sessionStart, StorageDescriptor9 storageDescriptor9, DateTime? now, bool restoreDeleted)
        {
            // ForecastTaskProvider receives the requested version as sessionStart and the minimum
            // version as now. Online storage wraps it in a queue provider of size 1000; other
            // storage uses it directly.
            var entryTaskProvider = new ForecastTaskProvider(restoreDeleted, true, false, sessionStart, now);
            if (storageDescriptor9.Type == StorageType.Online)
                return new QueueEntryTaskProvider(entryTaskProvider, 1000);
            return entryTaskProvider;
        }

        /// <summary>
        /// Gets the restore entry task processor.
        /// </summary>
        /// <param name="entryTaskProcessor">The entry task processor.</param>
        /// <param name="ignoreSecurity">if set to <c>true</c> [ignore security].</param>
        /// <returns></returns>
        private static IDisposable GetRestoreEntryTaskProcessor(out IEntryTaskProcessor entryTaskProcessor, bool ignoreSecurity)
        {
            // Restores always create missing directories and never add CreateVersions, unlike
            // backups. IgnoreSecurity follows the session.
            var processor = new NotProcessedNoVersionWriter();
            if (ignoreSecurity)
                processor.SetCopyOptions(processor.GetCopyOptions() | EntryCopyOptions.IgnoreSecurity);
            processor.SetCopyOptions(processor.GetCopyOptions() | EntryCopyOptions.CreateMissingDirectories);
            entryTaskProcessor = processor;
            return entryTaskProcessor;
        }
    }
}
