/*
 * Part of a fragment file system layered on an inner file system. It covers name encryption,
 * building and parsing version names, opening forks through an event-raising wrapper, service
 * lookup, disposal, counting pending purge entries, setting attributes on an open stream, and
 * recording version purges. Each instance or static method marked ExecutionPoint is paired with a
 * static Invoke adapter. The adapter casts the first argument to this class where an instance is
 * needed and casts the array elements, in parameter order, to the method's parameters.
 */
namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GalrozaOne.Events;
using GalrozaOne.IO;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

public partial class FragmentFileSystem9: FileSystem9<FragmentEntry>,
    IServiceProvider,
    IPurgeFileSystem9,
    IAuditFileSystem9,
    IAttributesFileSystem9,
    ICopyFileSystem9,
    IFragmentFileSystem9,
    ICheckFileSystem,
    IBatchFileSystem9
{
    [ExecutionPoint]
    private byte[] EncryptName2(string? s)
    {
        if (s == null)
            return [];
        var buffer = Encoding.UTF8.GetBytes(s);
        var snl = buffer.Length;
        var encryptionBuffer = GetSecondaryScratchBuffer(snl + 2);
        Buffer.BlockCopy(buffer, 0, encryptionBuffer, 2, snl);
        // The header's first byte is the byte sum modulo 256, and the second is zero. For example,
        // "ab" has bytes 97 and 98, with sum 195, so the buffer becomes 195, 0, 97, 98.
        encryptionBuffer[0] = (byte)(buffer.Sum(_ => _) % 256);
        encryptionBuffer[1] = 0;

        // The length now includes the two header bytes, so the encryption covers the header and
        // the name together.
        snl += 2;
        var encryptedNameBuffer = GetScratchBuffer(encryptionBuffer.Length);
        // Cipher and padding modes are passed only when an algorithm is set; otherwise both are
        // null.
        var encryptedNameLength = Cryptography.Encrypt(
            encryptionBuffer, 0, snl,
            encryptedNameBuffer, 0, NameEncryptionAlgorithm,
            NameEncryptionAlgorithm is null ? null : NameEncryptionCipherMode,
            NameEncryptionAlgorithm is null ? null : NameEncryptionPaddingMode,
            EncryptionKey[0], cryptoTransformCache);
        // The output is copied out of the scratch buffer into an array of exactly the encrypted
        // length.
        var result = new byte[encryptedNameLength];
        Buffer.BlockCopy(encryptedNameBuffer, 0, result, 0, encryptedNameLength);
        return result;
    }
    private static object? InvokeEncryptName(object? s, object?[] p) => ((FragmentFileSystem9)s!).EncryptName2((string?)p[0]);

    [ExecutionPoint]
    private IEnumerable<EntryPath> GetEntryPaths(AnyPath path, EntryAccess access,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        var actualEntry = ResolveEntry(path, transactionSource, identitySource);
        return EnumerateChildEntries(actualEntry,
            null, transactionSource, identitySource);
    }
    private static object? InvokeGetEntryPaths(object? s, object?[] p) => ((FragmentFileSystem9)s!).GetEntryPaths((AnyPath)p[0]!, (EntryAccess)p[1]!, (TransactionSource)p[2]!, (IdentitySource)p[3]!);
    [ExecutionPoint]
    private IEnumerable<EntryForkInformation> GetForkInformation(AnyPath path, DateTime? version, EntryAccess access,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // The version is fetched through GetVersionOrThrow, and deleted forks are dropped
        // alongside the metadata fork.
        var forks = GetVersionOrThrow(path, version, transactionSource, identitySource).GetForks();
        // the version's own metadata (its attributes, read through the version information) is no fork of the entry
        return forks.Where(_ => !_.IsDeleted && _.Type != FragmentEntryForkType.MetaFile);
    }
    private static object? InvokeGetForkInformation(object? s, object?[] p) => ((FragmentFileSystem9)s!).GetForkInformation((AnyPath)p[0]!, (DateTime?)p[1], (EntryAccess)p[2]!, (TransactionSource)p[3]!, (IdentitySource)p[4]!);
    #region Services

    [ExecutionPoint]
    private object? ResolveService(Type serviceType)
    {
        // This class itself implements IBatchFileSystem9, so the check must come before
        // IsInstanceOfType. Batch support is offered only when the inner file system provides it;
        // otherwise null is returned.
        if (serviceType == typeof(IBatchFileSystem9))
        {
            if (GetInnerFileSystem().AsService<IBatchFileSystem9>() is not null)
                return this;
            return null;
        }

        if (serviceType.IsInstanceOfType(this))
            return this;
        // Networking is not implemented here and is delegated entirely to the inner file system's
        // service.
        if (serviceType == typeof(INetworkingFileSystem9))
            return GetInnerFileSystem().AsService(serviceType);
        return null;
    }
    private static object? InvokeResolveService(object? s, object?[] p)
    {
        return ((FragmentFileSystem9)s!).ResolveService((Type)p[0]!);
    }

    #endregion

    #region Front system 9 construction

    [ExecutionPoint]
    private void ReleaseResources(bool disposing)
    {
        GetInnerFileSystem().Dispose();
        nameCache?.Dispose();
    }
    private static object? InvokeReleaseResources(object? s, object?[] p)
    {
        ((FragmentFileSystem9)s!).ReleaseResources((bool)p[0]!);
        return null;
    }

    #endregion
    #region Events

    [ExecutionPoint]
    private void RaiseIoEvent(IOEventArgs e)
        => ioEventHandler.Raise(this, e);
    private static object? InvokeRaiseIoEvent(object? s, object?[] p)
    {
        ((FragmentFileSystem9)s!).RaiseIoEvent((IOEventArgs)p[0]!);
        return null;
    }

    #endregion
    #region FS9 overrides

    #region Access

    [ExecutionPoint]
    private EntryStream OpenMainFork(AnyPath path, DateTime? version, EntryAccess access,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        var entryPath = base.GetEntryPath(path);
        return OpenFork(entryPath, EntryForkID.MainData, version, access, transactionSource, identitySource);
    }
    private static object? InvokeOpenMainFork(object? s, object?[] p)
    {
        return ((FragmentFileSystem9)s!).OpenMainFork((AnyPath)p[0]!, (DateTime?)p[1], (EntryAccess)p[2]!, (TransactionSource)p[3]!, (IdentitySource)p[4]!);
    }
    [ExecutionPoint]
    private EntryStream OpenFork2(AnyPath path, EntryForkID forkID, DateTime? version, EntryAccess access,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        var entry = GetExistingEntry(path, transactionSource, identitySource);
        var entryFork = GetFork(entry, version, forkID, transactionSource, identitySource);
        var entryFile = CreateForkStream(entry, entryFork, transactionSource, identitySource);

        var eventStream = new EventStream(entryFile);
        eventStream.ReadData += (s, e) => RaiseSecondaryLogicalEvent(e.BytesTransferred);

        // The returned stream reads through the event wrapper but carries the path, version, fork
        // ID, MIME type and serialized type of the underlying fork stream.
        return new(eventStream, entryFile.EntryPath, entryFile.Version, entryFile.ForkID,
            entryFile.MimeType, entryFile.SerializedType);
    }
    private static object? InvokeOpenFork(object? s, object?[] p)
    {
        return ((FragmentFileSystem9)s!).OpenFork2((AnyPath)p[0]!, (EntryForkID)p[1]!, (DateTime?)p[2], (EntryAccess)p[3]!, (TransactionSource)p[4]!, (IdentitySource)p[5]!);
    }

    #region Naming
    [ExecutionPoint]
    private static (DateTime? Version, FragmentEntryVersionFlags Flags) ParseVersionString(string? s) =>
        s?.StartsWith("v") != true ? (null, FragmentEntryVersionFlags.None) : ParseVersionTimestamp(s!.Substring(1));
    private static object? InvokeParseVersionString(object? s, object?[] p) => ParseVersionString((string?)p[0]);

    [ExecutionPoint]
    private static string BuildVersionName(string s, DateTime version, FragmentEntryVersionFlags flags)
    {
        if (version.Kind != DateTimeKind.Utc)
            throw Regular<ArgumentException>(new("version must be UTC."));
        var sb = new StringBuilder(s);
        sb.Append('.');
        sb.Append('v');
        sb.Append(version.ToString("yyyyMMdd\\THHmmss"));
        var millisecond = version.Millisecond;
        var microsecond = version.Microsecond;
        var nanosecond = version.Nanosecond;
        // Sub-second digits are written in three-digit groups only as far as needed. For example,
        // 5 ms with no finer part gives ".005". Adding 7 µs gives ".005007". Nanosecond digits
        // appear only when nonzero.
        if (millisecond != 0 || microsecond != 0 || nanosecond != 0)
        {
            sb.AppendFormat(".{0:000}", millisecond);
            if (microsecond != 0 || nanosecond != 0)
            {
                sb.AppendFormat("{0:000}", microsecond);
                if (nanosecond != 0)
                    sb.AppendFormat("{0:000}", nanosecond);
            }
        }
        sb.Append('Z');
        sb.Append(FormatFlagCodes(flags));
        if (flags.HasAny(FragmentEntryVersionFlags.IsSealed))
            sb.Append(".tar");
        return sb.ToString();
    }
    private static object? InvokeBuildVersionName(object? s, object?[] p) => BuildVersionName((string)p[0]!, (DateTime)p[1]!, (FragmentEntryVersionFlags)p[2]!);

    [ExecutionPoint]
    private static (string Name, DateTime? Version, FragmentEntryVersionFlags Flags, FragmentEntryVersionFormat Format) SplitVersionString(string s)
    {
        var (name, versionText, format) = SplitBackingFileName(s);
        var (version, flags) = ParseVersionSpecifier(versionText, format);
        return (name, version, flags, format);
    }
    private static object? InvokeSplitVersionString(object? s, object?[] p) => SplitVersionString((string)p[0]!);
    #endregion
    #region Versions

    [ExecutionPoint]
    private ImmutableArray<EntryVersionInformation>? GetVersions2(AnyPath path, EntryAccess access,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // A path that does not already carry a FragmentEntry must be parsed again. That case is
        // logged with a stack trace so the extra cost can be traced.
        if (path.EntryPath is not FragmentEntry)
            Log9.WriteDebug($"FragmentFS9.GetVersions penalty: path is EntryPath={path.EntryPath} (type={path.EntryPath?.GetType()}), Uri={path.Uri}, Literal={path.LiteralPath}, stack={new StackTrace()}");
        // Null is returned when the path does not parse to a FragmentEntry or when no versions are
        // loaded for it.
        var entry = TryParse(path, true, transactionSource, identitySource) as FragmentEntry;
        if (entry == null)
            return null;
        LoadUnorderedVersions(entry, transactionSource, identitySource);

        if (entry.UnorderedVersions is not { } entryFragmentEntryForks)
            return null;
        // The versions are copied into a fresh array, which is wrapped without a further copy, so
        // the result does not share the entry's own storage.
        return ImmutableCollectionsMarshal.AsImmutableArray<EntryVersionInformation>(entryFragmentEntryForks.AsSpan().ToArray());
    }
    private static object? InvokeGetVersions(object? s, object?[] p) => ((FragmentFileSystem9)s!).GetVersions2((AnyPath)p[0]!, (EntryAccess)p[1]!, (TransactionSource)p[2]!, (IdentitySource)p[3]!);
    #endregion

    #endregion

    #endregion

    #region IPurgeFileSystem9

    [ExecutionPoint]
    private int SumEntriesParallel(DateTime? end, AbortDelegate abort, EntryAccess access,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // A single context, holding one path tracker and one visited-name set, is used by every
        // CountEntries call made for the pending purge files.
        var context = new EntryCountContext
        {
            owner = this,
            entryAccess = access,
            abortCheck = abort,
            transactionSource = transactionSource,
            identitySource = identitySource,
            tracker = new PathMarkTracker(),
            visitedNames = new HashSet<string>(),
        };
        // Each pending purge file up to the end time is passed to CountEntries, and the counts are
        // combined by FiberUtility.ParallelSum.
        return FiberUtility.ParallelSum<EntryPath>(EnumeratePendingPurgeFiles(end, context.abortCheck, context.transactionSource, context.identitySource), context.CountEntries, 16);
    }
    private static object? InvokeSumEntriesParallel(object? s, object?[] p)
    {
        return ((FragmentFileSystem9)s!).SumEntriesParallel((DateTime?)p[0], (AbortDelegate)p[1]!, (EntryAccess)p[2]!, (TransactionSource)p[3]!, (IdentitySource)p[4]!);
    }

    #endregion

    #region IAttributesFileSystem9

    [ExecutionPoint]
    private void SetVersionAttributes2(AnyPath path, DateTime? version, EntryVersionAttributes attributesToClear,
        EntryVersionAttributes attributesToSet, DateTime? lastWriteTime, DateTime? creationTime,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Attributes can be changed only through a ProgressEntryStream held on the path; without
        // one, NotSupportedException is thrown.
        StorageSlot slot = default;
        slot.Handle = path.EntryStream as ProgressEntryStream;
        if (slot.Handle is null)
            throw Regular<NotSupportedException>(new NotSupportedException("FragmentFS9: file must be open"));

        // Clearing runs before setting, so an attribute named in both masks ends up set. A None
        // mask or a null time leaves that field unchanged. Each write fetches the entry through
        // GetSlotEntry, with the slot passed by reference.
        if (attributesToClear != EntryVersionAttributes.None)
            GetSlotEntry(ref slot).Attributes &= ~attributesToClear;
        if (attributesToSet != EntryVersionAttributes.None)
            GetSlotEntry(ref slot).Attributes |= attributesToSet;
        if (lastWriteTime != null)
            GetSlotEntry(ref slot).LastWriteTime = lastWriteTime.Value;
        if (creationTime != null)
            GetSlotEntry(ref slot).CreationTime = creationTime.Value;
    }
    private static object? InvokeSetVersionAttributes(object? s, object?[] p)
    {
        ((FragmentFileSystem9)s!).SetVersionAttributes2((AnyPath)p[0]!, (DateTime?)p[1], (EntryVersionAttributes)p[2]!, (EntryVersionAttributes)p[3]!, (DateTime?)p[4], (DateTime?)p[5], (TransactionSource)p[6]!, (IdentitySource)p[7]!);
        return null;
    }
    #endregion
    #region IAuditFileSystem9

    [ExecutionPoint]
    private IEnumerable<AnyVersion> PurgeVersions(IEnumerable<AnyVersion> versions, DateTime? end, EntryAccess access,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Versions that cannot be resolved are gathered as exceptions rather than stopping the
        // lookup. Purge information is still written for the versions that were found.
        var exceptions = new List<Exception>();
        var sw = Stopwatch.StartNew();
        var versionInformations = GetVersionInformations(versions, exceptions, transactionSource, identitySource)
            .Read();
        Log9Utility.WriteDebugPerformance(sw.NewLap(), $"Getting version informations for {versionInformations.Count} entries");
        // A given end time selects the WriteVersionsPurger overload that takes it; otherwise the
        // overload without an end is used.
        if (end != null)
            WriteVersionsPurger(versionInformations, end, transactionSource, identitySource, access);
        else
            WriteVersionsPurger(versionInformations, transactionSource, identitySource, access);
        Log9Utility.WriteDebugPerformance(sw, $"Wrote versions purge informations for {versionInformations.Count} entries");
        // When any version was missing, the call ends with an AggregateException after the writes,
        // and the purged list is not returned.
        if (exceptions.Count != 0)
            throw new AggregateException("Some entries/versions were not found", exceptions);

        // Each purged version is reported as an AnyVersion pairing its entry, cast to AnyPath,
        // with its timestamp.
        return versionInformations.Select(_ => new AnyVersion((AnyPath)_.Entry, _.Version));
    }
    private static object? InvokePurgeVersions(object? s, object?[] p) => ((FragmentFileSystem9)s!).PurgeVersions((IEnumerable<AnyVersion>)p[0]!, (DateTime?)p[1], (EntryAccess)p[2]!, (TransactionSource)p[3]!, (IdentitySource)p[4]!);
    #endregion
}
