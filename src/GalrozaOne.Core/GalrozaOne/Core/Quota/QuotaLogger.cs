/*
 * Counts physical bytes written through an audited file system and adds them to a per-account
 * quota. Each nonzero write from DataWritten is appended as a line to a spool log file, through a
 * cached writer. On light dispose, Refresh runs under the same lock as the writes. It drops the
 * writers, reads and deletes every log file for the account, and passes any changed total to the
 * setter.
 */
using GalrozaOne.Aspect;
using GalrozaOne.Cache;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Reflection;
using GalrozaOne.Text;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalrozaOne.Core.Quota;

[Aspect.LightDispose]
public class QuotaLogger : IAutoDisposable, IDisposable
{
    private readonly Func<AccountName, (DateTime Moment, long Quota)?> _getLatestQuota;
    private readonly Action<AccountName, long> _setQuota;
    private readonly AccountName _accountName;
    private readonly int _clusterSize;

    public QuotaLogger(Func<AccountName, (DateTime Moment, long Quota)?> getLatestQuota, Action<AccountName, long> setQuota, AccountName accountName, int clusterSize)
    {
        _getLatestQuota = getLatestQuota;
        _setQuota = setQuota;
        _accountName = accountName;
        _clusterSize = clusterSize;
    }

    private static IFileSystem9 FileSystem9 => UnifiedFileSystem9.Local;

    private readonly object _lock = new();
    /// <summary>
    /// Writers are keyed by account, but only _accountName is ever used as a key here.
    /// </summary>
    private readonly ICache<AccountName, StreamWriter> _writers = new MemoryCache<AccountName, StreamWriter>(10.Minutes());

    void IAutoDisposable.LightDispose(bool e)
    {
        Refresh();
    }

    public void Audit(IAuditFileSystem9 auditFileSystem9)
    {
        // Writes are counted only after Audit is called, and each further call adds another
        // handler, so every write is logged once per call.
        auditFileSystem9.DataWritten += (_, e) => OnPhysicalWrite(e.Physical);
    }

    private void OnPhysicalWrite(long physical)
    {
        if (physical == 0)
            return;
        lock (_lock)
            GetStreamWriter(_accountName).WriteLine(new TimestampLiteral(physical));
    }

    private StreamWriter GetStreamWriter(AccountName accountName)
    {
        return _writers.Get(accountName, CreateStreamWriter);
    }

    private static StreamWriter CreateStreamWriter(AccountName accountName)
    {
        // Each new writer opens a file with a fresh GUID name, so it never reuses an existing log
        // file.
        var path = GetQuotaDeltaPath(accountName) / $"{Guid.NewGuid():N}.log";
        return new StreamWriter(FileSystem9.Create(path), Encodings.UTF8NoBom);
    }

    private static EntryPath GetQuotaDeltaPath()
        => FileSystem9.AsService<ISpecialDirectoriesFileSystem9>().GetSpoolDirectory() / EntryPath.GetNice("QuotaDelta", false);

    private static EntryPath GetQuotaDeltaPath(AccountName accountName)
        => GetQuotaDeltaPath() / accountName.QualifiedName;

    private void Refresh()
    {
        var quota = 0L;
        var accountName = _accountName;
        var preQuota = 0L;
        lock (_lock)
        {
            // Clearing the cache first means writes made after this point create a new log file
            // instead of reusing one that is about to be read and deleted.
            _writers.Clear();
            var latest = _getLatestQuota(accountName);
            var moment = latest?.Moment;
            preQuota = latest?.Quota ?? default;
            quota = preQuota;
            foreach (var delta in GetDeltas(accountName))
            {
                // Deltas stamped before the stored quota's moment are skipped. With no stored
                // quota, every delta counts, starting from 0.
                if (moment is { } from && delta.Timestamp < from)
                    continue;
                quota += delta.Counter.RoundTo(_clusterSize);
            }
        }
        // The setter is called only when the total changed. For example, a stored 4096 with no log
        // files gives no call.
        if (preQuota != quota)
            _setQuota(accountName, quota);
    }

    private static IEnumerable<TimestampLiteral> GetDeltas(AccountName accountName)
    {
        return GetQuotaDeltaPaths(accountName).SelectMany(x => GetAccountQuotaDeltas(x, true));
    }

    private static IEnumerable<TimestampLiteral> GetAccountQuotaDeltas(EntryPath path, bool remove)
    {
        using (var reader = new StreamReader(FileSystem9.Open(path)))
        {
            while (reader.ReadLine() is { } line)
            {
                if (TimestampLiteral.Parse(line) is not { } quotaDelta)
                    continue;
                yield return quotaDelta;
            }
        }
        // Because this is an iterator, this runs only after the caller has read every line, so the
        // file is deleted once its deltas are consumed; removal of the account folder is then
        // attempted.
        if (remove)
        {
            FileSystem9.Delete(path);
            FileSystem9.TryRemove(path.GetParent());
        }
    }

    private static IEnumerable<EntryPath> GetQuotaDeltaPaths(AccountName accountName)
    {
        try
        {
            return FileSystem9.GetChildren(GetQuotaDeltaPath(accountName));
        }
        catch (FileSystem9EntryNotFoundException _)
        {
            // A missing account folder means there are no deltas to add.
            return [];
        }
    }

    public void Dispose() => this.DisposeSurrogate();
}
