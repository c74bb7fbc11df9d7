/*
 * Produces backup entry tasks in forecast mode, keeping the transfer session context switched into
 * forecast for the span of the task sequence. Analyze looks up the source entry's state, turns
 * forecast on, picks the transfer time and hands everything to CreateTasks. The sequence
 * CreateTasks returns gets a final step that turns forecast off again. The post-copy and
 * post-archive hooks and the dispose method do no work.
 */
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProvider;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Entry task provider based on archives already present at destination.
/// </summary>
[LightDispose]
internal sealed partial class ForecastTaskProvider : IEntryTaskProvider, GalrozaOne.IAutoDisposable
{
    private readonly bool wantFullUpload;
    private readonly bool wantFullArchive;
    private readonly DateTime? start;
    private readonly DateTime? end;
    private readonly bool add;

    /// <summary>
    /// Every option is off by default except wantFullUpload; a given start replaces the session's
    /// start time as the transfer time used by Analyze.
    /// </summary>
    public ForecastTaskProvider(bool add = false, bool wantFullUpload = true, bool wantFullArchive = false, DateTime? start = default, DateTime? end = default)
    {
        this.add = add;
        this.wantFullUpload = wantFullUpload;
        this.wantFullArchive = wantFullArchive;
        this.start = start;
        this.end = end;
    }

    public void LightDispose(bool disposing)
    {
    }

    public IEnumerable<EntryTask> Analyze(IFileSystem9 sourceFileSystem, EntryPath sourcePath, IFileSystem9 destinationFileSystem,
        EntryPath destinationPath, FilterEngine9 filterEngine,
        IEntryBackupState entryStates,
        SelectionSets selectionSets, TransferSessionContext context, BackupComponents backupComponents, IBackupController controller, IComponentSystem9 fileSystem9)
    {
        // first one is very special
        var entryState = entryStates.GetChild(sourcePath);

        // ask for forecast
        context.EnableForecast(true);

        // A configured start takes precedence; when it is null the session's own start time is
        // used instead.
        var transferTime = this.start ?? context.Start.DateTime;

        // Forecast is switched on as soon as Analyze runs, but the call that switches it off is
        // chained onto the returned sequence, so it runs as part of enumerating that sequence
        // rather than when Analyze returns.
        return CreateTasks(sourceFileSystem, sourcePath, transferTime, destinationFileSystem, destinationPath, true, entryState, selectionSets, context, controller)
            .EndWith(() => context.EnableForecast(false));
    }

    /// <summary>
    /// Builds the name of a duplicate entry.
    /// </summary>
    /// <param name="name">The original name.</param>
    /// <param name="index">The duplicate index.</param>
    /// <returns></returns>
    private static string GetDuplicateName(string name, int index)
    {
        // The index goes between base name and extension: "report.txt" with 2 gives "report
        // (2).txt", "notes" with 1 gives "notes (1)", and "a.tar.gz" with 3 gives "a.tar (3).gz".
        var extension = Path.GetExtension(name);
        var baseName = Path.GetFileNameWithoutExtension(name);
        return $"{baseName} ({index}){extension}";
    }

    public void PostCopy(IFileSystem9 storeFileSystem, EntryPath outputEntryPath, DateTime version, TransferSessionContext context,
        TaskCodeCriteria taskCodeCriteria)
    {
    }

    public void PostArchive(IFileSystem9 storeFileSystem, EntryPath sourceEntryPath, EntryPath outputEntryPath, DateTime version)
    {
    }
}
