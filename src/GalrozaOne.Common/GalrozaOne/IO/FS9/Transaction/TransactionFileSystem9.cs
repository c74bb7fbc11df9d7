/*
 * Adds transactions on top of an inner file system: while a transaction is active, creates, copies
 * and deletes are staged as operation records plus data files under a transactions root in the
 * inner file system. Listing, version lookup and path unwrapping read those records, so a
 * transaction sees its own pending changes and those of its ancestors. Calls with no transaction
 * skip staging and go straight to the inner file system, and so do commit-at-once creates when the
 * inner file system can write the path atomically. On commit, a Commit marker is registered. Then,
 * under a per-key lock, the staged operations are applied in time order (moves for creates,
 * removals for deletes), and the records and transaction folder are removed. Rollback removes them
 * without applying anything. A check pass reports transaction folders last written more than seven
 * days ago.
 */
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Wrapper;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using GalrozaOne.Cache;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Linq;

namespace GalrozaOne.IO.FS9.Transaction;

/// <summary>
/// Transaction file system 9.
/// This implementation relies on a transaction entry
/// even if FileSystem9 can implement by itself (commit on close)
/// and implements "pending" and "committed" transactions mechanisms.
/// </summary>
/// <seealso cref="WrapperFileSystem9{WrapperEntry}" />
[FileSystem9ExceptionWrapper]
public class TransactionFileSystem9 : WrapperFileSystem9<TransactionEntry>
{
	/// <summary>
	/// The root for transactions; this lives
	/// right at the root of underlying file system
	/// </summary>
	private readonly EntryPath _transactionsRoot = EntryPath.Relative() / "_Transaction_" / "Operations";
	/// <summary>
	/// The operation cache; read "path to operate" - "operation".
	/// </summary>
	private readonly ICache<TransactionKey, TransactionOperation> _operationCache;
	/// <summary>
	/// The transaction log store
	/// </summary>
	private readonly TransactionOperationCache _transactionStore;
	/// <summary>
	/// The per transaction lock
	/// </summary>
	private readonly LocalLock<string> _transactionLock;
	/// <summary>
	/// The commit cache
	/// </summary>
	private readonly MemoryCache<TransactionKey, TransactionOperation> _commitCache;
	/// <summary>
	/// The services supported by this file system
	/// </summary>
	private readonly ImmutableArray<Type> _implementedServices = ([typeof(ITransactionFileSystem9)]);

	/// <inheritdoc />
	/// <summary>
	/// Stages the operations of each transaction in <paramref name="transactionPath"/> of the inner file
	/// system (under “_Transaction_” when no path is given), and applies them on commit.
	/// </summary>
	public TransactionFileSystem9(IFileSystem9 innerFileSystem, EntryPath? transactionPath)
		: base(innerFileSystem)
	{
		// A given path replaces the default root, with "Operations" below it; this must happen
		// before the store below is built, because the store takes the resulting root.
		if (transactionPath != null)
			_transactionsRoot = transactionPath / "Operations";
		// The operation records are stored in the inner file system under the transactions root,
		// so staged work is kept outside this process's memory.
		_transactionStore = new TransactionOperationCache(null, false, innerFileSystem, _transactionsRoot);
		_commitCache = new MemoryCache<TransactionKey, TransactionOperation>(null, false);
		// Operation reads, writes and removals in this class all go through this cache, which is
		// made of the in-memory commit cache and the store; listing keys reads the store directly
		// instead.
		_operationCache = new FallbackCache<TransactionKey, TransactionOperation>(_commitCache, _transactionStore);
		// Commit and removal enter a zone of this lock keyed by the transaction's key id, so work
		// on one transaction is grouped while different transactions use different keys.
		_transactionLock = new LocalLock<string>();
	}

	/// <summary>
	/// ITransactionFileSystem9 is the one service this layer advertises.
	/// </summary>
	protected override ImmutableArray<Type> ImplementedServices => _implementedServices;

	/// <inheritdoc />
	protected override TransactionEntry CreateWrapperEntry(EntryPath innerEntryPath, EntryPath outerEntryPath) => new(innerEntryPath, outerEntryPath);

	/// <summary>
	/// Each child of the transactions root is one transaction folder, and its name is the
	/// transaction's key id; a missing root means there are no transactions and yields an empty
	/// list.
	/// </summary>
	private IEnumerable<string> GetTransactionNames()
	{
		try
		{
			return InnerFileSystem.GetChildren(_transactionsRoot).Select(o => o.Name);
		}
		catch (FileSystem9EntryNotFoundException)
		{
			return [];
		}
	}

	/// <summary>
	/// Up to 20 commit-marker lookups run in parallel; ToList forces the parallel query to run
	/// here, once, instead of on each enumeration by the caller.
	/// </summary>
	private IEnumerable<string> GetCommittedTransactionNames()
		=> GetTransactionNames().AsParallel().WithDegreeOfParallelism(20).Where(IsCommitted).ToList();

	/// <summary>
	/// A transaction counts as committed when the operation cache holds the key made from its id
	/// and the "_" token; CommitOperations skips keys with that token when applying.
	/// </summary>
	private bool IsCommitted(string keyId)
	{
		return _operationCache.ContainsKey(new TransactionKey(keyId, "_"));
	}
	/// <summary>
	/// Builds the staging path for an entry's data, under the transactions root; the suffix keeps
	/// it apart from the record key, and every staging call in this class passes ".d".
	/// </summary>
	private EntryPath GetTransactionEntryPath(TransactionEntry entry, TransactionSource transactionSource, IdentitySource identitySource, string suffix)
		=> _transactionsRoot / CreateKey(entry, transactionSource, identitySource, suffix).GetEntryPath();
	/// <summary>
	/// Looks in the current transaction first and then in its ancestors, and returns the first
	/// operation found, so a nested transaction's own operation on a path hides a parent's; null
	/// means the path has no staged operation in the chain.
	/// </summary>
	private TransactionOperation FindOperation(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
	{
		foreach (var source in transactionSource.GetSelfAndAncestors())
			if (_operationCache.TryGet(CreateKey(entryPath, source, identitySource, ""), out var operation))
				return operation;

		return null;
	}
	/// <summary>
	/// Enlisting happens before the record is stored, so the source already holds commit and
	/// rollback actions for it; the key uses the target path and an empty suffix, so a later
	/// operation on the same target in the same transaction is stored under the same key.
	/// </summary>
	private void RegisterOperation(TransactionOperation operation, TransactionSource transactionSource, IdentitySource identitySource)
	{
		EnlistTransaction(transactionSource, identitySource);
		_operationCache.Set(CreateKey(operation.TargetPath, transactionSource, identitySource, ""), operation);
	}
	/// <summary>
	/// The "TFS9" slot on the transaction source marks it as enlisted, so only the first operation
	/// registers the actions; the commit action passes AllowAsynchronous, which lets large commits
	/// run on a fiber.
	/// </summary>
	private void EnlistTransaction(TransactionSource transactionSource, IdentitySource identitySource)
	{
		if (transactionSource["TFS9"] != null)
			return;

		transactionSource["TFS9"] = true;
		transactionSource.Register(
			new GalrozaOne.Transactions.AggregateAction(() => Commit(TransactionCommitOptions.AllowAsynchronous, transactionSource, identitySource)),
			new GalrozaOne.Transactions.AggregateAction(() => Rollback(transactionSource, identitySource)));
	}
	/// <summary>
	/// Builds a probe key for a "~" child of the directory and keeps the transaction's stored keys
	/// whose first token part matches the probe's; each match is then loaded through the operation
	/// cache.
	/// </summary>
	private IEnumerable<TransactionOperation> GetChildOperations(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
	{
		var key = CreateKey(entryPath / "~", transactionSource, identitySource, "");
		return GetTransactionKeys(key.GetLogin())
			.Where(o => o.GetFirstTokenPart() == key.GetFirstTokenPart())
			.Select(o => _operationCache.Get(o));
	}
	/// <summary>
	/// A transaction with no stored keys folder is logged as a warning and treated as empty, which
	/// is what Pending and commit expect for a transaction with no work.
	/// </summary>
	private IEnumerable<TransactionKey> GetTransactionKeys(string keyId)
	{
		try
		{
			return _transactionStore.ListKeys(keyId);
		}
		catch (FileSystem9EntryNotFoundException)
		{
			Log9.WriteWarning($"No transaction found at {keyId}");
			return [];
		}
	}
	/// <summary>
	/// A key for the relative root gives the transaction's login id, so this lists every key of the
	/// transaction, whatever its path.
	/// </summary>
	private IEnumerable<TransactionKey> GetTransactionKeys(TransactionSource transactionSource, IdentitySource identitySource)
	{
		var key = CreateKey(EntryPath.Relative(), transactionSource, identitySource, "");
		return GetTransactionKeys(key.GetLogin());
	}
	/// <summary>
	/// GetLogin on such a key yields the per-transaction id that names the folder under the
	/// transactions root and keys the transaction lock.
	/// </summary>
	private static TransactionKey CreateKey(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource, string suffix)
		=> new(entryPath, transactionSource, identitySource, suffix);

	/// <inheritdoc />
	public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		// Without a transaction, the listing is the inner file system's listing unchanged.
		var wrapperEntry = GetWrapperEntry(path, transactionSource, identitySource);
		if (transactionSource.IsNone())
			return InnerFileSystem.GetChildren(wrapperEntry.InnerAnyPath, EntryAccess.Read, TransactionSource.None, identitySource).Select(ToWrapperEntry);

		transactionSource = transactionSource.NonNull();

		// Children are keyed by name, so each later layer can replace or remove an entry added by
		// an earlier one.
		var children = new Dictionary<string, EntryPath>();
		try
		{
			// The directory may exist only inside the transaction, so a missing inner directory
			// leaves the base listing empty instead of failing.
			foreach (var innerChild in InnerFileSystem.GetChildren(Unwrap(wrapperEntry.InnerEntryPath, TransactionSource.None, identitySource), EntryAccess.Read, TransactionSource.None, identitySource))
				children[innerChild.Name] = ToWrapperEntry(innerChild);
		}
		catch (FileSystem9EntryNotFoundException)
		{
		}

		try
		{
			// The ancestors are applied first and the current transaction last. Where the same
			// name appears more than once, the last one applied wins.
			foreach (var source in transactionSource.GetSelfAndAncestors().Reverse())
			{
				foreach (var operation in GetChildOperations(wrapperEntry.Entry, source, identitySource))
					switch (operation.Action)
					{
						case TransactionOperation.ActionType.Create:
						case TransactionOperation.ActionType.CreateOrTruncate:
							// A staged child is listed with its staging path as the inner path, so
							// reads go to the staged data. For example, if a parent creates "a"
							// and the child transaction deletes "a", the parent is applied first
							// and adds "a", then the child removes it, so "a" is not listed.
							children[operation.TargetPath.Name] = CreateWrapperEntry(operation.TransactionPath, operation.TargetPath);
							break;

						case TransactionOperation.ActionType.Delete:
						case TransactionOperation.ActionType.DeleteRecursive:
							children.Remove(operation.TargetPath.Name);
							break;

						// The Commit marker changes no entry, so it leaves the listing as it is.
						case TransactionOperation.ActionType.Commit:
							break;

						default:
							throw new ArgumentOutOfRangeException();
					}
			}
		}
		catch (FileSystem9EntryNotFoundException)
		{
		}
		// The order follows the dictionary, not the order of names in the inner file system.
		return children.Values;
	}

	/// <inheritdoc />
	public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		var wrapperEntry = GetWrapperEntry(path, transactionSource, identitySource);
		// Without a transaction, versions come straight from the inner entry path.
		if (transactionSource.IsNone())
			return InnerFileSystem.GetVersions(wrapperEntry.InnerEntryPath, access, TransactionSource.None, identitySource);

		var transactionOperation = FindOperation(wrapperEntry.Entry, transactionSource!, identitySource);
		// With no staged operation in the chain, the entry is read as it stands in the inner file
		// system.
		if (transactionOperation == null)
			return InnerFileSystem.GetVersions(wrapperEntry.InnerAnyPath, access, TransactionSource.None, identitySource);

		// A staged create reports the versions of the wrapper entry's inner path; a staged delete
		// or a Commit marker reports null, as if the entry had no versions.
		return transactionOperation.Action switch
		{
			TransactionOperation.ActionType.Create or TransactionOperation.ActionType.CreateOrTruncate => InnerFileSystem.GetVersions(wrapperEntry.InnerAnyPath, access, TransactionSource.None, identitySource),
			TransactionOperation.ActionType.Delete or TransactionOperation.ActionType.DeleteRecursive or TransactionOperation.ActionType.Commit => default(ImmutableArray<EntryVersionInformation>?),
			_ => throw new ArgumentOutOfRangeException()
		};
	}

	private EntryStream WrapInner(EntryStream innerStream)
	{
		var entryPath = innerStream.EntryPath;
		// The outer and inner paths are the same here, because the stream came from the inner file
		// system untouched.
		return new WrapperEntryStream<TransactionEntry>(innerStream, CreateWrapperEntry(entryPath, entryPath), innerStream.Version, innerStream.ForkID, GetType());
	}

	/// <inheritdoc />
	public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
	{
		var wrapperEntry = GetWrapperEntry(path, transactionSource, identitySource);
		// A null source becomes a non-null one, so the State check below always has a source to
		// read.
		transactionSource = transactionSource.NonNull();
		// shortcut for non transactional or atomic writes
		if (transactionSource.IsNone() || (transactionSource.State == TransactionSourceState.CommitAtOnce && InnerFileSystem.AsService<IAtomicFileSystem>()?.CanWriteAtOnce(path) == true))
			return WrapInner(InnerFileSystem.Create(wrapperEntry.InnerAnyPath, version, access, type, attributes, TransactionSource.FromIDCommitAtOnce(), identitySource));
		// Without Truncate, an entry already visible in this transaction (staged or in the inner
		// file system) is refused; with Truncate the create goes on and is recorded as
		// CreateOrTruncate, which overwrites the target on commit.
		if (!access.HasAny(EntryAccess.Truncate) && this.Exists(path, access | EntryAccess.Read, transactionSource, identitySource))
			throw new FileSystem9EntryAlreadyExistsException("Already exists, can not be enrolled in transaction", wrapperEntry.Entry);

		// The data is written to a staging path and not to the target, which stays unchanged until
		// commit moves the file.
		var transactionOperation = GetTransactionEntryPath(wrapperEntry.Entry, transactionSource, identitySource, ".d");

		// choose transaction entry path
		var transactionEntry = CreateWrapperEntry(transactionOperation, wrapperEntry.InnerEntryPath);
		// open actual file
		var innerOperationStream = InnerFileSystem.Create(transactionOperation, version, access | EntryAccess.Write, type, attributes, TransactionSource.None, identitySource);
		// The record's time comes from the staging stream's version, and commit applies operations
		// in this time order.
		var operation = new TransactionOperation(innerOperationStream.Version, transactionEntry, access.HasAny(EntryAccess.Truncate) ? TransactionOperation.ActionType.CreateOrTruncate : TransactionOperation.ActionType.Create);
		RegisterOperation(operation, transactionSource, identitySource);
		// The returned stream writes to the staging file while carrying the target's inner path as
		// its outer path.
		return Wrap(innerOperationStream, transactionEntry);
	}

	/// <inheritdoc />
	public override EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
	{
		// The cast requires a stream returned by this file system, since only such streams hold a
		// wrapped inner stream.
		var wrapperEntryStream = (WrapperEntryStream<TransactionEntry>)entryStream;
		if (transactionSource.IsNone())
			return WrapInner(InnerFileSystem.CreateFork(wrapperEntryStream, entryFork, access, TransactionSource.None, identitySource, length, previousVersion));

		// Inside a transaction, the fork is created next to the parent's inner stream, which is
		// the staging file for a transactional create; no separate operation is recorded, so the
		// fork goes with its parent entry.
		var innerEntryStream = InnerFileSystem.CreateFork(wrapperEntryStream.InnerStream, entryFork, access | EntryAccess.DoNotTrack, TransactionSource.None, identitySource, length, previousVersion);
		return Wrap(innerEntryStream, wrapperEntryStream.EntryPath);
	}

	/// <inheritdoc />
	public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		var wrapperEntry = GetWrapperEntry(path, transactionSource, identitySource);
		// Without a transaction, the inner stream is returned unwrapped.
		if (transactionSource.IsNone())
			return InnerFileSystem.Open(wrapperEntry.InnerAnyPath, version, access, TransactionSource.None, identitySource);

		// Inside a transaction, the inner open uses DoNotTrack and no transaction, and the stream
		// is wrapped with the entry's outer path.
		return Wrap(InnerFileSystem.Open(wrapperEntry.InnerAnyPath, version, access | EntryAccess.DoNotTrack, TransactionSource.None, identitySource), wrapperEntry.Entry);
	}

	/// <inheritdoc />
	public override EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		var wrapperEntry = GetWrapperEntry(path, transactionSource, identitySource);
		if (transactionSource.IsNone())
			return InnerFileSystem.OpenFork(wrapperEntry.InnerAnyPath, entryFork, version, access, TransactionSource.None, identitySource);

		return Wrap(InnerFileSystem.OpenFork(wrapperEntry.InnerAnyPath, entryFork, version, access | EntryAccess.DoNotTrack, TransactionSource.None, identitySource), wrapperEntry.Entry);
	}

	/// <inheritdoc />
	public override bool TryCopyFrom(IComponentSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath, EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		// Without a transaction, the base copy runs directly.
		if (transactionSource.IsNone())
			return base.TryCopyFrom(sourceFileSystem, sourcePath, sourceVersions, targetPath, options, callback, TransactionSource.None, identitySource);

		// root can not be transactionned, for obvious reasons
		if (TryParse(sourcePath).Length <= 2)
			return base.TryCopyFrom(sourceFileSystem, sourcePath, sourceVersions, targetPath, options, callback, TransactionSource.None, identitySource);

		transactionSource = transactionSource!.NonNull();
		var innerEntry = GetWrapperEntry(targetPath, transactionSource, identitySource).Entry;
		var transactionOperation = GetTransactionEntryPath(innerEntry, transactionSource, identitySource, ".d");

		// The copy goes into the staging path with DoNotTrack; if it fails, nothing is registered
		// and false is returned.
		if (!base.TryCopyFrom(sourceFileSystem, sourcePath, sourceVersions, transactionOperation, options | EntryCopyOptions.DoNotTrack, callback, TransactionSource.None, identitySource))
			return false;

		var transactionEntry = CreateWrapperEntry(transactionOperation, innerEntry);
		// Copies are timed at the moment the copy ends, which places them after earlier operations
		// when commit sorts by time.
		var operation = new TransactionOperation(Time.Now.DateTimeUtc, transactionEntry, options.HasAny(EntryCopyOptions.Truncate) ? TransactionOperation.ActionType.CreateOrTruncate : TransactionOperation.ActionType.Create);
		RegisterOperation(operation, transactionSource, identitySource);
		return true;
	}

	/// <inheritdoc />
	public override bool TryMoveTo(AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		if (transactionSource.IsNone())
			return base.TryMoveTo(sourcePath, targetFileSystem, targetPath, options, TransactionSource.None, identitySource);

		// Inside a transaction, moves are refused by returning false, so the caller must handle
		// the move another way.
		return false;
	}

	/// <inheritdoc />
	public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		var wrapperEntry = GetWrapperEntry(path, transactionSource, identitySource);
		if (transactionSource.IsNone())
		{
			// Without a transaction, the delete happens at once in the inner file system.
			InnerFileSystem.Delete(wrapperEntry.InnerAnyPath, version, access, recurse, TransactionSource.None, identitySource);
			return;
		}
		// The entry must be visible in this transaction's view (staged or in the inner file
		// system) before a delete can be staged.
		if (!this.Exists(path, access | EntryAccess.Read, transactionSource, identitySource))
			throw new FileSystem9EntryNotFoundException("Entry not found, can not be registered for deletion", TryParse(path), (ValueLog9EventDescriptor<PathValue>?)null);

		transactionSource = transactionSource!.NonNull();
		// No data is written for a delete; the staging path only fills the record's transaction
		// path.
		var transactionOperation = GetTransactionEntryPath(wrapperEntry.Entry, transactionSource, identitySource, ".d");
		var transactionEntry = CreateWrapperEntry(transactionOperation, wrapperEntry.Entry);
		// The given version, or the current time, decides where the delete falls in commit order;
		// recurse selects DeleteRecursive, which removes children too when applied.
		var operation = new TransactionOperation(version ?? Time.Now.DateTimeUtc, transactionEntry,
			recurse ? TransactionOperation.ActionType.DeleteRecursive : TransactionOperation.ActionType.Delete);
		RegisterOperation(operation, transactionSource, identitySource);
	}

	/// <inheritdoc />
	protected override EntryPath Unwrap(EntryPath entryPath, TransactionSource? transactionSource, IdentitySource? identitySource)
	{
		if (transactionSource.IsNone())
			return entryPath;

		// A path created in the transaction chain is redirected to its staging file; deleted paths
		// and untouched paths keep their own path.
		var operation = FindOperation(entryPath, transactionSource!, identitySource);
		if (operation is { Action: TransactionOperation.ActionType.Create or TransactionOperation.ActionType.CreateOrTruncate })
			return operation.TransactionPath;
		return entryPath;
	}

	/// <inheritdoc />
	protected override EntryPath Wrap(EntryPath innerEntryPath)
		=> innerEntryPath;

	/// <inheritdoc />
	[Obsolete("Use Wrap(EntryStream, WrapperEntry) instead")]
	protected override EntryStream Wrap(EntryStream innerEntryStream)
		=> throw new InvalidOperationException();

	/// <inheritdoc />
	protected virtual EntryStream Wrap(EntryStream innerStream, WrapperEntry wrapperEntry)
		=> new WrapperEntryStream<TransactionEntry>(innerStream, (TransactionEntry)wrapperEntry, innerStream.Version, innerStream.ForkID, GetType());


	/// <inheritdoc />
	public override void Commit(TransactionCommitOptions commitOptions = TransactionCommitOptions.Default, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		// A null source becomes a non-null one, so the key and ID below always have a source to
		// read.
		transactionSource = transactionSource.NonNull();
		Log9.WriteDebug($"Committing {transactionSource.ID}");
		var innerEntry = CreateKey(EntryPath.Relative(), transactionSource, identitySource, "");
		// When the source ID parses as a transaction id, missing staged data and missing targets
		// are tolerated during the commit instead of blocking it or being logged as errors.
		var allowNonExistingSource = TransactionKey.TryParseTransactionId(transactionSource.ID, out _);
		CommitTransaction(innerEntry.GetLogin(), allowNonExistingSource, commitOptions.HasAny(TransactionCommitOptions.AllowAsynchronous), commitOptions.HasAny(TransactionCommitOptions.ReCommit), transactionSource, identitySource);
	}
	private void CommitTransaction(string keyId, bool allowNonExistingSource, bool allowAsynchronous, bool reCommit, TransactionSource transactionSource, IdentitySource identitySource)
	{
		// For a source, an already committed transaction returns early unless ReCommit is set;
		// otherwise a Commit marker operation is registered, which also enlists the source if it
		// was not yet enlisted.
		if (transactionSource != null)
		{
			if (!reCommit && IsCommitted(keyId))
			{
				Log9.WriteWarning($"Transaction {keyId} is already committed, no need to do this twice");
				return;
			}

			RegisterOperation(new(Time.Now.DateTimeUtc, default(WrapperEntry), TransactionOperation.ActionType.Commit), transactionSource, identitySource);
		}
		Commit(keyId, allowNonExistingSource, allowAsynchronous, identitySource);
	}

	/// <summary>
	/// Subclasses can override this to change how a transaction key id is committed; by default it
	/// goes to DoCommit.
	/// </summary>
	protected virtual void Commit(string keyID, bool allowNonExistingSource, bool allowAsynchronous, IdentitySource identitySource)
		=> DoCommit(keyID, allowNonExistingSource, allowAsynchronous, identitySource);
	private void DoCommit(string keyId, bool allowNonExistingSource, bool allowAsynchronous, IdentitySource identitySource)
	{
		using (_transactionLock.Zone(keyId))
		{
			// Read() fixes the key list once, so the size check and the commit use the same
			// snapshot.
			var body = GetTransactionKeys(keyId).Read();

			// Small or synchronous commits run inline under the lock. For example, 10 keys with
			// AllowAsynchronous run inline, while 11 keys go to a fiber; the Commit marker counts
			// as a key.
			if (!allowAsynchronous || body.Count <= 10)
			{
				CommitOperations(keyId, allowNonExistingSource, body, identitySource);
				return;
			}
		}
		// The lock is released before the fiber starts, and the caller waits for it for at most
		// one minute.
		Fiber.Start($"C:{keyId}", CommitLocked, keyId, allowNonExistingSource, identitySource).Wait(1.Minutes());
	}
	private void CommitLocked(string keyId, bool allowNonExistingSource, IdentitySource identitySource)
	{
		using (_transactionLock.Zone(keyId))
		{
			// The keys are read again under the lock, because they may have changed between
			// DoCommit releasing the lock and this fiber taking it.
			var body = GetTransactionKeys(keyId).Read();
			CommitOperations(keyId, allowNonExistingSource, body, identitySource);
		}
	}
	private void CommitOperations(string keyId, bool allowNonExistingSource, IReadOnlyCollection<TransactionKey> keys, IdentitySource identitySource)
	{
		try
		{
			// Keys with the "_" token are skipped, so only staged operations are loaded and
			// applied.
			var operations = keys
				.Where(o => o.GetToken() != "_")
				.Select(o => _operationCache.Get(o))
				.Read();

			// Nothing is applied unless every operation is committable; otherwise an error is
			// logged and the records are kept as they are.
			if (operations.All(IsCommittable))
			{
				// Operations are applied in time order, so a create and a later delete of the same
				// target end with the target removed.
				foreach (var operation in operations.OrderBy(o => o.Time))
					CommitOperation(operation, allowNonExistingSource, identitySource);
				Log9.WriteDebug($"Committed {keyId}");

				// Removal uses the keys already read, so it removes exactly the operations that
				// were applied.
				RemoveTransaction(keyId, keys);
			}
			else
				Log9.WriteError($"Transaction {keyId} has invalid value / missing file");
		}
		catch (FileSystem9EntryNotFoundException)
		{
			Log9.WriteError($"Some entries were missing in transaction {keyId}");
		}
		catch (Exception ex)
		{
			Log9.WriteError($"Unknown error during transaction commit {keyId}: {ex}");
		}

		// An operation that could not be loaded blocks the commit; when missing sources are
		// allowed, every loaded operation passes.
		bool IsCommittable(TransactionOperation operation)
		{
			if (operation == null)
				return false;
			if (allowNonExistingSource)
				return true;
			return TransactionDataExists(operation, identitySource);
		}
	}

	private bool TransactionDataExists(TransactionOperation operation, IdentitySource identitySource)
	{
		// Only creates have staged data to check; deletes and Commit markers count as present.
		var exists = operation.Action switch
		{
			TransactionOperation.ActionType.Create or TransactionOperation.ActionType.CreateOrTruncate => InnerFileSystem.Exists(operation.TransactionPath, EntryAccess.Read, TransactionSource.None, identitySource),
			_ => true
		};
		return exists;
	}

	private void CommitOperation(TransactionOperation operation, bool allowNonExistingSource, IdentitySource identitySource)
	{
		Log9.WriteDebug($"Committing operation {operation.Action} for {operation.TargetPath}");
		try
		{
			switch (operation.Action)
			{
				// A plain create moves the staged file to the target without overwrite, so a
				// target that now exists raises "already exists", which is logged below.
				case TransactionOperation.ActionType.Create:
					InnerFileSystem.Move(
						operation.TransactionPath, InnerFileSystem, operation.TargetPath, default, TransactionSource.None, identitySource);
					break;

				case TransactionOperation.ActionType.CreateOrTruncate:
					// CreateOrTruncate moves with Overwrite and Unwrapped, replacing any existing
					// target.
					InnerFileSystem.Move(
						operation.TransactionPath, InnerFileSystem, operation.TargetPath, EntryMoveOptions.Unwrapped | EntryMoveOptions.Overwrite, TransactionSource.None, identitySource);
					break;

				case TransactionOperation.ActionType.Delete:
					// Deletes use TryRemove; recurse is off here and on for DeleteRecursive.
					InnerFileSystem.TryRemove(operation.TargetPath, EntryAccess.Write, false, TransactionSource.None, identitySource);
					break;

				case TransactionOperation.ActionType.DeleteRecursive:
					InnerFileSystem.TryRemove(operation.TargetPath, EntryAccess.Write, true, TransactionSource.None, identitySource);
					break;

				case TransactionOperation.ActionType.Commit:
					break;

				default:
					throw new ArgumentOutOfRangeException($"Unknown action {operation.Action}");
			}
		}
		catch (FileSystem9EntryAlreadyExistsException ex)
		{
			// A conflict is logged, and the loop in CommitOperations goes on with the next
			// operation.
			Log9.WriteError($"Error on {operation.Action} for {operation.TargetPath}: {ex}");
		}
		catch (FileSystem9EntryException ex) when (ex is not FileSystem9EntryNotFoundException)
		{
			Log9.WriteError($"Error on {operation.Action} for {operation.TargetPath}: {ex}");
		}
		catch (FileSystem9Exception ex)
		{
			// A not-found error is silent only when missing sources are allowed; other file system
			// errors are always logged.
			if (ex is not FileSystem9EntryNotFoundException || !allowNonExistingSource)
				Log9.WriteError($"Error on {operation.Action} for {operation.TargetPath}: {ex}");
		}
		catch (Exception ex)
		{
			Log9.WriteFailure($"Error on {operation.Action} for {operation.TargetPath}: {ex}");
			// Any other exception is rethrown and ends the loop in CommitOperations, which logs
			// it, so removal of the transaction is skipped.
			throw;
		}
	}

	/// <inheritdoc />
	public override bool Pending(TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
		=> GetTransactionKeys(transactionSource!, identitySource).Any();

	/// <inheritdoc />
	public override void Rollback(TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
	{
		// Rollback applies nothing; it deletes the transaction's cached operations and its folder
		// under the transactions root.
		var keyId = CreateKey(EntryPath.Relative(), transactionSource!, identitySource, "").GetLogin();
		RemoveTransaction(keyId);
	}

	private void RemoveTransaction(string keyId)
	{
		// Lists the keys from the store and then removes them, for callers that do not have the
		// keys already.
		RemoveTransaction(keyId, GetTransactionKeys(keyId));
	}
	private void RemoveTransaction(string keyId, IEnumerable<TransactionKey> keys)
	{
		// The cache entries are removed first and the folder last, both under the transaction's
		// lock; a folder that is already gone is ignored.
		using (_transactionLock.Zone(keyId))
		{
			foreach (var key in keys)
			{
				_operationCache.Remove(key);
			}
			try
			{
				InnerFileSystem.Remove(_transactionsRoot / keyId, EntryAccess.Write, true);
			}
			catch (FileSystem9EntryNotFoundException)
			{
			}
		}
	}

	/// <inheritdoc />
	public override ImmutableArray<(TransactionSource? TransactionSource, IdentitySource? IdentitySource)> GetCommittedTransactions()
		=> ImmutableCollectionsMarshal.AsImmutableArray(GetCommittedTransactionsEnumerable().ToArray());

	/// <summary>
	/// Each committed folder name is turned into a transaction source and an identity source, built
	/// again from the name alone, so callers can commit them again; the sequence is lazy until
	/// ToArray runs it.
	/// </summary>
	private IEnumerable<(TransactionSource? TransactionSource, IdentitySource? IdentitySource)> GetCommittedTransactionsEnumerable()
	{
		foreach (var operation in GetCommittedTransactionNames())
			yield return (new AutoTransactionSource(TransactionKey.ToTransactionId(operation).ToSingleton(), false), new IdentitySource(TransactionKey.CreateIdentity(operation)));
	}

	/// <inheritdoc />
	public override FileSystemCheckReport Check(FileSystemCheckOptions options)
		=> CheckTransactions(options) + base.Check(options);

	private FileSystemCheckReport CheckTransactions(FileSystemCheckOptions options)
	{
		// Transaction folders last written less than seven days ago are never reported.
		var keepFor = 7.days();
		var innerFileSystem = InnerFileSystem;
		var checkResults = new List<FileSystemCheck>();
		try
		{
			foreach (var transactionEntryPath in innerFileSystem.GetChildren(_transactionsRoot))
			{
				// Entries without a latest version are skipped and are not added to the report.
				var lastWriteTime = innerFileSystem.GetAlwaysLatestVersion(transactionEntryPath);
				if (lastWriteTime.HasValue)
				{
					// For example, a folder last written three days ago is kept, while one written
					// eight days ago is reported as Old.
					if (Time.Now.DateTimeUtc - lastWriteTime < keepFor)
					{
						Log9.Write($"Transaction {transactionEntryPath.Name} it not old enough to be removed, keeping it");
						continue;
					}
					// The folder is deleted only if the check result comes back as Fixed;
					// otherwise it is kept but still reported.
					var checkResult = options.Check(this, $"Transaction {transactionEntryPath.Name} it too old, remove it", Log9Level.Default, FileSystemCheckFlags.Old);
					if (checkResult.Fixed)
					{
						Log9.WriteDebug($"Removing it");
						innerFileSystem.TryDelete(transactionEntryPath, null, default, true);
					}
					else
						Log9.WriteDebug($"Keeping it (required not to fix)");
					// Only old folders add results, so recent transactions leave no trace in the
					// report.
					checkResults.Add(checkResult);
				}
			}
		}
		catch (FileSystem9EntryNotFoundException)
		{
		}
		// A missing transactions root gives an empty report, which Check adds to the base class's
		// report.
		return new FileSystemCheckReport(checkResults);
	}
}
