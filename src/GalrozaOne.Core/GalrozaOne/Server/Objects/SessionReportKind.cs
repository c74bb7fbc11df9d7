namespace GalrozaOne.Server.Objects;

/// <summary>
/// Type of fatal operation 
/// </summary>
public enum SessionReportKind
{
    /// <summary>
    /// Attachment restore
    /// </summary>
    AttachmentRestoreReport,
    /// <summary>
    /// Regular job restore
    /// </summary>
    DefaultRestoreReport,
    /// <summary>
    /// Attachment transfer
    /// </summary>
    AttachmentTransferReport,
    /// <summary>
    /// Regular job transfer
    /// </summary>
    DefaultTransferReport,
}
