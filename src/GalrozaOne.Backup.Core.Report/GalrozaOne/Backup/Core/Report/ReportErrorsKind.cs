namespace GalrozaOne.Backup.Core.Report;

/// <summary>
/// What a recorded report error is about.
/// </summary>
public enum ReportErrorsKind
{
    /// <summary>The state of the item itself (a quota use).</summary>
    Self,
    /// <summary>How a session ended.</summary>
    Closing,
    /// <summary>Entries found in error by the session's assessment.</summary>
    Assessment,
    /// <summary>Entries in error or warning while processed.</summary>
    Processing,
}
