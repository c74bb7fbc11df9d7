using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Events;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Http;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using System.Collections.Immutable;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.IO.FS9;

/// <summary>
/// Prilanix file system
/// </summary>
public partial class PrilanixFileSystem9 : FileSystem9<PrilanixEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IAuditFileSystem9, ITransactionFileSystem9, ICopyFileSystem9, IBatchFileSystem9
{
    [ExecutionPoint]
    private void DeleteCore(AnyPath e, DateTime? h, EntryAccess s, bool @as, TransactionSource by, IdentitySource @do)
    {
        // Children are deleted one by one, each as a directory delete only when it is a directory,
        // before the entry itself is sent as a single DELETE.
        EntryPath id = base.GetEntryPath(e);
        ClientRequest @if;
        // not recursive in Prilanix... too dangerous
        if (@as)
            foreach (PrilanixEntry ns in EnumerateEntries(id, by, @do))
                Delete(ns, null, EntryAccess.Metadata, ns.IsDirectory, by, @do);
        @if = new ClientRequest(id, null, @do, "DELETE");
        if (s.HasAny(EntryAccess.DoNotTrack))
            @if.AddHeader("X-GalrozaOne-Do-Not-Track", bool.TrueString);
        by = by.NonNull();
        // The transaction is made non-null first, so a missing one still reaches
        // ExecuteTransaction as a value.
        ExecuteTransaction(@if, by);
    }

    [ExecutionPoint]
    private bool IsVersionedCore(AnyPath e)
    {
        return false;
    }

    [ExecutionPoint]
    private IEnumerable<EntryPath> EnumerateCore(AnyPath e, EntryAccess h, TransactionSource s, IdentitySource @as)
    {
        EntryPath by = base.GetEntryPath(e);
        return EnumerateEntries(by, s, @as);
    }

    [ExecutionPoint]
    private ImmutableArray<ValueTuple<TransactionSource, IdentitySource>> GetTransactionsCore()
    {
        return ImmutableArray<ValueTuple<TransactionSource, IdentitySource>>.Empty;
    }

    [ExecutionPoint]
    private IEnumerable<EntryForkInformation> EnumerateForksCore(AnyPath e, DateTime? h, EntryAccess s, TransactionSource @as, IdentitySource by)
    {
        return EnumerateDataForkInformation(e, @as, by);
    }

    [ExecutionPoint]
    private ICredential? GetCredentialCore(AnyPath e)
    {
        return null;
    }

    [ExecutionPoint]
    private ImmutableArray<EntryVersionInformation>? GetVersionsCore(AnyPath e, EntryAccess h, TransactionSource s, IdentitySource @as)
    {
        try
        {
            s = s.NonNull();

            EntryPath by = GetEntryPath(e);
            PrilanixEntry? @do = by as PrilanixEntry;
            if (@do == null)
                @do = TryLoadEntry(by, s, @as, new[] { HttpStatusCode.NotFound });
            if (@do == null)
                return null;
            // Only one version is ever reported: the current entry's information.
            return ImmutableArray.Create(@do.Information);
        }
        catch (FileSystem9EntryNotFoundException)
        {
            return null;
        }
    }

    /// <summary>
    /// Fake notification call
    /// </summary>
    [ExecutionPoint]
    private void NotifyCore(bool e)
    {
        // A notification only drops the cached clients so the next request builds new ones.
        DisposeClients();
    }

    [ExecutionPoint]
    private void OnDataWrittenCore(IOEventArgs e)
    {
        dataWritten.Raise(this, e);
    }

    [ExecutionPoint]
    private EntryStream? OpenReadCore(AnyPath e, DateTime? h, EntryAccess s, TransactionSource @as, IdentitySource by)
    {
        @as = @as.NonNull();
        EntryPath @do = base.GetEntryPath(e);
        // Entries that already carry data are served from memory with no HTTP request.
        if (@do is PrilanixEntry id && id.PreloadedData != null)
            return new EntryStream(new MemoryStream(id.PreloadedData), id, id.Version, EntryForkID.MainData, null, null);
        using HttpResponse of = SendTransaction(new ClientRequest(@do, null, by, "GET"), @as);
        string? iterator = of["Content-Type"];
        // Without a Content-Type header, the type is guessed from the entry name.
        if (iterator.IsNullOrEmpty())
            iterator = MimeType.FromFileName(@do.Name);
        Type? dk = TypeUtility.FromLiteral(of["X-GalrozaOne-Content-Type"]);
        if (s.HasAny(EntryAccess.Preload))
            of.ContentStream.Buffer();
        // The stream takes ownership of the response content, so the body outlives the using
        // scope.
        return new HttpEntryStream(of.OwnContentStream(), @do, GetResponseDate(of), of, iterator, dk);
    }

    [ExecutionPoint]
    private bool HasTransactionCore(TransactionSource e, IdentitySource h)
    {
        return EnumerateTransactions(e.NonNull(), false).FirstOrDefault() != null;
    }

    [ExecutionPoint]
    private void RollbackCore(TransactionSource e, IdentitySource h)
    {
        RollbackTransaction(e);
    }

    [ExecutionPoint]
    private void SetCredentialsCore(ICredentialsSet e)
    {
        // Each setting change drops cached clients so new ones pick up the value.
        DisposeClients();
        credentials = e;
    }

    [ExecutionPoint]
    private void SetMtuCore(int e)
    {
        mtu = e;
        DisposeClients();
    }

    [ExecutionPoint]
    private void SetProxyConfigurationCore(Net.Proxy.ProxyConfiguration? e)
    {
        proxyConfiguration = e;
        DisposeClients();
    }

    [ExecutionPoint]
    private void SetTimeoutsCore(TimeSpan? e, TimeSpan? h, TimeSpan? s, TimeSpan? @as)
    {
        // Only the connect and response timeouts are stored; the other two arguments are ignored.
        if (h != null)
            connectTimeout = h.Value;
        if (e != null)
            responseTimeout = e.Value;
        DisposeClients();
    }

    [ExecutionPoint]
    private bool DeleteBatchCore(IEnumerable<AnyPath> e, EntryAccess h, TransactionSource s, IdentitySource @as)
    {
        bool by = true;
        // Paths are grouped by their identity parts so each group needs one operations client and
        // one batch call.
        foreach (IGrouping<ValueTuple<string, string, string>, PrilanixEntryPath> @do in e.Select(WrapEntry).GroupBy(e => e.GetIdentityParts()))
        {
            PrilanixEntryPath id = @do.First();
            OperationsPrilanixApi? @if = CreateOperations(id.FullHost, id.GetDomainPart());
            // A group with no operations client is skipped and makes the whole batch report false,
            // while later groups are still tried.
            if (@if == null)
                by = false;
            else
                try
                {
                    @if.DeleteFiles(@do.Select(e => e.GetSubPath()).ToArray(), h.HasAny(EntryAccess.DoNotTrack), id.GetAccountName());
                }
                catch (NotSupportedException)
                {
                    by = false;
                }
                catch (FileNotFoundException)
                {
                    by = false;
                }
                catch (FileSystem9Exception)
                {
                    by = false;
                }
        }
        // True only when every group was deleted without a handled failure.
        return by;
    }

    [ExecutionPoint]
    private IEnumerable<IGrouping<EntryPath, EntryPath>> GroupEntriesCore(IEnumerable<EntryPath> e, int h, TransactionSource s, IdentitySource @as)
    {
        return new ChildGroupIterator(-2)
        {
            FileSystem = this,
            Paths = e,
            Limit = h
        };
    }

    [ExecutionPoint]
    private PrilanixEntry? TryLoadEntryCore(EntryPath? e, TransactionSource h, IdentitySource s, HttpStatusCode[] @as)
    {
        if (e == null)
            return null;
        using HttpResponse by = SendTransaction(new ClientRequest(e, null, s, "HEAD"), h, @as);
        // Any error status gives null rather than an entry.
        if (by.StatusCode.IsError())
            return null;
        return CreateEntryFromResponse(e, by);
    }

    [ExecutionPoint]
    private bool MoveCore(AnyPath e, AnyPath h, EntryMoveOptions s, TransactionSource @as, IdentitySource by)
    {
        // Moves are only attempted outside a transaction; with a transaction set, false is
        // returned.
        if (!@as.IsNone())
            return false;

        EntryPath by2 = GetEntryPath(e);
        EntryPath destination = GetEntryPath(h);
        // A destination needs at least six parts, since the move below strips the first five and
        // passes the rest as the storage-relative path.
        if (destination.Length < 6)
            return false;
        // Source and destination must share their first five parts, so a move never crosses host,
        // domain, account or storage area.
        if (!destination.Parts.Take(5).SequenceEqual(by2.Parts.Take(5)))
            return false;
        // Only paths whose fifth part is "storage" are moved here; any other area returns false.
        if (by2.Parts.Skip(4).FirstOrDefault() != "storage")
            return false;

        if (CreateClientForServer(by2.FullHost).AsService<IStorageOperationsPrilanixApi9>() is not { } @operator)
            return false;
        // The account comes from the destination's fourth part, which the check above ties to the
        // source's.
        @operator.Move(by2[5..], destination[5..], false, AccountName.FromLocalFullName(destination[3]));
        return true;
    }
}
