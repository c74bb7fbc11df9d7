using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using GalrozaOne.Events;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Tar;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Http;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.IO.FS9;

public partial class PrilanixFileSystem9 : FileSystem9<PrilanixEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IAuditFileSystem9, ITransactionFileSystem9, ICopyFileSystem9, IBatchFileSystem9
{
    #region Archive

    /// <summary>
    /// Loads the entries of a tar archive.
    /// </summary>
    /// <param name="rootStream">The root stream.</param>
    /// <param name="rootPath">The root path.</param>
    /// <param name="entriesStat">The entries stat.</param>
    private static void LoadTarEntries(Stream rootStream, EntryPath rootPath, IDictionary<AnyPath, EntryPath> entriesStat)
    {
        // A missing archive is not an error; the dictionary is just left unchanged.
        if (rootStream == null)
            return;
        // The trailing true is passed to the tar file system; the using block disposes it once all
        // entries are read.
        using (var archiveFileSystem = new TarFileSystem9(rootStream, null, null, default, true))
        {
            foreach (var (archivedPath, stat) in EnumerateEntries(archiveFileSystem))
            {
                // Each archived file is read fully into memory, so the reported sizes are all its
                // byte length.
                var data = archiveFileSystem.Read(archivedPath);
                // Entries are rebased under rootPath, so "a/b" in the archive becomes
                // rootPath/a/b.
                var entry = new PrilanixEntry(rootPath / archivedPath, stat, false,
                    new EntrySize(data.LongLength, data.LongLength, data.LongLength), null, data);
                // Keying by the entry itself means a later duplicate path replaces an earlier one
                // rather than throwing.
                entriesStat[entry] = entry;
            }
        }
    }

    #region Entries

    /// <summary>
    /// Enumerates the entries.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <returns></returns>
    private static IEnumerable<(EntryPath Path, DateTime Time)> EnumerateEntries(IFileSystem9 fileSystem)
    {
        return EnumerateEntries(fileSystem, EntryPath.Relative());
    }

    #endregion
    #endregion

    #region Network

    /// <summary>
    /// Enumerates the transactions.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="includeSelf">if set to <c>true</c> [include self].</param>
    /// <returns></returns>
    private IEnumerable<RequestPool> EnumerateTransactions(TransactionSource transactionSource, bool includeSelf)
    {
        return ReadTransactions(transactionSource, includeSelf);
    }

    /// <summary>
    /// Gets the scheme name.
    /// </summary>
    /// <returns></returns>
    private static string GetSchemeName()
    {
        return instanceTag;
    }

    /// <summary>
    /// Creates the transaction ID (sent to server)
    /// </summary>
    /// <returns></returns>
    private static string CreateTransactionId()
    {
        // Four random bytes give a short base32 token, lowercased so the id is case-stable,
        // wrapped as "R<token>-T".
        var token = BytesUtility.ToBase32String(RandomGenerator.GenerateBytes(4), false).ToLower();
        return $"R{token}-T";
    }

    /// <summary>
    /// Add transaction headers to request.
    /// </summary>
    /// <param name="transactions">The transactions.</param>
    /// <param name="request">The web request.</param>
    private static void AddTransactionHeaders(IEnumerable<RequestPool> transactions, HttpRequest request)
    {
        // One header per transaction pool is added; the server is asked to join the named
        // transaction or create it if it does not exist yet.
        foreach (var transaction in transactions)
            request.AddHeader("X-GalrozaOne-Transaction", $"UseOrCreate {transaction.GetName()}");
    }

    /// <summary>
    /// Commits the specified transaction.
    /// </summary>
    /// <param name="transactionSource">The source transaction.</param>
    private void CommitTransaction(TransactionSource transactionSource)
    {
        // Only the first pool returned (including this file system itself) is committed; with
        // none, commit does nothing.
        var transaction = EnumerateTransactions(transactionSource, true).FirstOrDefault();
        if (transaction == null)
            return;

        // DrainAll empties the pool, so a second commit on the same source finds nothing left to
        // send for these hosts.
        foreach (var pendingRequest in transaction.DrainAll())
        {
            // A pending request that was already built is reused as the commit carrier; otherwise
            // an empty POST to the nop endpoint is created for that host and port.
            var request = pendingRequest.Value ?? CreateTransactionRequest(pendingRequest.Key);
            WithTransactionHeader(request, "Commit", transaction);
            // The response is disposed at once; the send is done only so that server errors
            // surface as exceptions during the commit.
            using var responseSafety = SendTransaction(request, transactionSource, Array.Empty<HttpStatusCode>());
            // in particular, need to read exceptions that might happen here
        }
    }

    /// <summary>
    /// Rollbacks the specified transaction.
    /// </summary>
    /// <param name="transactionSource">The source transaction.</param>
    private void RollbackTransaction(TransactionSource transactionSource)
    {
        // As with commit, only the first pool is used and an absent pool makes rollback a no-op.
        var transaction = EnumerateTransactions(transactionSource, true).FirstOrDefault();
        if (transaction == null)
            return;

        // Rollback always uses a fresh nop request, even when a pending request exists for that
        // host, unlike commit.
        foreach (var pendingRequest in transaction.DrainAll())
            try
            {
                // Only entry-not-found is swallowed; any other failure stops the loop, and the
                // remaining drained requests are not rolled back.
                SendTransactionRequest(pendingRequest.Key, transaction, "Rollback");
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // This can happen in some cases:
                // (1) server supports transactions, but client is not aware of transactions; and data done remotely
                //     this typically never happens, because the server cannot enable transactions by itself
                //     so, the client is responsible for transactions
                // (2) server has a bug
                // we don't want to have exception here, because it could happen in callstack of a normal exception treatment
            }
    }

    /// <summary>
    /// Sends the transaction request for specified server and operation.
    /// </summary>
    /// <param name="transactionKey">The transaction key.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="operation">The operation ("Commit", "Rollback").</param>
    private void SendTransactionRequest((string Host, int? Port) transactionKey, RequestPool transaction, string operation)
    {
        var request = WithTransactionHeader(CreateTransactionRequest(transactionKey), operation, transaction);
        // TransactionSource.None keeps the rollback request itself out of any transaction, so it
        // does not get transaction headers added again.
        using var responseSafety = SendTransaction(request, TransactionSource.None, Array.Empty<HttpStatusCode>());
        // in particular, need to read exceptions that might happen here
    }

    /// <summary>
    /// Creates the transaction request for specified transaction key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    private static ClientRequest CreateTransactionRequest((string Host, int? Port) key)
    {
        // The path is split on '/' with empty parts removed, so the absolute entry path is
        // host:port followed by the segments "s9" and "nop".
        var path = EntryPath.Absolute(FormatHostPort(key), Scheme) / "/s9/nop".Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        // The body is an empty stream: the request carries only the transaction header, not data.
        return new ClientRequest(path, null, null, "POST", new MemoryStream());
    }

    /// <summary>
    /// Adds the transaction header.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="operation">The operation.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns></returns>
    private static ClientRequest WithTransactionHeader(ClientRequest request, string operation, RequestPool transaction)
    {
        // The header value is "<operation> <name>", e.g. "Commit Rabcdefg-T".
        request.AddHeader("X-GalrozaOne-Transaction", operation + " " + transaction.GetName());
        return request;
    }

    #endregion

    #region ITransactionFileSystem9

    /// <summary>
    /// Determines whether this instance has some pending committed transaction
    /// </summary>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns>
    ///   <c>true</c> if the specified transaction source is pending; otherwise, <c>false</c>.
    /// </returns>
    public bool Pending(TransactionSource transactionSource = default, IdentitySource? identitySource = default)
    {
        return HasTransactionCore(transactionSource, identitySource);
    }

    /// <summary>
    /// Commits the specified transaction.
    /// </summary>
    /// <param name="commitOptions">The commit options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public void Commit(TransactionCommitOptions commitOptions = default,
        TransactionSource transactionSource = default, IdentitySource? identitySource = default)
    {
        CommitInternal(commitOptions, transactionSource, identitySource);
    }

    /// <summary>
    /// Rollbacks the specified transaction.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public void Rollback(TransactionSource transactionSource = default, IdentitySource? identitySource = default)
    {
        RollbackCore(transactionSource, identitySource);
    }

    /// <summary>
    /// Gets the committed transactions.
    /// </summary>
    /// <returns></returns>
    public ImmutableArray<(TransactionSource TransactionSource, IdentitySource? IdentitySource)> GetCommittedTransactions()
    {
        return GetTransactionsCore();
    }

    /// <summary>
    /// Gets the handle of a method of this type.
    /// </summary>
    /// <param name="name">The method name.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    /// <param name="parameterTypes">The parameter types.</param>
    /// <returns></returns>
    private static RuntimeMethodHandle GetAdviceMethodHandle(string name, BindingFlags bindingFlags, params Type[] parameterTypes)
    {
        // Lookup is by exact name, binding flags and parameter types; the null-forgiving operator
        // means a mismatch fails here with a null reference rather than returning nothing.
        return typeof(PrilanixFileSystem9).GetMethod(name, bindingFlags, null, parameterTypes, null)!.MethodHandle;
    }

    #endregion

    #region ICopyFileSystem9

    bool ICopyFileSystem9.TryMoveTo(AnyPath path, IFileSystem9 targetFileSystem, AnyPath targetPath,
        EntryMoveOptions options, TransactionSource transactionSource, IdentitySource? identitySource)
    {
        // Explicit interface members forward to the base implementation so calls made through the
        // interface reach it.
        return base.TryMoveTo(path, targetFileSystem, targetPath, options, transactionSource, identitySource);
    }

    bool ICopyFileSystem9.TryMoveFrom(IFileSystem9 sourceFileSystem, AnyPath sourcePath, AnyPath path,
        EntryMoveOptions options, TransactionSource transactionSource, IdentitySource? identitySource)
    {
        return base.TryMoveFrom(sourceFileSystem, sourcePath, path, options, transactionSource, identitySource);
    }

    bool ICopyFileSystem9.TryCopyTo(AnyPath path, DateTime?[] datesToCopy, IComponentSystem9 targetFileSystem, AnyPath targetPath,
        EntryCopyOptions options, FileSystem9CopyCallback callback, TransactionSource transactionSource, IdentitySource? identitySource)
    {
        return base.TryCopyTo(path, datesToCopy, targetFileSystem, targetPath, options, callback, transactionSource, identitySource);
    }

    bool ICopyFileSystem9.TryCopyFrom(IComponentSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[] datesToCopy, AnyPath path,
        EntryCopyOptions options, FileSystem9CopyCallback callback, TransactionSource transactionSource, IdentitySource? identitySource)
    {
        return base.TryCopyFrom(sourceFileSystem, sourcePath, datesToCopy, path, options, callback, transactionSource, identitySource);
    }

    #endregion

    #region Reporting

    /// <summary>
    /// Called when [data written].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="ea">The <see cref="IOEventArgs"/> instance containing the event data.</param>
    private void RaiseDataWritten(object sender, IOEventArgs ea)
    {
        EventUtility.Raise(dataWritten, this, ea);
    }

    /// <summary>
    /// Called when [data read].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="ea">The <see cref="IOEventArgs"/> instance containing the event data.</param>
    private void RaiseDataRead(object sender, IOEventArgs ea)
    {
        // Read events are raised through completedHandlers, while write events use dataWritten.
        EventUtility.Raise(completedHandlers, this, ea);
    }

    #endregion

    #region Read

    private (PrilanixEntryPath, byte[]) GetEntryWithData((AnyPath, byte[]) path)
    {
        return (new PrilanixEntryPath(GetEntryPath(path.Item1)), path.Item2);
    }

    #endregion

    #region Entry

    /// <summary>
    /// Gets the entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private PrilanixEntryPath WrapEntry(AnyPath path)
    {
        return new PrilanixEntryPath(GetEntryPath(path));
    }

    /// <summary>
    /// Gets the entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private PrilanixEntryPath WrapEntry(EntryPath path)
    {
        return new PrilanixEntryPath(GetEntryPath((AnyPath)path));
    }
    #endregion

    #region Relay

    /// <summary>
    /// Relay for the dispatcher: unboxes the first argument as a bool and returns null since the
    /// target is void.
    /// </summary>
    private static object? InvokeWithFlag(object target, object[] arguments)
    {
        ((PrilanixFileSystem9)target).NotifyCore((bool)arguments[0]);
        return null;
    }

    /// <summary>
    /// Commits the specified commit options.
    /// </summary>
    /// <param name="commitOptions">The commit options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    [ExecutionPoint]
    private void CommitInternal(TransactionCommitOptions commitOptions,
        TransactionSource transactionSource, IdentitySource? identitySource)
    {
        CommitTransaction(transactionSource);
    }

    /// <summary>
    /// Argument indexes must follow the order built in Commit.
    /// </summary>
    private static object? InvokeCommitInternal(object target, object[] arguments)
    {
        ((PrilanixFileSystem9)target).CommitInternal((TransactionCommitOptions)arguments[0], (TransactionSource)arguments[1], (IdentitySource?)arguments[2]);
        return null;
    }

    #endregion
}

/// <summary>
/// .file system details
/// </summary>
partial class PrilanixFileSystem9
{
    [ExecutionPoint]
    private EntryStream OpenEntryStream(AnyPath path,
        DateTime? dateTime, EntryAccess entryAccess, EntryVersionType entryVersionType, EntryVersionAttributes entryVersionAttributes,
        TransactionSource transactionSource, IdentitySource? identitySource,
        ulong? length, EntryVersionInformation? versionInformation)
    {
        var context = new EntryStreamContext
        {
            FileSystem = this,
            Timestamp = dateTime,
            Access = entryAccess,
            Transaction = transactionSource,
            Identity = identitySource,
        };
        // The initializer may have stored a default transaction source; normalising it here means
        // both the direct write path and the buffered path below see a non-null transaction.
        context.Transaction = context.Transaction.NonNull();

        var entryPath = GetEntryPath(path);
        // A directory is created on the server straight away; a file is buffered locally first and
        // only handed over when the stream is disposed.
        if (entryVersionType == EntryVersionType.Directory)
        {
            return CreateWriteStream(entryPath, EntryForkID.MainData, context.Access, context.Transaction, context.Identity);
        }
        var mimeType = MimeType.FromFileName(entryPath.Name);
        // The buffer keeps up to 3 MiB before the temporary stream takes over; the path and MIME
        // type ride along as the event payload so the disposing handler knows what to send.
        var eventStream = new EventStream<Tuple<EntryPath, string>>(
            new TemporaryStream(UnitsUtility.MiB(3), "PrilanixFS9"),
            Tuple.Create(entryPath, mimeType));
        // The entry time is taken now, in UTC, not from the requested dateTime, which only travels
        // in the context.
        context.Stream = new EntryStream(eventStream, entryPath, Time.Now.DateTimeUtc, EntryForkID.MainData, mimeType, null);
        // The upload is driven by disposal: the context sends the buffered data when the caller
        // disposes the returned stream, so nothing reaches the server until then.
        eventStream.Disposing += context.OnStreamDisposing;
        return context.Stream;
    }

    /// <summary>
    /// Casts follow the nine parameters of OpenEntryStream in declaration order.
    /// </summary>
    private static object InvokeOpenEntryStream(object target, object[] arguments)
    {
        return ((PrilanixFileSystem9)target).OpenEntryStream((AnyPath)arguments[0], (DateTime?)arguments[1], (EntryAccess)arguments[2],
            (EntryVersionType)arguments[3], (EntryVersionAttributes)arguments[4], (TransactionSource)arguments[5],
            (IdentitySource?)arguments[6], (ulong?)arguments[7], (EntryVersionInformation?)arguments[8]);
    }

    [ExecutionPoint]
    private HttpRequest CreateRequest2(Uri uri, string method)
    {
        var userAgent = GetUserAgent();
        return new HttpRequest(uri, method, userAgent)
            .WithHeader("Date", HttpDate.ToString(Time.Now.DateTimeOffset));
    }

    private static object InvokeCreateRequest(object target, object[] arguments)
    {
        return ((PrilanixFileSystem9)target).CreateRequest2((Uri)arguments[0], (string)arguments[1]);
    }

    /// <summary>
    /// Creates the server client.
    /// </summary>
    /// <returns></returns>
    [ExecutionPoint]
    private PrilanixClient CreateClient(ICredentialsSet? credentialsSet, PrilanixClientParameters? prilanixClientParameters)
    {
        var client = PrilanixClient.Create(credentialsSet, prilanixClientParameters);
        // Client events are redirected to this file system so subscribers see it as the sender.
        client.DataWritten += RaiseDataWritten;
        client.DataRead += RaiseDataRead;
        return client;
    }

    private static object InvokeCreateClient(object target, object[] arguments)
    {
        return ((PrilanixFileSystem9)target).CreateClient((ICredentialsSet?)arguments[0], (PrilanixClientParameters?)arguments[1]);
    }
}
