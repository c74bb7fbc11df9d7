using System;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Backup.Core;
using GalrozaOne.Reflection;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Backup9
{
    public partial class BackupEngine9
    {
        /// <summary>
        /// Takes the lock of the origin on the account of a session that runs outside the sessions queue (continuous
        /// protection); disposing the result removes it.
        /// </summary>
        /// <param name="client">The client of the account's server.</param>
        /// <param name="origin">The lock origin.</param>
        /// <param name="session">The session context, waiting for the lock meanwhile.</param>
        /// <param name="job">The session, whose account is locked.</param>
        /// <param name="local">Whether the lock is local to this client.</param>
        internal static IDisposable LockSession(PrilanixApi9Client client, LockOrigin origin, TransferSessionContext session, TransferSession job, bool local)
        {
            var lockApi = client.GetService<ILockPrilanixApi9>();
            var accountName = job.GetCoreAccount().AccountName;
            session.SetStatus(TransferSessionStatus.WaitLock);
            lockApi.SetLock(origin, accountName, null, local);
            return Disposable.Create(() => lockApi.RemoveLock(origin, accountName));
        }
    }
}
