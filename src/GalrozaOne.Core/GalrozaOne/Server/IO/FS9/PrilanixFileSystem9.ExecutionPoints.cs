/*
 * Carries out the core operations of an HTTP-backed file system. Deletes, reads and entry loads
 * each build a ClientRequest with the DELETE, GET or HEAD verb and send it through the transaction
 * helpers. Batch deletes and moves instead call service APIs created for the entry's host. The
 * configuration setters store their value and call DisposeClients. Versioning, stored transactions
 * and credentials get fixed answers here: false, an empty array and null.
 */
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
    private void DeleteCore(AnyPath path, DateTime? version, EntryAccess access, bool recurse, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // When recurse is set, each child is deleted first, with metadata access and no version,
        // and child directories recurse in turn. The DELETE for this path is sent only after its
        // whole subtree has been handled.
        EntryPath entryPath = base.GetEntryPath(path);
        ClientRequest request;
        // not recursive in Prilanix... too dangerous
        if (recurse)
            foreach (PrilanixEntry child in EnumerateEntries(entryPath, transactionSource, identitySource))
                Delete(child, null, EntryAccess.Metadata, child.IsDirectory, transactionSource, identitySource);
        request = new ClientRequest(entryPath, null, identitySource, "DELETE");
        // The DoNotTrack flag travels as a header whose value is bool.TrueString, that is "True".
        if (access.HasAny(EntryAccess.DoNotTrack))
            request.AddHeader("X-GalrozaOne-Do-Not-Track", bool.TrueString);
        transactionSource = transactionSource.NonNull();
        ExecuteTransaction(request, transactionSource);
    }

    [ExecutionPoint]
    private bool IsVersionedCore(AnyPath path)
    {
        // Versioning is always reported as unsupported, whatever the path.
        return false;
    }

    [ExecutionPoint]
    private IEnumerable<EntryPath> EnumerateCore(AnyPath path, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
    {
        EntryPath entryPath = base.GetEntryPath(path);
        return EnumerateEntries(entryPath, transactionSource, identitySource);
    }

    [ExecutionPoint]
    private ImmutableArray<ValueTuple<TransactionSource, IdentitySource>> GetTransactionsCore()
    {
        // No transactions are listed from here, so the result is empty for every caller.
        return ImmutableArray<ValueTuple<TransactionSource, IdentitySource>>.Empty;
    }

    [ExecutionPoint]
    private IEnumerable<EntryForkInformation> EnumerateForksCore(AnyPath path, DateTime? version, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Only data fork information is returned. The version and access arguments are not passed
        // on.
        return EnumerateDataForkInformation(path, transactionSource, identitySource);
    }

    [ExecutionPoint]
    private ICredential? GetCredentialCore(AnyPath path)
    {
        return null;
    }

    [ExecutionPoint]
    private ImmutableArray<EntryVersionInformation>? GetVersionsCore(AnyPath path, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
    {
        try
        {
            transactionSource = transactionSource.NonNull();

            EntryPath entryPath = GetEntryPath(path);
            // An entry that is already a loaded PrilanixEntry is reused as it is. Any other path
            // is loaded with a HEAD request, and a 404 is listed as an error to ignore.
            PrilanixEntry? entry = entryPath as PrilanixEntry;
            if (entry == null)
                entry = TryLoadEntry(entryPath, transactionSource, identitySource, new[] { HttpStatusCode.NotFound });
            // A missing entry gives null, whether TryLoadEntry returns null or a not-found
            // exception is thrown. An entry that exists yields a one-element array holding its
            // Information.
            if (entry == null)
                return null;
            return ImmutableArray.Create(entry.Information);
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
        // The argument is ignored, and the only effect is disposing the clients.
        DisposeClients();
    }

    [ExecutionPoint]
    private void OnDataWrittenCore(IOEventArgs e)
    {
        dataWritten.Raise(this, e);
    }

    [ExecutionPoint]
    private EntryStream? OpenReadCore(AnyPath path, DateTime? version, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
    {
        transactionSource = transactionSource.NonNull();
        EntryPath entryPath = base.GetEntryPath(path);
        // An entry with preloaded bytes is served from memory as its main data fork, and no HTTP
        // request is made.
        if (entryPath is PrilanixEntry entry && entry.PreloadedData != null)
            return new EntryStream(new MemoryStream(entry.PreloadedData), entry, entry.Version, EntryForkID.MainData, null, null);
        using HttpResponse response = SendTransaction(new ClientRequest(entryPath, null, identitySource, "GET"), transactionSource);
        string? contentType = response["Content-Type"];
        // The MIME type is derived from the entry name only when the response has no Content-Type
        // or an empty one.
        if (contentType.IsNullOrEmpty())
            contentType = MimeType.FromFileName(entryPath.Name);
        Type? streamType = TypeUtility.FromLiteral(response["X-GalrozaOne-Content-Type"]);
        // With Preload access, the content is buffered before the stream is handed out.
        if (access.HasAny(EntryAccess.Preload))
            response.ContentStream.Buffer();
        // OwnContentStream is called before the using declaration disposes the response at method
        // exit. The returned stream's date comes from GetResponseDate.
        return new HttpEntryStream(response.OwnContentStream(), entryPath, GetResponseDate(response), response, contentType, streamType);
    }

    [ExecutionPoint]
    private bool HasTransactionCore(TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Returns true as soon as one transaction is enumerated for the non-null source.
        return EnumerateTransactions(transactionSource.NonNull(), false).FirstOrDefault() != null;
    }

    [ExecutionPoint]
    private void RollbackCore(TransactionSource transactionSource, IdentitySource identitySource)
    {
        RollbackTransaction(transactionSource);
    }

    [ExecutionPoint]
    private void SetCredentialsCore(ICredentialsSet credentialsSet)
    {
        DisposeClients();
        credentials = credentialsSet;
    }

    [ExecutionPoint]
    private void SetMtuCore(int mtu)
    {
        this.mtu = mtu;
        DisposeClients();
    }

    [ExecutionPoint]
    private void SetProxyConfigurationCore(Net.Proxy.ProxyConfiguration? proxyConfiguration)
    {
        this.proxyConfiguration = proxyConfiguration;
        DisposeClients();
    }

    [ExecutionPoint]
    private void SetTimeoutsCore(TimeSpan? retryTimeout, TimeSpan? connectTimeout, TimeSpan? readTimeout, TimeSpan? writeTimeout)
    {
        // Only the timeouts that are given replace the stored values, and retryTimeout is stored
        // as responseTimeout. The clients are disposed in every case.
        if (connectTimeout != null)
            this.connectTimeout = connectTimeout.Value;
        if (retryTimeout != null)
            responseTimeout = retryTimeout.Value;
        DisposeClients();
    }

    [ExecutionPoint]
    private bool DeleteBatchCore(IEnumerable<AnyPath> paths, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
    {
        bool allDeleted = true;
        // Paths are grouped by their three identity parts, so each group needs one operations
        // object and one DeleteFiles call. For example, three paths where two share host, domain
        // and account form two groups.
        foreach (IGrouping<ValueTuple<string, string, string>, PrilanixEntryPath> group in paths.Select(WrapEntry).GroupBy(e => e.GetIdentityParts()))
        {
            PrilanixEntryPath first = group.First();
            OperationsPrilanixApi? operations = CreateOperations(first.FullHost, first.GetDomainPart());
            // A group without an operations object makes the result false, but the loop goes on
            // with the remaining groups.
            if (operations == null)
                allDeleted = false;
            else
                try
                {
                    // All sub-paths of the group are sent together, with the account name taken
                    // from the group's first path.
                    operations.DeleteFiles(group.Select(e => e.GetSubPath()).ToArray(), access.HasAny(EntryAccess.DoNotTrack), first.GetAccountName());
                }
                catch (NotSupportedException)
                {
                    allDeleted = false;
                }
                catch (FileNotFoundException)
                {
                    allDeleted = false;
                }
                catch (FileSystem9Exception)
                {
                    allDeleted = false;
                }
        }
        return allDeleted;
    }

    [ExecutionPoint]
    private IEnumerable<IGrouping<EntryPath, EntryPath>> GroupEntriesCore(IEnumerable<EntryPath> directories, int recursionDepth, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // recursionDepth becomes the iterator's Limit, and the directories are passed through as
        // given.
        return new ChildGroupIterator(-2)
        {
            FileSystem = this,
            Paths = directories,
            Limit = recursionDepth
        };
    }

    [ExecutionPoint]
    private PrilanixEntry? TryLoadEntryCore(EntryPath? path, TransactionSource transactionSource, IdentitySource identitySource, HttpStatusCode[] ignoreErrors)
    {
        // A null path returns null without any request.
        if (path == null)
            return null;
        using HttpResponse response = SendTransaction(new ClientRequest(path, null, identitySource, "HEAD"), transactionSource, ignoreErrors);
        // An error status that was allowed through ignoreErrors gives null instead of an entry.
        if (response.StatusCode.IsError())
            return null;
        return CreateEntryFromResponse(path, response);
    }

    [ExecutionPoint]
    private bool MoveCore(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Moves are done only without a transaction. Otherwise the method returns false so the
        // caller can take another route.
        if (!transactionSource.IsNone())
            return false;

        EntryPath source = GetEntryPath(sourcePath);
        EntryPath destination = GetEntryPath(targetPath);
        // The destination needs at least six parts, and its first five must equal the source's.
        // The source's fifth part, index 4, must also be "storage". For example, a/b/c/d/storage/x
        // can move to a/b/c/d/storage/y.
        if (destination.Length < 6)
            return false;
        if (!destination.Parts.Take(5).SequenceEqual(source.Parts.Take(5)))
            return false;
        if (source.Parts.Skip(4).FirstOrDefault() != "storage")
            return false;

        if (CreateClientForServer(source.FullHost).AsService<IStorageOperationsPrilanixApi9>() is not { } storageOperations)
            return false;
        // The parts from index 5 onward are passed as the paths, and part 3 of the destination
        // supplies the account. Exceptions from Move propagate, and true is returned only after it
        // completes.
        storageOperations.Move(source[5..], destination[5..], false, AccountName.FromLocalFullName(destination[3]));
        return true;
    }
}
