/*
 * Holds the state of one transfer session: account, server nodes, controller state, context,
 * storage, client parameters and optional credentials, end email and caller process. The
 * constructor builds the context from the session type and storage descriptor.
 * CreatePrilanixClient picks servers from that context's storage, and the lock helpers use such
 * clients to write a lock for the account and wait on the locks of other origins. Equality,
 * hashing and ToString cover every field plus SharedLogKeyAccountNames and the runtime kind given
 * by ActualType. RegisterStateTrigger, AcquireDefaultLock and ConfigurePrilanixApi are virtual and
 * do nothing here.
 */
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Threading;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Diagnostic;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Time;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core;

internal class TransferSession : IBackupController, IEquatable<TransferSession>
{
    private CoreAccount coreAccount;
    private ServerNodes serverNodes;
    private BackupControllerState controllerState;
    private TransferSessionContext transferContext;
    /// <summary>
    /// Starts true; neither main constructor parameter sets it, so only SetUseSnapshot or copying
    /// from another session changes it.
    /// </summary>
    private bool useSnapshot = true;
    private IEntryConfiguration entryConfiguration;
    private StorageDescriptor9 storageDescriptor;
    private PrilanixClientParameters prilanixClientParameters;
    private ICredentialsSet? credentialsSet;
    private TransferSessionEndEmail? endEmail;
    private SystemProcess? callerProcess;

    protected TransferSession(CoreAccount coreAccount, ServerNodes serverNodes, TransferSessionType type, DateTimeOffset? date,
        IEntryConfiguration entryConfiguration, StorageDescriptor9 storageDescriptor, PrilanixClientParameters prilanixClientParameters)
    {
        SetCoreAccount(coreAccount);
        SetServerNodes(serverNodes);
        // The prefix depends on the type: Backup, ScheduledBackup and ManualBackup all give "b",
        // Restore gives "r", and a type outside the switch gives "".
        var groupId = Log9Group.GroupID(GetTypePrefix(type));
        // The context is built from the constructor's storage descriptor; CreatePrilanixClient reads
        // the storage from this context, not from the field set below.
        SetTransferContext(new TransferSessionContext(groupId, type, storageDescriptor, PlatformProvider.Kernel, date));
        SetStorageDescriptor(storageDescriptor);
        SetPrilanixClientParameters(prilanixClientParameters);
        SetEntryConfiguration(entryConfiguration);
    }

    /// <summary>
    /// Copies every field of another session; derived sessions copy theirs in their own copy constructor.
    /// </summary>
    protected TransferSession(TransferSession model)
    {
        // Plain field assignment, so reference-typed values such as the context end up shared
        // between the model and the copy rather than duplicated.
        coreAccount = model.coreAccount;
        serverNodes = model.serverNodes;
        controllerState = model.controllerState;
        transferContext = model.transferContext;
        useSnapshot = model.useSnapshot;
        entryConfiguration = model.entryConfiguration;
        storageDescriptor = model.storageDescriptor;
        prilanixClientParameters = model.prilanixClientParameters;
        credentialsSet = model.credentialsSet;
        endEmail = model.endEmail;
        callerProcess = model.callerProcess;
        SharedLogKeyAccountNames = model.SharedLogKeyAccountNames;
    }

    /// <summary>
    /// The runtime type that equality compares, so sessions of different kinds are never equal.
    /// </summary>
    protected virtual Type ActualType => typeof(TransferSession);

    /// <summary>
    /// Creates a copy of this session.
    /// </summary>
    public virtual TransferSession Clone() => new TransferSession(this);

    /// <summary>
    /// Any object that is not a TransferSession becomes null here and compares unequal.
    /// </summary>
    public override bool Equals(object? obj) => Equals(obj as TransferSession);

    public virtual bool Equals(TransferSession? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        // ActualType is compared first so sessions of different kinds never match even with equal
        // fields. All fields take part, and all have public setters, so changing one after the
        // session is used as a dictionary key or set member changes its equality and hash.
        return other is not null && ActualType == other.ActualType
            && EqualityComparer<CoreAccount>.Default.Equals(coreAccount, other.coreAccount)
            && EqualityComparer<ServerNodes>.Default.Equals(serverNodes, other.serverNodes)
            && controllerState == other.controllerState
            && EqualityComparer<TransferSessionContext>.Default.Equals(transferContext, other.transferContext)
            && useSnapshot == other.useSnapshot
            && EqualityComparer<IEntryConfiguration>.Default.Equals(entryConfiguration, other.entryConfiguration)
            && EqualityComparer<StorageDescriptor9>.Default.Equals(storageDescriptor, other.storageDescriptor)
            && EqualityComparer<PrilanixClientParameters>.Default.Equals(prilanixClientParameters, other.prilanixClientParameters)
            && EqualityComparer<ICredentialsSet?>.Default.Equals(credentialsSet, other.credentialsSet)
            && EqualityComparer<TransferSessionEndEmail?>.Default.Equals(endEmail, other.endEmail)
            && EqualityComparer<SystemProcess?>.Default.Equals(callerProcess, other.callerProcess)
            && EqualityComparer<IReadOnlyCollection<AccountName>?>.Default.Equals(SharedLogKeyAccountNames, other.SharedLogKeyAccountNames);
    }

    /// <summary>
    /// Adds the same values that Equals compares, in the same set; a field added to one must be
    /// added to the other or equal sessions could hash differently.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = new HashCode();
        hashCode.Add(ActualType);
        hashCode.Add(coreAccount);
        hashCode.Add(serverNodes);
        hashCode.Add(controllerState);
        hashCode.Add(transferContext);
        hashCode.Add(useSnapshot);
        hashCode.Add(entryConfiguration);
        hashCode.Add(storageDescriptor);
        hashCode.Add(prilanixClientParameters);
        hashCode.Add(credentialsSet);
        hashCode.Add(endEmail);
        hashCode.Add(callerProcess);
        hashCode.Add(SharedLogKeyAccountNames);
        return hashCode.ToHashCode();
    }

    public override string ToString()
    {
        var builder = new StringBuilder(nameof(TransferSession));
        builder.Append(" { ");
        // PrintMembers here always returns true, so output takes the form "TransferSession {
        // CoreAccount = ..., SharedLogEncryptionKeyAccountNames = ... }" with a space before the
        // closing brace.
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    public CoreAccount GetCoreAccount() => coreAccount;

    public void SetCoreAccount(CoreAccount value) => coreAccount = value;

    public ServerNodes GetServerNodes() => serverNodes;

    public void SetServerNodes(ServerNodes value) => serverNodes = value;

    /// <summary>
    /// The ID comes from the context viewed as TransferSessionInformation, so it depends on
    /// SetTransferContext having run.
    /// </summary>
    public string GetSessionId() => ((TransferSessionInformation)GetTransferContext()).ID;

    /// <summary>
    /// Pairs the account name with a log group named by the session ID.
    /// </summary>
    public ReportReference GetReportReference() => new ReportReference(GetCoreAccount().AccountName, new Log9Group(GetSessionId()));

    public virtual BackupControllerState ControllerState => controllerState;

    public virtual void SetControllerState(BackupControllerState value) => controllerState = value;

    public TransferSessionContext GetTransferContext() => transferContext;

    public void SetTransferContext(TransferSessionContext value) => transferContext = value;

    public bool GetUseSnapshot() => useSnapshot;

    public void SetUseSnapshot(bool value) => useSnapshot = value;

    public IEntryConfiguration GetEntryConfiguration() => entryConfiguration;

    public void SetEntryConfiguration(IEntryConfiguration value) => entryConfiguration = value;

    public StorageDescriptor9 GetStorageDescriptor() => storageDescriptor;

    public void SetStorageDescriptor(StorageDescriptor9 value) => storageDescriptor = value;

    public PrilanixClientParameters GetPrilanixClientParameters() => prilanixClientParameters;

    public void SetPrilanixClientParameters(PrilanixClientParameters value) => prilanixClientParameters = value;

    public ICredentialsSet? GetCredentialsSet() => credentialsSet;

    public void SetCredentialsSet(ICredentialsSet? value) => credentialsSet = value;

    public TransferSessionEndEmail? GetEndEmail() => endEmail;

    public void SetEndEmail(TransferSessionEndEmail? value) => endEmail = value;

    public SystemProcess? GetCallerProcess() => callerProcess;

    public void SetCallerProcess(SystemProcess? value) => callerProcess = value;

    [CanBeNull]
    public IReadOnlyCollection<AccountName>? SharedLogKeyAccountNames { get; set; }

    /// <summary>
    /// Only the four prefixes below are produced; the three backup kinds share one so their log
    /// groups carry the same letter.
    /// </summary>
    private static string GetTypePrefix(TransferSessionType type)
    {
        switch (type)
        {
            case TransferSessionType.Backup:
            case TransferSessionType.ScheduledBackup:
            case TransferSessionType.ManualBackup:
                return "b";
            case TransferSessionType.Maintenance:
                return "m";
            case TransferSessionType.Restore:
                return "r";
            case TransferSessionType.Other:
                return "o";
            default:
                return "";
        }
    }

    public virtual void RegisterStateTrigger(Action<BackupControllerState> trigger)
    {
    }

    /// <summary>
    /// The default takes no lock: it reports no locks and returns a disposable whose disposal does
    /// nothing.
    /// </summary>
    public virtual IDisposable AcquireDefaultLock(out ImmutableArray<Lock> locks)
    {
        locks = ImmutableArray<Lock>.Empty;
        return Disposable.Create(() => { });
    }

    public virtual void ConfigurePrilanixApi(IDataPrilanixApi9 dataApi)
    {
    }

    /// <summary>
    /// Rewrites this account's lock for the given origin with a fresh creation date and an expiry
    /// of now plus UnitsUtility.h(2); the client is disposed when the method returns.
    /// </summary>
    protected void RefreshLock(LockOrigin origin)
    {
        using var client = CreatePrilanixClient();
        client.GetService<ILockPrilanixApi9>().UpdateLock(new Lock { AccountName = GetCoreAccount().AccountName, Origin = origin, CreationDate = Now.DateTimeOffset, ExpiryDate = Now.DateTimeOffset + UnitsUtility.h(2) }, null, null);
    }

    protected static void WriteLogEntry(IDataPrilanixApi9 dataApi, Log9Entry entry)
    {
        // Wraps the single entry in a one-item list because WriteData takes a list.
        dataApi.WriteData(new SingleItemReadOnlyList<Log9Entry>(entry), null);
    }

    /// <summary>
    /// Sets the status to WaitLock, writes its own lock, then polls until every lock outside
    /// compatibleOrigins has this same origin. Example: origin A with compatible origins {B};
    /// existing locks {A, B} leave otherLocks {A}, all with origin A, so the loop ends and locks
    /// holds [B]. There is no timeout, so a lingering lock of another origin keeps the caller
    /// waiting.
    /// </summary>
    protected IDisposable AcquireLock(LockOrigin origin, out ImmutableArray<Lock> locks, TransferSessionContext context, params LockOrigin[] compatibleOrigins)
    {
        using var client = CreatePrilanixClient();
        var lockApi = client.GetService<ILockPrilanixApi9>();
        context.SetStatus(TransferSessionStatus.WaitLock);
        try
        {
            lockApi.UpdateLock(new Lock { AccountName = GetCoreAccount().AccountName, Origin = origin, CreationDate = Now.DateTimeOffset, ExpiryDate = Now.DateTimeOffset + UnitsUtility.h(2) }, null, null);
        }
        catch (InvalidOperationException e)
        {
            Log9.WriteError($"Invalid operation while trying to get lock: {e}");
        }
        catch (FileSystem9EntryAlreadyExistsException e)
        {
            Log9.WriteWarning($"Lock already exists: {e}");
        }

        // A hash set turns the Contains checks on each poll into lookups instead of scans of the
        // array.
        var lockOrigins = compatibleOrigins.ToImmutableHashSet();
        IReadOnlyCollection<Lock> existingLocks;
        while (true)
        {
            existingLocks = lockApi.GetLocks(false, null);
            // A null answer counts as not ready: the loop sleeps and asks again.
            if (existingLocks != null)
            {
                var otherLocks = existingLocks.Where(l => !lockOrigins.Contains(l.Origin)).Read();
                if (otherLocks.Count == 0)
                    break;
                if (otherLocks.All(l => l.Origin == origin))
                    break;
            }
            // Waits UnitsUtility.s(10) between polls.
            FiberUtility.Sleep(UnitsUtility.s(10));
        }

        // existingLocks is not null here, since the loop breaks only inside the null check. The
        // returned locks hold only compatible origins, so this session's own lock appears only if
        // its origin is also listed as compatible.
        locks = [.. existingLocks.Where(l => lockOrigins.Contains(l.Origin))];
        // Disposing the result removes the lock by origin through a fresh client's lock service, so it
        // must be disposed once the session no longer needs the lock.
        return Disposable.Create(o =>
        {
            using var removeClient = CreatePrilanixClient();
            removeClient.GetService<ILockPrilanixApi9>().RemoveLock(o, null);
        }, origin);
    }

    /// <summary>
    /// The caller owns the returned client and must dispose it, as the lock helpers do with using.
    /// </summary>
    public PrilanixApi9Client CreatePrilanixClient()
    {
        // Reads the storage from the context, not from the storageDescriptor field, so
        // SetStorageDescriptor alone does not change which servers are used.
        var sessionStorageDescriptor = ((TransferSessionInformation)GetTransferContext()).StorageDescriptor;
        // For server storage the client talks only to the single server named in the descriptor
        // and ignores the session's server nodes; any other storage type uses the session's nodes.
        if (sessionStorageDescriptor.Type == StorageType.Server)
            return PrilanixApi9Client.Create(GetCoreAccount(), ServerNodes.FromServers(new SingleItemReadOnlyList<Uri>(sessionStorageDescriptor.Server)), GetPrilanixClientParameters(), null, false);
        return PrilanixApi9Client.Create(GetCoreAccount(), GetServerNodes(), GetPrilanixClientParameters(), null, false);
    }

    /// <summary>
    /// Prints the members for ToString, through the getter methods.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        builder.Append("CoreAccount = ");
        builder.Append((object)GetCoreAccount());
        builder.Append(", ServerNodes = ");
        builder.Append((object)GetServerNodes());
        builder.Append(", ID = ");
        // Calls GetSessionId and GetReportReference, so ToString relies on the context being set,
        // as in the constructor.
        builder.Append(GetSessionId());
        builder.Append(", ReportReference = ");
        builder.Append((object)GetReportReference());
        builder.Append(", ControllerState = ");
        builder.Append(ControllerState.ToString());
        builder.Append(", Context = ");
        builder.Append((object)GetTransferContext());
        builder.Append(", UseSnapshot = ");
        builder.Append(GetUseSnapshot().ToString());
        builder.Append(", EntryConfiguration = ");
        builder.Append((object)GetEntryConfiguration());
        builder.Append(", StorageDescriptor = ");
        builder.Append((object)GetStorageDescriptor());
        builder.Append(", PrilanixClientParameters = ");
        builder.Append((object)GetPrilanixClientParameters());
        builder.Append(", CredentialsSet = ");
        builder.Append((object?)GetCredentialsSet());
        builder.Append(", TransferSessionEndEmail = ");
        builder.Append((object?)GetEndEmail());
        builder.Append(", CallerProcess = ");
        builder.Append((object?)GetCallerProcess());
        // The label differs from the property name SharedLogKeyAccountNames; anything searching
        // the text output must use this label.
        builder.Append(", SharedLogEncryptionKeyAccountNames = ");
        builder.Append((object?)SharedLogKeyAccountNames);
        // Returning true tells ToString that members were written so it adds the separating space.
        return true;
    }
}
