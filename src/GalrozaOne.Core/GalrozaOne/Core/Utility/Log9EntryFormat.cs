using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Configuration;
using System.Globalization;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Values;
using JetBrains.Annotations;

namespace GalrozaOne.Core.Utility;

/// <summary>
/// Log9 entry format
/// </summary>
public record Log9EntryFormat
{
    /// <summary>
    /// Default culture information
    /// </summary>
    public static readonly CultureInfo DefaultCultureInfo = CultureInfo.CurrentCulture;

    /// <summary>
    /// Initializes a new instance of the <see cref="Log9EntryFormat"/> class.
    /// </summary>
    public Log9EntryFormat()
    {
        // DefaultCultureInfo is read once, when the type is first used, so later changes to the
        // thread's current culture do not reach new instances.
        CultureInfo = DefaultCultureInfo;
    }

    /// <summary>
    /// The log kind.
    /// </summary>
    public Log9EventDescriptionKind Kind { get; init; }

    /// <summary>
    /// The culture info for formatting.
    /// </summary>
    public CultureInfo CultureInfo { get; init; }

    /// <summary>
    /// The storage descriptor.
    /// </summary>
    [CanBeNull]
    public StorageDescriptor9 StorageDescriptor{get;init;}

    /// <summary>
    /// The target unit.
    /// </summary>
    [CanBeNull]
    public TargetUnitSummary TargetUnit{get;init;}

    /// <summary>
    /// The kernel type.
    /// </summary>
    public OSKernelType? KernelType{get;init;}

    /// <summary>
    /// Gets the warning entries count.
    /// </summary>
    [CanBeNull]
    public EntriesValue WarningEntriesCount { get; init; }

    /// <summary>
    /// Gets the erroneous entries count.
    /// </summary>
    [CanBeNull]
    public EntriesValue ErroneousEntriesCount { get; init; }

    /// <summary>
    /// Gets the analyzed size.
    /// </summary>
    [CanBeNull]
    public SizeValue AnalyzedSize { get; init; }

    /// <summary>
    /// Returns a copy of this instance with the specified transfer session metrics.
    /// </summary>
    /// <param name="transferSessionMetrics">The transfer session metrics.</param>
    /// <param name="includeAnalyzedSize"><c>true</c> to include the analyzed size.</param>
    /// <param name="includeErrorCount"><c>true</c> to include the error count.</param>
    /// <returns>
    /// A <see cref="Log9EntryFormat" />.
    /// </returns>
    public Log9EntryFormat With([CanBeNull] TransferSessionMetrics transferSessionMetrics, bool includeAnalyzedSize, bool includeErrorCount = true)
    {
        // The three figures are always replaced, never merged with this instance's values: a null
        // transferSessionMetrics clears all three, and an excluded figure becomes null even if
        // this instance held one. For example, With(metrics, false) keeps warnings and errors from
        // metrics but drops any AnalyzedSize already set. Kind, culture, storage, target unit and
        // kernel are carried over by the record copy, and this instance stays unchanged.
        var result = this with
        {
            WarningEntriesCount = transferSessionMetrics?.WarningProcessedEntriesCount,
            ErroneousEntriesCount = includeErrorCount ? transferSessionMetrics?.ErroneousProcessedEntriesCount : null,
            AnalyzedSize = includeAnalyzedSize ? transferSessionMetrics?.AnalyzedSize : null,
        };
        return result;
    }
}
