/*
 * Runs one backup session for BackupEngine9 and turns its outcome into a log level. The session's
 * context supplies the log group, encryption key and storage descriptor. The method moves the
 * context's status through Initialize, GetTopology, WriteStart and Backup as it connects, logs the
 * start, opens the storage read-write and hands everything to Transfer. Any exception raised
 * inside the try block is caught and passed to LogSessionEnd, whose level is returned, while a
 * failure before that block, such as in writing the key, still throws.
 */
using System;
using System.Collections.Immutable;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Quota;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Reflection;
using GalrozaOne.SystemService;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Backup9
{
    public partial class BackupEngine9
    {
        /// <summary>
        /// Cluster size the quota of the written data is counted in.
        /// </summary>
        private const int QuotaClusterSize = 4096;

        /// <summary>
        /// Runs a backup session: its log group and encryption key, the connection to the backup server, the target
        /// storage opened for writing, then the transfer of each selection set from the local sources, and the
        /// session end. Like a restore, a failure ends the session with its level instead of throwing.
        /// </summary>
        internal Log9Level Backup(BackupSession backupSession, IEntryTaskCriteria criteria, BrandingConfiguration brandingConfiguration,
            PresentationConfiguration presentationConfiguration)
        {
            var coreAccount = backupSession.GetCoreAccount();
            var parameters = backupSession.GetPrilanixClientParameters();
            var transferSessionContext = backupSession.GetTransferContext();

            // Hibernation stays prevented until the session end has been logged, since the return
            // sits inside this block.
            using (PlatformProvider.GetImplementation<ISystemProvider>().PreventHibernation())
            {
                // Written before the session's log group scope opens, and with its group
                // explicitly set to null.
                CoreEvent9.ServiceKeepaliveBackup.GetLog9Entry().WithGroup(null).Write();
                transferSessionContext.SetStatus(TransferSessionStatus.Initialize);
                using (Log9Group.Scope(transferSessionContext.ID))
                {
                    // A key already on the context is kept; a new one is made only when it is
                    // missing.
                    if (transferSessionContext.EncryptionKey == null)
                        transferSessionContext.EncryptionKey = new LogEncryptionKey(null, "AES", "CBC", "PKCS7");
                    // This call sits outside the try, so a failure here leaves Backup by exception
                    // instead of going through LogSessionEnd.
                    WriteEncryptionKey(transferSessionContext.EncryptionKey, coreAccount, backupSession.GetServerNodes(), parameters, backupSession.SharedLogKeyAccountNames);
                    Exception exception = null;
                    try
                    {
                        transferSessionContext.SetStatus(TransferSessionStatus.GetTopology);
                        using var prilanixApi9Client = PrilanixApi9Client.Create(coreAccount, backupSession.GetServerNodes(), parameters, null, false);
                        var clientIPAddress = prilanixApi9Client.AsService<ISecurityPrilanixApi9>().GetClientIPAddress();
                        transferSessionContext.SetStatus(TransferSessionStatus.WriteStart);
                        LogSessionStart(transferSessionContext.StorageDescriptor, backupSession.GetSelectionSetsSequence(), transferSessionContext,
                            false, clientIPAddress, backupSession.GetTarget());
                        // The factory reports the storage's server nodes through serverNodes, and
                        // those nodes, not the session's own, are the ones handed to Transfer.
                        using var targetFileSystem = PrilanixFileSystem9Factory.OpenStorage(coreAccount, backupSession.GetServerNodes(),
                            transferSessionContext.StorageDescriptor, parameters, out var serverNodes,
                            brandingConfiguration, presentationConfiguration, out var storageRootPath,
                            PrilanixFileSystem9FactoryAccess.ReadWrite, null, backupSession.GetCredentialsSet());
                        using var unifiedFileSystem9 = GetUnifiedFileSystem9(null);
                        // Each measured quota is written as a QuotaMeasured event carrying the
                        // size.
                        using var quotaLogger = new QuotaLogger(_ => null,
                            (_, quota) => CoreEvent9.QuotaMeasured.GetLog9Entry((SizeValue)quota).Write(),
                            coreAccount.AccountName, QuotaClusterSize);
                        transferSessionContext.SetStatus(TransferSessionStatus.Backup);
                        // Sources and storage mirror each other from the root: an entry is stored at its own path.
                        Transfer(backupSession, criteria, targetFileSystem, quotaLogger, serverNodes, GetClientApi9(prilanixApi9Client),
                            unifiedFileSystem9, EntryPath.Absolute(), EntryPath.Absolute(), new RetentionPlan());
                    }
                    catch (Exception e)
                    {
                        // The using declarations in the try are disposed on leaving it, so the
                        // client, storage, unified file system and quota logger are closed before
                        // the end is logged.
                        exception = e;
                    }

                    // The caught exception, or null if there was none, is passed on, and the level
                    // LogSessionEnd gives is what Backup returns.
                    return LogSessionEnd(backupSession, transferSessionContext, exception, null);
                }
            }
        }
    }
}
