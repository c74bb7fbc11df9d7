using GalrozaOne.Net.Email;

namespace GalrozaOne.Backup.Core.Report;

/// <summary>
/// A file sent with a report (the spreadsheet, the logo).
/// </summary>
public class ReportAttachment
{
    public byte[] Content { get; }

    public string FileName { get; }

    public string MimeType { get; }

    /// <summary>
    /// The content ID the HTML body refers to (cid:…), or null.
    /// </summary>
    public string? ContentID { get; }

    public ReportAttachment(byte[] content, string fileName, string mimeType, string? contentID)
    {
        Content = content;
        FileName = fileName;
        MimeType = mimeType;
        ContentID = contentID;
    }

    /// <summary>
    /// The attachment as an e-mail attachment.
    /// </summary>
    public EmailAttachment EmailAttachment => new(FileName, MimeType, Content, ContentID);
}
